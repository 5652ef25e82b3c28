// Starts the program once for the whole test run, as the Unity test runner does before play mode tests:
// a data folder and free ports of the run's own, the [RuntimeInitializeOnLoadMethod] methods, and the
// scene the player builds. Tests drive its frames.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using BreakFast.Player;
using NUnit.Framework;
using UnityEngine;

[SetUpFixture]
public class EngineSetUp
{
    public static string DataDir { get; private set; }

    /// <summary>
    /// Port 0 makes the system pick an unused loopback port. The listener is stopped at once, so
    /// the port is free again for the server.
    /// </summary>
    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    [OneTimeSetUp]
    public void Start()
    {
        // The folder name holds a fresh GUID, so two runs never share History.db, ImageCache.db or
        // prefs.
        DataDir = Path.Combine(Path.GetTempPath(), "breakfast-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
        // The data folder is set before PlayerPrefs.Reload so the prefs are read from it. The
        // ports are stored before BreakFastScene.Start.
        Environment.SetEnvironmentVariable(Application.DataDirVariable, DataDir);
        PlayerPrefs.Reload();
        PlayerPrefs.SetInt(HttpServer.kHttpServerPort, FreePort());
        PlayerPrefs.SetInt(HttpServer.kWebSocketServerPort, FreePort());
        EngineLoop.RealTimePacing = false;
        BreakFastScene.Start();
        EngineLoop.RunFrames(3);
    }

    [OneTimeTearDown]
    public void ShutDown()
    {
        EngineLoop.Shutdown();
        // A file still held open can stop the delete. That IOException is ignored so the run's
        // teardown does not fail.
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}

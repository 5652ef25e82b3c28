// Boots the engine stand-in once for the whole test run, as the Unity test runner does before play mode
// tests: a data folder of the run's own, and the [RuntimeInitializeOnLoadMethod] methods run.
using System;
using System.IO;
using NUnit.Framework;
using UnityEngine;

[SetUpFixture]
public class EngineSetUp
{
    public static string DataDir { get; private set; }

    [OneTimeSetUp]
    public void Boot()
    {
        DataDir = Path.Combine(Path.GetTempPath(), "breakfast-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(DataDir);
        Environment.SetEnvironmentVariable(Application.DataDirVariable, DataDir);
        PlayerPrefs.Reload();
        EngineLoop.RealTimePacing = false;
        EngineLoop.Boot(typeof(MainController).Assembly);
    }

    [OneTimeTearDown]
    public void ShutDown()
    {
        EngineLoop.Shutdown();
        try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}

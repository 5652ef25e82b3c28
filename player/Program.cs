// The start: the host's part. Unity loads the first scene, sets its objects' fields and runs the frames;
// here this program boots the engine stand-in, builds the scene and runs frames until Application.Quit.
// Ctrl+C or SIGTERM asks Application.Quit, as closing the window would; a second one ends at once.
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace BreakFast.Player
{
    public static class Program
    {
        static int s_Interrupts;

        public static int Main(string[] args)
        {
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                Interrupt();
            };
            using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
            {
                context.Cancel = true;
                Interrupt();
            });

            BreakFastScene.Start();
            // The cloud functions' local replacement, when its setting names an address (README).
            using var cloudFunctions = CloudFunctions.CloudFunctionsServer.StartFromSetting(new Uri(CloudConfig.Urls.Functions).Host);
            EngineLoop.RunUntilQuit();
            return 0;
        }

        static void Interrupt()
        {
            if (++s_Interrupts > 1)
                Environment.Exit(130);
            Debug.Log("Interrupted: quitting.");
            Application.Quit();
        }
    }
}

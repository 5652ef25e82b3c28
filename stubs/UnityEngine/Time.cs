// Stand-in for UnityEngine.Time: frame count and game time, advanced by EngineLoop once a frame.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        /// <summary>
        /// The clock starts when this class is initialised, at the latest on first use, not at
        /// player start as in Unity.
        /// </summary>
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static double s_LastFrame;

        public static int frameCount { get; private set; }

        public static float time { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;

        public static float maximumDeltaTime { get; set; } = 1f / 3f;

        public static float timeScale { get; set; } = 1f;

        public static float realtimeSinceStartup => (float)s_Clock.Elapsed.TotalSeconds;

        internal static void Reset()
        {
            s_LastFrame = s_Clock.Elapsed.TotalSeconds;
        }

        internal static void BeginFrame()
        {
            double now = s_Clock.Elapsed.TotalSeconds;
            float elapsed = (float)(now - s_LastFrame);
            s_LastFrame = now;
            frameCount++;
            unscaledDeltaTime = elapsed;
            unscaledTime += elapsed;
            deltaTime = Mathf.Min(elapsed, maximumDeltaTime) * timeScale;
            time += deltaTime;
        }
    }
}

// Stand-in for UnityEngine.Screen and Display: a window of a fixed size (at start the one the last run kept in PlayerPrefs) that callers may resize.
namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen = 0,
        FullScreenWindow = 1,
        MaximizedWindow = 2,
        Windowed = 3
    }

    public static class Screen
    {
        // The window opens at the size the last run kept in PlayerPrefs, as the player does.
        public static int width { get; private set; } = PlayerPrefs.GetInt("Screenmanager Resolution Width", 1280);

        public static int height { get; private set; } = PlayerPrefs.GetInt("Screenmanager Resolution Height", 800);

        public static float dpi => 96f;

        public static bool fullScreen { get; set; }

        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.Windowed;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            SetResolution(width, height, fullscreenMode != FullScreenMode.Windowed);
            fullScreenMode = fullscreenMode;
        }
    }

    public class Display
    {
        public static Display main { get; } = new Display();

        public int systemWidth => 1920;

        public int systemHeight => 1080;
    }

    public static class QualitySettings
    {
        public static int maxQueuedFrames { get; set; } = 2;

        public static int vSyncCount { get; set; }
    }
}

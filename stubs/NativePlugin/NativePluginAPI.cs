// Stand-in for the product's native plugin (NativePluginAPI): no OS window here, so the title is kept,
// the DPI scale is 1, there is no OS clipboard image and no files are dragged; file drops are only
// those a test or driver queued (QueueFileDrop), and a clipboard image only one it set.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class NativePluginAPI
{
    static readonly object s_Lock = new object();
    static readonly List<string> s_Dropped = new List<string>();
    static Texture2D s_ClipboardImage;
    static string s_WindowTitle = string.Empty;

    // ---- stand-in only ----

    // The title last set with SetWindowTitle.
    public static string WindowTitle
    {
        get
        {
            lock (s_Lock)
                return s_WindowTitle;
        }
    }

    // Files dropped on the window; the next PullFilesDropped returns them.
    public static void QueueFileDrop(params string[] paths)
    {
        lock (s_Lock)
            s_Dropped.AddRange(paths);
    }

    // The image on the OS clipboard (null: none).
    public static void SetClipboardImage(Texture2D image)
    {
        lock (s_Lock)
            s_ClipboardImage = image;
    }

    // ---- the plugin's API ----

    public static float HighDPIScale()
    {
        return 1f;
    }

    public static void SetMinimumWindowSize(int width, int height)
    {
    }

    public static bool InstallFileDrop()
    {
        return true;
    }

    public static void UninstallFileDrop()
    {
    }

    public static bool HasFileDragging()
    {
        return false;
    }

    public static string[] GetFilesDragging()
    {
        return new string[0];
    }

    // The files dropped since the last call; clears them.
    public static string[] PullFilesDropped()
    {
        lock (s_Lock)
        {
            string[] files = s_Dropped.ToArray();
            s_Dropped.Clear();
            return files;
        }
    }

    public static void SetWindowForeground()
    {
    }

    public static void SetWindowTitle(string title)
    {
        lock (s_Lock)
            s_WindowTitle = title ?? string.Empty;
    }

    public static void DisableResizeButton()
    {
    }

    public static bool HasClipboardImage()
    {
        lock (s_Lock)
            return s_ClipboardImage != null;
    }

    // A new texture holding the clipboard image, as the plugin makes one per call; null when there is none.
    public static Texture2D GetClipboardImage()
    {
        Texture2D image;
        lock (s_Lock)
            image = s_ClipboardImage;
        if (image == null)
            return null;
        var copy = new Texture2D(image.width, image.height, TextureFormat.RGBA32, false);
        copy.SetPixels32(image.GetPixels32());
        copy.Apply();
        return copy;
    }

    // Windows WM_COPYDATA callback; no other process sends data here.
    public static void SetCopyDataFunction(IntPtr function)
    {
    }
}

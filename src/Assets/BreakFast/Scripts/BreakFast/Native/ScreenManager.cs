/*
 * Keeps the standalone window usable across launches by recording in PlayerPrefs whether the last
 * session reached SaveScreenResolution. ApplyScreenResolution runs on its own before the splash
 * screen. It forces windowed mode, sets a native minimum window size, and shrinks the window to
 * the scaled minimum resolution when the stored flag is not 1; then it clears the flag.
 * SaveScreenResolution sets the flag back to 1 and stores the current size and scale factor. A
 * session that never reaches it is treated as abnormal at the next launch.
 */
using BreakFast;
using System;
using UnityEngine;

public static class ScreenManager
{
    // PlayerPrefsのキー
    private static readonly string ScreenWidthKey = "Screenmanager Resolution Width";
    private static readonly string ScreenHeightKey = "Screenmanager Resolution Height";
    private static readonly string FullscreenModeKey = "Screenmanager Is Fullscreen mode";
    private static readonly string ScaleFactorKey = "Screenmanager ScaleFactor";
    private static readonly string QuitSucceededKey = "Quit Succeeded";
    /// <summary>
    /// These limits are in unscaled units. MinResolution multiplies them by the native high-DPI
    /// scale, so a scale of 1.5 gives 1560 by 1200.
    /// </summary>
    private static readonly int _minWidth = 1040;
    private static readonly int _minHeight = 800;
    // ハイDPI設定拡大率
    private static float scaleFactor => NativePluginAPI.HighDPIScale();

    /// 最大解像度
    private static Resolution MaxResolution => new Resolution()
    {
        width = (int)(Display.main.systemWidth * scaleFactor),
        height = (int)(Display.main.systemHeight * scaleFactor)
    };

    /// 最小解像度
    private static Resolution MinResolution => new Resolution()
    {
        width = (int)(_minWidth * scaleFactor),
        height = (int)(_minHeight * scaleFactor)
    };

    /// 解像度の保存する
    public static void SaveScreenResolution()
    {
        // Marks this exit as normal; ApplyScreenResolution reads this flag at the next launch.
        PlayerPrefs.SetInt(QuitSucceededKey, true.ToInt());

        if (PlayerPrefs.GetInt(FullscreenModeKey) != false.ToInt())
        {
            // 前回起動時のウインドウ状態を記録する
            PlayerPrefs.SetInt(FullscreenModeKey, false.ToInt());
        }
        // The window size is stored in pixels, together with the scale factor in effect at that
        // moment.
        PlayerPrefs.SetInt(ScreenWidthKey, Screen.width);
        PlayerPrefs.SetInt(ScreenHeightKey, Screen.height);
        PlayerPrefs.SetFloat(ScaleFactorKey, scaleFactor);
    }

    /// 解像度の適用
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSplashScreen)]
    public static void ApplyScreenResolution()
    {
        // 最小ウインドウサイズを設定し、前回の終了が正常に行われていなければ、最小解像度を適用
        Screen.fullScreen = false;
        // The native call receives the unscaled 1040 by 800, while the fallback resolution below
        // is scaled.
        SetMininumWindowSize(_minWidth, _minHeight);

        // A missing key reads as 0, which already fails ToBool, so a first launch also takes the
        // minimum-size branch.
        if (ToBool((PlayerPrefs.GetInt(QuitSucceededKey))) && PlayerPrefs.HasKey(QuitSucceededKey))
        {
            Debug.Log("[ScreenManager] Windows does not have to apply.");
        }
        else
        {
            Debug.Log("[ScreenManager] Apply minimum screen size because of abnormal termination.");
            // 解像度を最小に設定
            Screen.SetResolution(MinResolution.width, MinResolution.height, false);
        }

        // Clearing the flag here means that a session ending before SaveScreenResolution leaves it
        // at 0 for the next launch.
        PlayerPrefs.SetInt(QuitSucceededKey, false.ToInt());
    }

    /// 最小ウインドウサイズの設定
    private static void SetMininumWindowSize(int w, int h)
    {
        // A failing native call is logged and skipped, so startup carries on without a minimum
        // size.
        try
        {
            NativePluginAPI.SetMinimumWindowSize(w, h);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            Debug.LogFormat("[ScreenManager] Cannot apply minimum size.");
        }
    }

    /// int->bool 変換
    private static bool ToBool(this int n)
    {
        // Any value other than 0 or 1 logs an error and counts as false.
        if (n == 0 || n == 1)
        {
            return n == 0 ? false : true;
        }
        else
        {
            Debug.LogError("Int.ToBool() can only 0 or 1");
            return false;
        }
    }

    /// bool->int 変換
    private static int ToInt(this bool b)
    {
        return b ? 1 : 0;
    }

}

// The window and its input: the window size kept at quit and applied at start, the frame rate that
// saves power, and the keyboard shortcuts read from the input.
using System;
using System.Linq;
using BreakFast;
using NUnit.Framework;
using SFB;
using UnityEngine;
using UnityEngine.EventSystems;
using static TestKit;

public class WindowTests
{
    /// <summary>
    /// PlayerPrefs keys that the screen code reads and writes: the saved window size and the flag
    /// of a clean quit.
    /// </summary>
    const string Width = "Screenmanager Resolution Width", Height = "Screenmanager Resolution Height", QuitSucceeded = "Quit Succeeded";

    int _width, _height;

    [SetUp]
    public void Keep()
    {
        (_width, _height) = (Screen.width, Screen.height);
        // Each test starts with frame-rate saving on.
        FpsSavingManager.Instance.IsActive = true;
    }

    [TearDown]
    public void Restore()
    {
        // Keys and the mouse button that a failing test may leave held are released, and focus
        // comes back, before the size is reset.
        foreach (var key in new[] { KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.Mouse0 })
            Input.SetKeyUp(key);
        EngineLoop.Broadcast("OnApplicationFocus", true);
        Screen.SetResolution(_width, _height, false);
        // The flag goes back to 0, the value that a start after a crash sees.
        PlayerPrefs.SetInt(QuitSucceeded, 0);
        CloseAll();
        FpsSavingManager.Instance.IsActive = true;
    }

    /// <summary>
    /// A wantsToQuit handler that returns false cancels the quit, so Ctrl+Q runs the quit steps
    /// while the program keeps running.
    /// </summary>
    static bool RefuseQuit() => false;

    static void Press(KeyCode key, params KeyCode[] modifiers)
    {
        foreach (var modifier in modifiers)
            Input.SetKeyDown(modifier);
        // The modifiers are held across the key and two frames, then released with one frame more
        // so the release is seen before the next press.
        Input.PressKey(key);
        Frames(2);
        foreach (var modifier in modifiers)
            Input.SetKeyUp(modifier);
        Frames(1);
    }

    [Test]
    public void QuitKeyKeepsTheWindowSizeForTheNextStart()
    {
        Open(WriteDocument("Quit.bf"));
        Screen.SetResolution(1500, 900, false);
        Application.wantsToQuit += RefuseQuit;
        try
        {
            Press(KeyCode.Q, KeyCode.LeftControl);
        }
        finally
        {
            Application.wantsToQuit -= RefuseQuit;
        }

        // A clean quit stores the size and sets the flag to 1.
        Assert.AreEqual((1500, 900, 1), (PlayerPrefs.GetInt(Width), PlayerPrefs.GetInt(Height), PlayerPrefs.GetInt(QuitSucceeded)));
        ScreenManager.ApplyScreenResolution();
        Assert.AreEqual((1500, 900), (Screen.width, Screen.height), "a clean quit keeps the size");
        // Applying the size at start clears the flag, so a crash before the next clean quit falls
        // back to the minimum.
        Assert.AreEqual(0, PlayerPrefs.GetInt(QuitSucceeded));
    }

    [Test]
    public void StartAfterACrashUsesTheMinimumSize()
    {
        Screen.SetResolution(1500, 900, false);
        PlayerPrefs.SetInt(QuitSucceeded, 0);
        ScreenManager.ApplyScreenResolution();
        // With the flag at 0, the stored 1500 by 900 is ignored and the window takes 1040 by 800.
        Assert.AreEqual((1040, 800), (Screen.width, Screen.height));
    }

    [Test]
    public void FrameRateFollowsClicksWheelAndFocus()
    {
        Frames(1);
        // Idle rate is 15 after a frame; a held mouse button gives 60, and releasing it goes back
        // to 15.
        Assert.AreEqual(15, Application.targetFrameRate);
        Input.SetMouseButton(0, true);
        Frames(1);
        Assert.AreEqual(60, Application.targetFrameRate, "a click runs at full rate");
        Input.SetMouseButton(0, false);
        Frames(1);
        Assert.AreEqual(15, Application.targetFrameRate);
        // Focus changes are asserted with no frame between, so the rate changes during the
        // broadcast itself: 8 in the background, 15 again in front.
        EngineLoop.Broadcast("OnApplicationFocus", false);
        Assert.AreEqual(8, Application.targetFrameRate, "in the background the rate drops");
        EngineLoop.Broadcast("OnApplicationFocus", true);
        Assert.AreEqual(15, Application.targetFrameRate);
        Input.AddScroll(new Vector2(0, 1));
        Frames(1);
        Assert.AreEqual(60, Application.targetFrameRate, "the wheel runs at full rate");
    }

    [Test]
    public void PowerSavingOffKeepsTheFullRate()
    {
        SettingsTests.KeepingSettings(() =>
        {
            // With power saving off, the rate stays at 60 even without focus.
            SettingsManager.Instance.SetSetting(SettingEnum.SectionType.Advanced, SettingEnum.KeyType.PowerSaving, SettngsConstants.Off);
            FpsSavingManager.Instance.IsActive = true;
            EngineLoop.Broadcast("OnApplicationFocus", false);
            Frames(1);
            Assert.AreEqual(60, Application.targetFrameRate);
        });
    }

    [Test]
    public void NewOpenAndCloseKeysWorkTheTabs()
    {
        var first = WriteDocument("First.bf");
        var second = WriteDocument("Second.bf");
        Open(first);

        Press(KeyCode.N, KeyCode.LeftControl);
        Until(() => Main.DocumentController.DocumentComponents.Count == 2, "Ctrl+N made no document");
        // The new document is current and has an empty file path.
        Assert.AreEqual("", Main.CurrentDocumentContext.FilePath);
        Press(KeyCode.W, KeyCode.LeftControl);
        Until(() => Main.DocumentController.DocumentComponents.Count == 1, "Ctrl+W closed nothing");

        // The file browser returns the queued path instead of asking, so Ctrl+O opens the second
        // document.
        StandaloneFileBrowser.QueueAnswer(second);
        Press(KeyCode.O, KeyCode.LeftControl);
        Until(() => Main.CurrentDocumentContext?.FilePath == second, "Ctrl+O opened nothing");
    }

    static int Pages => Main.PageViewRef.GetItemsCount();

    [Test]
    public void PageListKeysCopyPasteDuplicateCutUndoAndRedo()
    {
        Open(WriteDocument("Pages.bf"));
        // Selecting the first page's item sends the keys to the page list.
        EventSystem.current.SetSelectedGameObject(Main.PageViewRef.GetItemComponent(0).gameObject);
        Frames(2);

        // From one page, copy and paste make 2, duplicate makes 3, cut leaves 2, undo brings back
        // 3 and redo removes it again to 2.
        Press(KeyCode.C, KeyCode.LeftControl);
        Press(KeyCode.V, KeyCode.LeftControl);
        Assert.AreEqual(2, Pages, "Ctrl+C, Ctrl+V");
        Press(KeyCode.D, KeyCode.LeftControl);
        Assert.AreEqual(3, Pages, "Ctrl+D");
        Press(KeyCode.X, KeyCode.LeftControl);
        Assert.AreEqual(2, Pages, "Ctrl+X");
        Press(KeyCode.Z, KeyCode.LeftControl);
        Assert.AreEqual(3, Pages, "Ctrl+Z");
        Press(KeyCode.Z, KeyCode.LeftControl, KeyCode.LeftShift);
        Assert.AreEqual(2, Pages, "Ctrl+Shift+Z");
    }

    [Test]
    public void KeysDoNothingWhileADialogIsOpen()
    {
        Open(WriteDocument("Dialog.bf"));
        UnityEngine.Object.FindObjectOfType<MenuBarCreator>().PreferencesMenu.OnClick();
        Frames(2);
        try
        {
            // The settings dialog is open, so Ctrl+N must leave a single document.
            Press(KeyCode.N, KeyCode.LeftControl);
            Assert.AreEqual(1, Main.DocumentController.DocumentComponents.Count);
        }
        finally
        {
            // Cancel closes the dialog even when the assertion fails, so it does not block the
            // next test.
            UnityEngine.Object.FindObjectOfType<SettingsDialog>().OnButtonPressCancel();
            Frames(2);
        }
    }
}

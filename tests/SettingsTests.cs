// Preferences (the settings dialog over Setting.ini in the data folder) and the texts of both languages.
using System.IO;
using System.Linq;
using BreakFast;
using NUnit.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static TestKit;

public class SettingsTests
{
    static string SettingIni => Path.Combine(Application.persistentDataPath, "Setting.ini");

    /// <summary>
    /// _saved holds Setting.ini as it was before the test; TearDown writes it back, and
    /// CancelLeavesSettingIniAsItWas compares the file with it.
    /// </summary>
    string _saved;

    [SetUp]
    public void Keep() => _saved = File.ReadAllText(SettingIni);

    [TearDown]
    public void Restore()
    {
        // A dialog that a failing test left open is closed through Cancel, which writes nothing,
        // before the file is put back.
        foreach (var dialog in Object.FindObjectsOfType<SettingsDialog>())
            dialog.OnButtonPressCancel();
        Frames(2);
        RestoreSettings(_saved);
    }

    // Puts Setting.ini back and reloads it; what was set in memory is written first, so that it is not written later.
    static void RestoreSettings(string saved)
    {
        SettingsManager.Instance.FileSave();
        File.WriteAllText(SettingIni, saved);
        SettingsManager.Instance.FileSave();
        // Frame-rate saving is switched back on, since tests change the power-saving setting.
        FpsSavingManager.Instance.IsActive = true;
    }

    // Runs the action, then puts the settings back as they were.
    public static void KeepingSettings(System.Action action)
    {
        // The text is read before the action runs, and the finally block restores it even when an
        // assertion inside the action fails.
        var saved = File.ReadAllText(SettingIni);
        try
        {
            action();
        }
        finally
        {
            RestoreSettings(saved);
        }
    }

    // Opens the preferences as the File menu's item does and waits until the dialog has started.
    static SettingsDialog OpenPreferences()
    {
        Object.FindObjectOfType<MenuBarCreator>().PreferencesMenu.OnClick();
        SettingsDialog dialog = null;
        Until(() => (dialog = Object.FindObjectOfType<SettingsDialog>()) != null, "no settings dialog");
        Frames(2);
        return dialog;
    }

    static void ShowTab(SettingsDialog dialog, string tab)
    {
        // Tabs are toggles named under Header/Tabs; turning one on shows its contents, such as
        // Advanced with power saving and the cache.
        dialog.transform.Find("Header/Tabs/" + tab).GetComponent<Toggle>().isOn = true;
        Frames(2);
    }

    static void Click(Component dialog, string path) => dialog.transform.Find(path).GetComponent<Button>().onClick.Invoke();

    // Writes the language choice (0 auto, 1 Japanese, 2 English) as Apply does and reloads the texts.
    public static void UseLanguage(int language)
    {
        // The number is stored as text, so 2 becomes "2" in the General section.
        SettingsManager.Instance.SetSetting(SettingEnum.SectionType.General, SettingEnum.KeyType.Language, language.ToString());
        SettingsManager.Instance.FileSave();
    }

    [Test]
    public void ApplyWritesTheChoicesToSettingIni()
    {
        var dialog = OpenPreferences();
        // By default the first toggle of each pair is on.
        Assert.IsTrue(dialog.TooltipToggle1.isOn && dialog.UpdateToggle1.isOn && dialog.EnergySavingToggle1.isOn);
        dialog.TooltipToggle2.isOn = true;
        dialog.UpdateToggle2.isOn = true;
        // Index 2 of the language list is written as Language=2, as the assertions below check.
        dialog.LangageSelect.value = 2;
        ShowTab(dialog, "Advanced");
        dialog.EnergySavingToggle2.isOn = true;
        Click(dialog, "Footer/Apply");
        Frames(2);

        // Unity's == is true for a destroyed object, so this checks that Apply closed the dialog.
        Assert.IsTrue(dialog == null, "the dialog stays open");
        var ini = File.ReadAllText(SettingIni);
        foreach (var line in new[] { "Tooltip=1", "Update=1", "Language=2", "PowerSaving=1" })
            StringAssert.Contains(line, ini);
        Assert.AreEqual(60, Application.targetFrameRate, "with power saving off the program runs at full rate");
    }

    [Test]
    public void CancelLeavesSettingIniAsItWas()
    {
        var dialog = OpenPreferences();
        dialog.TooltipToggle2.isOn = true;
        dialog.LangageSelect.value = 1;
        Click(dialog, "Footer/Cancel");
        Frames(2);

        Assert.IsTrue(dialog == null, "the dialog stays open");
        // Cancel leaves both the file, compared with the text kept in SetUp, and the Tooltip value
        // in memory at "0".
        Assert.AreEqual(_saved, File.ReadAllText(SettingIni));
        Assert.AreEqual("0", SettingsManager.Instance.GetSetting(SettingEnum.SectionType.General, SettingEnum.KeyType.Tooltip, "?"));
    }

    [Test]
    public void ClearCacheEmptiesTheImageCache()
    {
        var cache = Path.Combine(Application.persistentDataPath, "ImageCache.db");
        // The cache file's bytes are kept and written back in the finally block, since the test
        // empties the cache.
        var kept = File.ReadAllBytes(cache);
        try
        {
            // A 2 by 2 thumbnail makes sure the cache is not empty, so the 0 after Clear shows
            // that it was emptied.
            var texture = new Texture2D(2, 2);
            ImageCacheManager.AddThumbnailCache(ImageCacheManager.CreateGuid(), Sprite.Create(texture, new Rect(0, 0, 2, 2), Vector2.zero));
            Assert.Greater(ImageCacheManager.getCacheCount(), 0);

            var dialog = OpenPreferences();
            ShowTab(dialog, "Advanced");
            Click(dialog, "Contents/Advanced/Cache/Clear");

            Assert.AreEqual(0, ImageCacheManager.getCacheCount());
            // The notice is compared with the text of the current language and must also not be
            // empty.
            Assert.AreEqual(LanguageHelper.GetString(LanguageEnum.SectionType.SettingDialog, "CacheMessage"), dialog.CacheClearText.text);
            Assert.IsNotEmpty(dialog.CacheClearText.text);
        }
        finally
        {
            File.WriteAllBytes(cache, kept);
        }
    }

    [Test]
    public void ChangingTheLanguageChangesTheTexts()
    {
        // English first, so the Apply label reads "Apply".
        UseLanguage(2);
        var dialog = OpenPreferences();
        Assert.AreEqual("Apply", dialog.transform.Find("Footer/Apply/Label").GetComponent<TextMeshProUGUI>().text);
        // The restart notice stays hidden until a different language is picked, and shows at once,
        // before Apply.
        Assert.IsFalse(dialog.RebootRequireText.gameObject.activeSelf);
        dialog.LangageSelect.value = 1;
        Assert.IsTrue(dialog.RebootRequireText.gameObject.activeSelf, "no notice that a restart is needed");
        Click(dialog, "Footer/Apply");
        Frames(2);

        // After Apply the language in memory is Japanese, and a newly opened dialog takes its
        // texts from the Japanese file.
        Assert.AreEqual(LanguageEnum.LanguageType.Japanese, SettingsManager.Instance.Language);
        Assert.AreEqual("キャンセル", LanguageHelper.GetDialogString("CancelButton"));
        dialog = OpenPreferences();
        Assert.AreEqual("適用", dialog.transform.Find("Footer/Apply/Label").GetComponent<TextMeshProUGUI>().text);
    }

    // Every label of the prefabs (those the code loads and those the scene holds) has its text in both language files.
    [TestCase(1)]
    [TestCase(2)]
    public void EveryLabelHasItsTextInTheLanguage(int language)
    {
        UseLanguage(language);
        var resources = Path.Combine(Application.dataPath, "Resources");
        // Prefabs under Resources load by their path relative to that folder without the
        // extension; those in the Scene folder beside the program load by file name through
        // ScenePrefabs.
        var prefabs = Directory.GetFiles(resources, "*.prefab", SearchOption.AllDirectories)
            .Select(file => Resources.Load<GameObject>(Path.ChangeExtension(Path.GetRelativePath(resources, file), null)))
            .Concat(Directory.GetFiles(Path.Combine(System.AppContext.BaseDirectory, "Scene"), "*.prefab")
                .Select(file => BreakFast.Player.ScenePrefabs.Load(Path.GetFileNameWithoutExtension(file))));
        // Passing true includes inactive labels; each label whose lookup falls back to "?" is
        // listed as Section/Key, once however many labels share it.
        var missing = prefabs.SelectMany(prefab => prefab.GetComponentsInChildren<LanguageTextHelper>(true))
            .Where(label => SettingsManager.Instance.GetText(label.Section, label.Key, "?") == "?")
            .Select(label => label.Section + "/" + label.Key)
            .Distinct().ToList();
        Assert.IsEmpty(missing);
    }

    // A tooltip shows two seconds after the pointer enters its control (run here at fifty times the speed), unless turned off.
    [TestCase("0", true)]
    [TestCase("1", false)]
    public void TooltipsShowOnlyWhenTurnedOn(string setting, bool shown)
    {
        // The setting changes in memory only; TearDown restores the file.
        SettingsManager.Instance.SetSetting(SettingEnum.SectionType.General, SettingEnum.KeyType.Tooltip, setting);
        Open(WriteDocument("Tooltip.bf"));
        var tooltip = Object.FindObjectOfType<BfTooltipManager>().SearchButtonTooltipRef;
        Input.mousePosition = EditorTests.Point(tooltip.Rtf);
        Frames(1);
        Time.timeScale = 50f;
        // Five seconds of game time leave room for the two-second delay; the speed goes back to 1
        // straight after.
        var end = Time.time + 5f;
        // Only an active balloon counts, so one kept hidden is not taken for a shown tooltip.
        BfTooltipBalloon Balloon() => Object.FindObjectsOfType<BfTooltipBalloon>().FirstOrDefault(b => b.gameObject.activeInHierarchy);
        EngineLoop.RunUntil(() => Balloon() != null || Time.time > end, 5);
        Time.timeScale = 1f;
        var text = Balloon()?.Text;
        // Pointer, tooltip and document are cleared before the assertion, so a failure leaves
        // nothing behind for the next test.
        Input.mousePosition = Vector3.zero;
        tooltip.Hide();
        CloseAll();

        // Turned on ("0"), the balloon holds the search button's tooltip text; turned off ("1"),
        // none is found and text stays null.
        Assert.AreEqual(shown ? LanguageHelper.GetTooltipText("OpenSearchButton") : null, text);
    }

    [Test]
    public void MissingSettingIniIsCopiedFromTheShippedOne()
    {
        // Once Setting.ini is deleted, FileSave leaves a copy of the shipped file, whose
        // PowerSaving is "0".
        File.Delete(SettingIni);
        SettingsManager.Instance.FileSave();

        Assert.AreEqual(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "Setting.ini")), File.ReadAllText(SettingIni));
        Assert.AreEqual("0", SettingsManager.Instance.GetSetting(SettingEnum.SectionType.Advanced, SettingEnum.KeyType.PowerSaving, "?"));
    }
}

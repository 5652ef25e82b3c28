// The update check: the feed answered by a local server through the host map, the newer-version rule,
// the skip history, the notification, the home screen's banner and the Help menu's check.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BreakFast;
using NUnit.Framework;
using UnityEngine;
using static TestKit;

public class UpdateTests
{
    const string Download = "https://tools.example/breakfast/download";

    /// <summary>
    /// _server answers on the port found in StartFeed; _feed is the body it sends, or a 500 status
    /// when it is null; _requests counts every request received.
    /// </summary>
    HttpListener _server;
    string _feed;
    int _requests;
    /// <summary>
    /// Read in SetUp so that TearDown can put the version and the skip history back.
    /// </summary>
    string _version, _skippedVersion;
    int _skipped;

    [SetUp]
    public void StartFeed()
    {
        // Binding to port 0 lets the system pick a free loopback port; the listener is stopped at
        // once so that HttpListener can take that port.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}/";
        port.Stop();
        _server = new HttpListener();
        _server.Prefixes.Add(url);
        _server.Start();
        // Serve runs on the thread pool while the test drives the frames on its own thread.
        Task.Run(Serve);
        // The program's requests to the update host reach the local server until TearDown maps the
        // host to null.
        HostMap.Set("updates.example", url);
        _requests = 0;
        _version = Application.version;
        _skipped = PlayerPrefs.GetInt("Notification Is Skipped");
        _skippedVersion = PlayerPrefs.GetString("Notification Skipped Version");
        // Each feed version is compared with 1.4.2, the current version for every case below.
        Application.version = "1.4.2";
    }

    [TearDown]
    public void StopFeed()
    {
        // The notifications play to their end (at fifty times the speed).
        Frames(1);
        // RunUntil gives up after five seconds, so a notification that never ends cannot stall
        // TearDown, and the speed goes back to normal either way.
        Time.timeScale = 50f;
        EngineLoop.RunUntil(() => UnityEngine.Object.FindObjectsOfType<NotificationText>().Length == 0, 5);
        Time.timeScale = 1f;
        HostMap.Set("updates.example", null);
        _server.Close();
        Application.version = _version;
        // The int preference is 1 for a skipped notice and is turned back into the bool the
        // register takes.
        UpdateNotification.RegisterSkipHistory(_skippedVersion, _skipped == 1);
        HomeScreen.UpdateMessage.Hide();
        // Any dialog left open, such as the up-to-date one, is closed through its first button.
        foreach (var dialog in UnityEngine.Object.FindObjectsOfType<DialogManager>())
            dialog._Buttons[0].onClick.Invoke();
        Frames(2);
    }

    async Task Serve()
    {
        while (_server.IsListening)
        {
            HttpListenerContext context;
            // GetContextAsync throws once Close stops the listener, which ends the loop.
            try { context = await _server.GetContextAsync(); }
            catch (Exception) { return; }
            // Interlocked because the count is written on the pool thread and read by the test.
            Interlocked.Increment(ref _requests);
            if (_feed == null)
            {
                // A null feed gives a failing answer, used to show that the Help menu still
                // reports the current version.
                context.Response.StatusCode = 500;
            }
            else
            {
                var body = Encoding.UTF8.GetBytes(_feed);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(body, 0, body.Length);
            }
            context.Response.Close();
        }
    }

    static async Task<UpdateNotification.Content> Fetch() => await UpdateNotification.GetUpdateAsync();

    /// <summary>
    /// Example: Feed("1.5.0", yesterday) gives Version 1.5.0, UpdateTime as Unix seconds inside a
    /// string, and the default download URL.
    /// </summary>
    static string Feed(string version, DateTimeOffset released, string url = Download)
        => $"{{\"Version\":\"{version}\",\"UpdateTime\":\"{released.ToUnixTimeSeconds()}\",\"Url\":\"{url}\"}}";

    static NotificationText Announcement(string version)
        => UnityEngine.Object.FindObjectsOfType<NotificationText>().FirstOrDefault(n => n.Message.Contains(version));

    // The check the program makes at start; its notification waits five seconds, run here at fifty times the speed
    // (twenty seconds of that time cover the feed's answer and the wait).
    static NotificationText CheckAtStart(string version)
    {
        Main.CheckForUpdate(CancellationToken.None);
        Frames(1);
        Time.timeScale = 50f;
        var end = Time.time + 20f;
        EngineLoop.RunUntil(() => Announcement(version) != null || Time.time > end, 5);
        Time.timeScale = 1f;
        return Announcement(version);
    }

    [Test]
    public void NewerVersionIsAnnouncedThenShownOnTheHomeScreenOnceSkipped()
    {
        _feed = Feed("1.5.0", DateTimeOffset.UtcNow.AddDays(-1));

        var announcement = CheckAtStart("1.5.0");
        Assert.IsNotNull(announcement, "no notification of the new version");
        Assert.IsFalse(HomeScreen.UpdateMessage.gameObject.activeSelf);
        // Clicking the notice opens the download and records the version as skipped, which turns
        // the next check into the home screen banner.
        announcement.OnPointerClick(null);
        Assert.AreEqual(Download, Application.OpenedUrls.Last());
        Assert.IsTrue(UpdateNotification.CheckForSkipHistory("1.5.0"));

        Main.CheckForUpdate(CancellationToken.None);
        Until(() => HomeScreen.UpdateMessage.gameObject.activeSelf, "no update banner on the home screen");
        Assert.AreEqual(Download, HomeScreen.UpdateMessage.GetHyperLinkUrl());
    }

    [TestCase("1.5.0", -1, true)]
    [TestCase("1.10.0", -1, true)]
    [TestCase("1.4.2.1", -1, true)]
    [TestCase("1.4.2", -1, false)]
    [TestCase("1.4", -1, false)]
    [TestCase("0.9.9", -1, false)]
    [TestCase("1.5.0", 1, false)]
    public void OnlyAReleasedNewerVersionIsAnnounced(string version, int releasedInDays, bool announced)
    {
        _feed = Feed(version, DateTimeOffset.UtcNow.AddDays(releasedInDays));
        // Fetch goes through the local server, so each case covers reading the feed as well as the
        // rule.
        Assert.AreEqual(announced, Await(Fetch()).IsNewerThanCurrent(Application.version, DateTimeOffset.UtcNow));
    }

    [Test]
    public void NoCheckWhenTheSettingIsOff()
    {
        _feed = Feed("1.5.0", DateTimeOffset.UtcNow.AddDays(-1));
        SettingsTests.KeepingSettings(() =>
        {
            SettingsManager.Instance.SetSetting(SettingEnum.SectionType.General, SettingEnum.KeyType.Update, SettngsConstants.Disable);
            Assert.IsNull(CheckAtStart("1.5.0"));
            // No request reaching the server shows that the check stopped before fetching the
            // feed.
            Assert.AreEqual(0, _requests);
        });
    }

    [Test]
    public void DownloadOpensOnlyTheProductSite()
    {
        _feed = Feed("1.6.0", DateTimeOffset.UtcNow.AddDays(-1), "https://elsewhere.example/breakfast/download");
        var opened = Application.OpenedUrls.Count;

        CheckAtStart("1.6.0").OnPointerClick(null);
        // A download URL on another host opens nothing: the count of opened URLs is unchanged.
        Assert.AreEqual(opened, Application.OpenedUrls.Count);
    }

    static void CheckFromHelpMenu()
    {
        var menus = UnityEngine.Object.FindObjectOfType<MenuBarControl>().GetMenuBarElement().GetMenus();
        // Menus and items are found by their captions in the current language, so the lookup works
        // in either language.
        menus.First(m => m.Label == LanguageHelper.GetMenuCaption("Help")).Items
            .First(i => i.Label == LanguageHelper.GetMenuCaption("HelpCheckForUpdates")).OnClick();
    }

    [Test]
    public void HelpMenuOpensTheDownloadOfANewerVersion()
    {
        _feed = Feed("2.0.0", DateTimeOffset.UtcNow.AddDays(-1));
        var opened = Application.OpenedUrls.Count;
        CheckFromHelpMenu();
        Until(() => Application.OpenedUrls.Count > opened, "the download page did not open");
        Assert.AreEqual(Download, Application.OpenedUrls.Last());
    }

    [TestCase("1.4.2")]
    [TestCase(null)]
    public void HelpMenuSaysUpToDateWithoutANewerVersion(string version)
    {
        // Null leaves _feed empty so the server fails; either way the dialog names the current
        // version.
        _feed = version == null ? null : Feed(version, DateTimeOffset.UtcNow.AddDays(-1));
        CheckFromHelpMenu();
        DialogManager dialog = null;
        // The up-to-date dialog is picked out by its name, since other DialogManager objects may
        // be open.
        Until(() => (dialog = UnityEngine.Object.FindObjectsOfType<DialogManager>().FirstOrDefault(d => d.name.StartsWith("VersionDialog"))) != null, "no up-to-date dialog");
        StringAssert.Contains("1.4.2", dialog._Labels[0].text);
    }
}

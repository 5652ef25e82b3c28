// What the program remembers: recent files and recent pictogram icons (History.db), the thumbnail
// cache (ImageCache.db) and the media picker's history (PlayerPrefs).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BreakFast;
using NUnit.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static TestKit;

/// <summary>
/// Each test here changes History.db, ImageCache.db or the two media history keys. Keep takes a
/// copy of all of them before the test and Restore puts it back afterwards, so no test's records
/// reach the next test or another fixture.
/// </summary>
public class HistoryTests
{
    /// <summary>
    /// Both files are read from Application.persistentDataPath. File.ReadAllBytes throws if one is
    /// missing, so both files must already exist when a test starts.
    /// </summary>
    static readonly string[] DatabaseFiles = { "History.db", "ImageCache.db" };
    /// <summary>
    /// Both are PlayerPrefs string keys. A key that was never set is kept as "" and written back as
    /// "".
    /// </summary>
    static readonly string[] MediaKeys = { "MediaImageHistory", "MediaVideoHistory" };

    /// <summary>
    /// _databases[i] holds the bytes of DatabaseFiles[i], and _media[i] holds the value of
    /// MediaKeys[i]; they are matched by index.
    /// </summary>
    byte[][] _databases;
    string[] _media;

    [SetUp]
    public void Keep()
    {
        _databases = DatabaseFiles.Select(f => File.ReadAllBytes(Path.Combine(Application.persistentDataPath, f))).ToArray();
        _media = MediaKeys.Select(k => PlayerPrefs.GetString(k, "")).ToArray();
    }

    [TearDown]
    public void Restore()
    {
        // Documents are closed before the files are written, so the restored bytes are the last
        // thing written to them, whatever closing a document records.
        CloseAll();
        for (int i = 0; i < DatabaseFiles.Length; i++)
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, DatabaseFiles[i]), _databases[i]);
        // The managers keep their lists in memory. Calling Init after the bytes are back makes
        // those lists follow the restored files and drop the test's records.
        FileHistoryManager.Init();
        IconHistoryManager.Init();
        for (int i = 0; i < MediaKeys.Length; i++)
            PlayerPrefs.SetString(MediaKeys[i], _media[i]);
    }

    /// <summary>
    /// Newest first: index 0 is the file touched most recently, as the tests below assert.
    /// </summary>
    static string[] RecentPaths() => FileHistoryManager.RecentRecords.Select(r => r.filePath).ToArray();

    [Test]
    public void OpenedDocumentIsARecentFileOfTheMenuAndTheHomeScreen()
    {
        // A new one-text document in a temporary file. Opening it must make it the first recent
        // file, both in memory and in the database.
        var path = WriteDocument("Recent.bf", ElementText.Default());
        Open(path);
        Assert.AreEqual(path, RecentPaths()[0]);
        Assert.AreEqual(path, FileHistoryManager.LoadFromDatabase()[0].filePath, "not stored in History.db");
        CloseAll();

        // This finds the home screen tile whose label shows the file name. First throws if no tile
        // has it, which fails the test.
        var tile = HomeScreen.Instance.GetComponentsInChildren<DocumentItem>()
            .First(item => item.GetComponentsInChildren<TextMeshProUGUI>().Any(t => t.text == "Recent.bf"));
        tile.GetComponentInChildren<Button>().onClick.Invoke();
        // Until waits for frames because the open is not finished when the click returns.
        Until(() => Main.CurrentDocumentContext?.FilePath == path, "the home screen's tile does not open it");
        CloseAll();

        // The menu's Open Recent list shows full paths, newest first, so its first item is the
        // document just closed.
        var item = MenuBarCreator.FileHistories.Items.First();
        Assert.AreEqual(path, item.Label);
        item.OnClick();
        Until(() => Main.CurrentDocumentContext?.FilePath == path, "Open Recent does not open it");
    }

    [Test]
    public void RecentFileShowsTheFirstPageCoverWhenNoFolderHasOne()
    {
        // The PNG bytes of a blank 16x12 texture become the only page's cover. The notebook has no
        // cover of its own.
        var cover = new Texture2D(16, 12).EncodeToPNG();
        var folder = new Notebook(new Notebook.ContentType { title = "Bare", pages = new[] { Page.NewPage("Covered", cover) }.ToList().AsReadOnly() });
        var path = TempPath("Bare.bf");
        // The document is packed and written as a binary plist directly, not through save, so only
        // the page carries a cover.
        File.WriteAllBytes(path, NanoPlist.Plist.WriteObjectBinary(DocumentSerialization.PackDocument(new Document(new Document.ContentType { notebooks = new[] { folder }.ToList().AsReadOnly() }))));
        Open(path);
        // The recent record's thumbnail must be exactly the page's cover bytes.
        CollectionAssert.AreEqual(cover, FileHistoryManager.RecentRecords[0].thumbnail);
    }

    // The list's rule alone: its listeners (the database, the home screen, the menu) are left out while it runs.
    [Test]
    public void RecentFilesKeepTheNewestTwentyOnceEach()
    {
        // This is the private static event that tells listeners about a change. It is saved and
        // set to null, so Touch changes only the in-memory list. Restore's Init then drops these
        // entries, because the database never saw them.
        var listeners = typeof(FileHistoryManager).GetField("OnHistoryChanged", BindingFlags.Static | BindingFlags.NonPublic);
        var kept = listeners.GetValue(null);
        listeners.SetValue(null, null);
        // Each path below gets a later time than the one before it, one day apart, so the order of
        // touching is also the order of time.
        var start = new DateTime(2030, 1, 1);
        try
        {
            // recent-0 to recent-24 are touched, 25 paths in all. Only the newest twenty should
            // stay, recent-24 down to recent-5.
            for (int i = 0; i < 25; i++)
                FileHistoryManager.Touch($"/tmp/recent-{i}.bf", start.AddDays(i), null);
            // Touching recent-10 again with the newest time must move it to the front, not add a
            // second entry.
            FileHistoryManager.Touch("/tmp/recent-10.bf", start.AddDays(30), null);
        }
        finally
        {
            // This is done in finally, so the listeners come back even if Touch throws.
            listeners.SetValue(null, kept);
        }

        var paths = RecentPaths();
        Assert.AreEqual(FileHistoryManager.MaxHistoryCount, paths.Length);
        Assert.AreEqual("/tmp/recent-10.bf", paths[0]);
        Assert.AreEqual(1, paths.Count(p => p == "/tmp/recent-10.bf"));
        // Range(5, 20) is 5 to 24. Reversed it runs 24 down to 5, and without 10 it is 19 paths.
        // These must be the entries after the moved recent-10.
        CollectionAssert.AreEqual(Enumerable.Range(5, 20).Reverse().Where(i => i != 10).Select(i => $"/tmp/recent-{i}.bf"), paths.Skip(1));
    }

    [Test]
    public void RecentFilesReadBackFromTheDatabase()
    {
        // A path with non-ASCII characters and a space, a time down to the second and a three-byte
        // thumbnail. All of them must survive the round trip through the database.
        FileHistoryManager.Touch("/tmp/日本語 ノート.bf", new DateTime(2031, 5, 6, 7, 8, 9), new byte[] { 1, 2, 3 });
        // The sample document is touched later, so it is newer. Yet the database's first record is
        // still the path above, because sample documents are not stored.
        FileHistoryManager.Touch(Path.Combine(Application.streamingAssetsPath, "SampleDocuments", "Sample.bf"), new DateTime(2032, 1, 1), null);

        var read = FileHistoryManager.LoadFromDatabase();
        Assert.AreEqual("/tmp/日本語 ノート.bf", read[0].filePath, "a sample document is not a recent file");
        Assert.AreEqual(new DateTime(2031, 5, 6, 7, 8, 9), read[0].time);
        CollectionAssert.AreEqual(new byte[] { 1, 2, 3 }, read[0].thumbnail);
    }

    [Test]
    public void RecentIconsKeepTheNewestTwelveAndReadBack()
    {
        // This touches the 14 glyphs from E000 to E00D, in that order.
        for (char c = '\uE000'; c < '\uE00E'; c++)
            IconHistoryManager.Touch(c);
        // Touching E005 again moves it to the front, and the list keeps only one E005.
        IconHistoryManager.Touch('\uE005');
        // LoadFromDatabase reads only what has been stored, so the list is written out first.
        IconHistoryManager.StoreInDatabase();

        // The newest twelve are E005, then E00D down to E002 without E005. That is 1 + 11 entries,
        // so E000 and E001 drop out.
        var expected = new[] { '\uE005', '\uE00D', '\uE00C', '\uE00B', '\uE00A', '\uE009', '\uE008', '\uE007', '\uE006', '\uE004', '\uE003', '\uE002' };
        CollectionAssert.AreEqual(expected, IconHistoryManager.RecentRecords);
        CollectionAssert.AreEqual(expected, IconHistoryManager.LoadFromDatabase());
    }

    [Test]
    public void ThumbnailCacheGivesBackTheImageAndDropsTheOldest()
    {
        // The cache is emptied first, so the count checked below holds only this test's entries.
        ImageCacheManager.deleteAllCache();
        // Only pixel (0, 0) is set to red. Apply uploads it, so both the sprites and the cached
        // image carry it.
        var texture = new Texture2D(3, 2);
        texture.SetPixel(0, 0, Color.red);
        texture.Apply();
        string first = ImageCacheManager.CreateGuid(), second = ImageCacheManager.CreateGuid();
        ImageCacheManager.AddThumbnailCache(first, Sprite.Create(texture, new Rect(0, 0, 3, 2), Vector2.zero));
        ImageCacheManager.AddThumbnailCache(second, Sprite.Create(texture, new Rect(0, 0, 3, 2), Vector2.zero));

        // The image read back keeps the 3x2 rect and the red pixel. An unknown key gives null.
        var sprite = ImageCacheManager.GetThumbnailCache(second);
        Assert.AreEqual(new Rect(0, 0, 3, 2), sprite.rect);
        Assert.AreEqual(Color.red, sprite.texture.GetPixel(0, 0));
        Assert.IsNull(ImageCacheManager.GetThumbnailCache("unknown"));

        // Keeping one entry drops the first one added, which is the oldest.
        ImageCacheManager.deleteOldCache(1);
        Assert.AreEqual(1, ImageCacheManager.getCacheCount());
        Assert.IsNull(ImageCacheManager.GetThumbnailCache(first));
    }

    [Test]
    public void MediaHistoryKeepsTheNewestFifteenPerKind()
    {
        // Both keys are emptied, so the lists hold only what is added below.
        PlayerPrefs.SetString("MediaImageHistory", "");
        PlayerPrefs.SetString("MediaVideoHistory", "");
        // image-0 to image-15 are added, Image and CoverImage in turn. Reading the CoverImage list
        // gives both kinds, so they share one history.
        for (int i = 0; i < 16; i++)
            MediaSelectorHistoryHelper.Add(i % 2 == 0 ? MediaSelectorDialog.MediaType.Image : MediaSelectorDialog.MediaType.CoverImage, $"/tmp/image-{i}.png");
        MediaSelectorHistoryHelper.Add(MediaSelectorDialog.MediaType.Video, "/tmp/video.mp4");

        var images = MediaSelectorHistoryHelper.GetMediaList(MediaSelectorDialog.MediaType.CoverImage).Media.Select(m => m.Path);
        // Range(1, 15) reversed is image-15 down to image-1. This is the newest fifteen, so
        // image-0 is gone.
        CollectionAssert.AreEqual(Enumerable.Range(1, 15).Reverse().Select(i => $"/tmp/image-{i}.png"), images);
        // The video goes into a list of its own, and Sound, never added to, stays empty.
        CollectionAssert.AreEqual(new[] { "/tmp/video.mp4" }, MediaSelectorHistoryHelper.GetMediaList(MediaSelectorDialog.MediaType.Video).Media.Select(m => m.Path));
        Assert.IsEmpty(MediaSelectorHistoryHelper.GetMediaList(MediaSelectorDialog.MediaType.Sound).Media);
    }
}

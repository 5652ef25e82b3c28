// Documents: new, open, save, close and quit, export, and the notebook and page editing of DocumentContext,
// through the running program.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BreakFast;
using Cysharp.Threading.Tasks;
using NanoPlist;
using NUnit.Framework;
using SFB;
using UnityEngine;
using UnityEngine.EventSystems;
using static TestKit;
using BfFile = BreakFast.IO.File;
using Dict = System.Collections.Generic.Dictionary<string, object>;

/// <summary>
/// Drives the running program through its document commands and checks the results in the live
/// DocumentContext, on screen and in the files written. Test input is built with the helpers:
/// documents are written, packed to a property-list dictionary, changed by a delegate and written
/// back, and an answer for the file dialog is queued before the command that opens it. Dialogs are
/// found by their DialogManager components and answered by button index. SetUp records which modal
/// layers exist, and TearDown dismisses leftover dialogs, clears the clipboard, releases Control
/// and closes every document, then fails if a modal layer not recorded at SetUp remains.
/// </summary>
public class DocumentTests
{
    /// <summary>
    /// Modal layers present before the test, so TearDown counts only the layers a test opened.
    /// </summary>
    UIWidgets.ModalHelper[] modalsBefore;

    [SetUp]
    public void Begin() => modalsBefore = UnityEngine.Object.FindObjectsOfType<UIWidgets.ModalHelper>();

    [TearDown]
    public void Close()
    {
        // A dialog a failed test left is closed by its first button (OK, Cancel or Don't save).
        foreach (var dialog in Dialogs())
            dialog._Buttons[0].onClick.Invoke();
        // Three frames pass so the dismissed dialogs can go before the documents are closed.
        Frames(3);
        // Emptied so a slide or folder copied in one test cannot be pasted in the next.
        AppClipboard.Data = new ClipboardDataEmpty();
        // The Ctrl+S test holds Control down; a test failing between its press and release would
        // leave it held for the tests after it.
        Input.SetKeyUp(KeyCode.LeftControl);
        CloseAll();
        // Every modal layer now present must have been there at SetUp; layers that went away in
        // between do not fail the check.
        CollectionAssert.IsSubsetOf(UnityEngine.Object.FindObjectsOfType<UIWidgets.ModalHelper>(), modalsBefore, "a modal layer was left open");
    }

    static IEnumerable<DialogManager> Dialogs() => UnityEngine.Object.FindObjectsOfType<DialogManager>();

    // The dialog on screen, once it is there.
    static DialogManager Dialog()
    {
        // When several dialogs are shown, the last one found is returned.
        Until(() => Dialogs().Any(), "no dialog is shown");
        return Dialogs().Last();
    }

    /// <summary>
    /// The first label holds the message, which tests compare with the localized string.
    /// </summary>
    static string Message(DialogManager dialog) => dialog._Labels[0].text;

    /// <summary>
    /// The meaning of an index depends on the dialog: in the close prompt 0 is Don't save, 1 Cancel
    /// and 2 Save, while in the delete prompt 0 keeps the slide and 1 deletes it. Three frames let
    /// the button's action finish.
    /// </summary>
    static void Press(DialogManager dialog, int button)
    {
        dialog._Buttons[button].onClick.Invoke();
        Frames(3);
    }

    /// <summary>
    /// Completion is polled instead of blocking, so frames keep running while the task works;
    /// GetResult then returns the value or rethrows the task's exception.
    /// </summary>
    static T Wait<T>(UniTask<T> task)
    {
        var awaiter = task.GetAwaiter();
        Until(() => awaiter.IsCompleted, "the task did not end");
        return awaiter.GetResult();
    }

    /// <summary>
    /// The new document's context is read only after three frames, once it has become current.
    /// </summary>
    static DocumentContext New()
    {
        Main.InvokeNew();
        Frames(3);
        return Main.CurrentDocumentContext;
    }

    // Runs the frames of the 0.1 s after which an added row takes the focus.
    static void Settle()
    {
        // Waiting on Time.time rather than on a frame count keeps the wait right at any frame
        // rate; 0.15 s leaves 0.05 s beyond the 0.1 s delay.
        var end = Time.time + 0.15f;
        Until(() => Time.time >= end, "time stands still");
    }

    static void AddFolder()
    {
        // The focus move is let finish so the next step does not act on a row that is about to
        // lose the focus.
        Main.Button_Plus();
        Settle();
    }

    static void AddSlide()
    {
        Main.Button_AddPage();
        Settle();
    }

    /// <summary>
    /// Without an index, the document's first folder.
    /// </summary>
    static Notebook Notebook(int index = 0) => Main.CurrentDocumentContext.CurrentDocument.Notebooks[index];

    static IEnumerable<string> Titles(Notebook notebook) => notebook.Content.pages.Select(p => p.Content.title);

    static IEnumerable<string> NotebookTitles() => Main.CurrentDocumentContext.CurrentDocument.Notebooks.Select(n => n.Content.title);

    // Selects a row and gives it the focus, as a click on it would.
    static void Click<TComponent, TItem>(UIWidgets.ListViewCustom<TComponent, TItem> list, int index) where TComponent : UIWidgets.ListViewItem
    {
        // Select alone changes only the list's selection; setting the selected object gives the
        // row the focus as well, which the copy, cut and delete tests rely on.
        list.Select(index);
        EventSystem.current.SetSelectedGameObject(list.GetItemComponent(index).gameObject);
        Frames(2);
    }

    /// <summary>
    /// Reads the file directly, not through Main, so the assertions see exactly the bytes that were
    /// written.
    /// </summary>
    static Document Read(string path)
        => DocumentSerialization.UnPackDocument(Plist.ReadObjectBinary(System.IO.File.ReadAllBytes(path)), false);

    /// <summary>
    /// The elements of the first slide of the first folder.
    /// </summary>
    static IEnumerable<Element> Elements(Document document)
        => document.Notebooks[0].Content.pages[0].Content.EditorContextRef.CurrentPresentation.Elements;

    // A video element whose file is known, so opening it needs no update.
    static ElementImage Video(string path)
    {
        // FileInfo.Length throws FileNotFoundException when the path does not exist, so the video
        // file must be written first; the duration is fixed at 1000 ms.
        var content = ElementImage.Default(ImageType.Video).Content;
        content.VideoAbsolutePath = path;
        content.VideoDurationMilisec = 1000;
        content.VideoFileByteLength = new FileInfo(path).Length;
        return new ElementImage(content, false);
    }

    static string WriteFile(string name, string text = "video")
    {
        // The default text "video" is what the export test reads back from the copied file.
        var path = TempPath(name);
        System.IO.File.WriteAllText(path, text);
        return path;
    }

    // A document written as the program saves it, changed as an older or a broken file would be.
    static string WritePlist(string name, Action<Dict, List<object>> change, bool xml, params Element[] elements)
    {
        // The document is written and read back before packing, so the dictionary has the layout
        // the program itself produces rather than a hand-built one.
        var dict = (Dict)DocumentSerialization.PackDocument(Read(WriteDocument("Source.bf", elements)));
        // The delegate gets both the whole document and the first slide's elements list, so it can
        // change top-level keys such as "version" or single element members.
        change(dict, (List<object>)Presentation(dict)["elements"]);
        var path = TempPath(name);
        // The same dictionary can be written in either encoding, which lets the open test cover
        // both readers.
        System.IO.File.WriteAllBytes(path, xml ? Plist.WriteObjectXML(dict) : Plist.WriteObjectBinary(dict));
        return path;
    }

    /// <summary>
    /// Goes to notebooks[0].pages[0].presentation; each cast throws InvalidCastException if the
    /// packed layout differs.
    /// </summary>
    static Dict Presentation(Dict document)
        => (Dict)((Dict)((List<object>)((Dict)((List<object>)document["notebooks"])[0])["pages"])[0])["presentation"];

    /// <summary>
    /// The members dictionary of one packed element, where keys such as "ContentText", "Type" or
    /// "VideoPath" are read from.
    /// </summary>
    static Dict Members(object element) => (Dict)((Dict)element)["members"];

    // ---- new, open, save ----

    [Test]
    public void NewDocumentFromTheHomeScreenHasTheDefaultFolderAndSlideWithPresetCovers()
    {
        // The true argument includes inactive children, so the tile is found even if it is hidden.
        var tile = HomeScreen.Instance.GetComponentsInChildren<DocumentItem>(true).Single(d => d.name == "createNewDocument");

        tile.GetComponentInChildren<UnityEngine.UI.Button>().onClick.Invoke();

        // Single also proves that exactly one document was opened.
        var context = Main.DocumentController.DocumentComponents.Single().Context;
        Assert.AreSame(context, Main.CurrentDocumentContext);

        // An empty FilePath marks the document as untitled.
        Assert.AreEqual("", context.FilePath);
        Assert.IsFalse(HomeScreen.Instance.IsShowing);
        var notebook = context.CurrentDocument.Notebooks.Single();
        var page = notebook.Content.pages.Single();
        Assert.AreEqual(("New Folder", "New Slide"), (notebook.Content.title, page.Content.title));
        // Both covers are expected to be JPG data, checked from the bytes rather than from a name.
        Assert.AreEqual(BfFile.ImageFormat.JPG, BfFile.GetImageFormat(notebook.Content.coverImageData));
        Assert.AreEqual(BfFile.ImageFormat.JPG, BfFile.GetImageFormat(page.Content.coverImageData));
        Assert.AreSame(page, Main.PageViewRef.SelectedItem.PageRef);
    }

    [TestCase(false)]
    [TestCase(true)]
    public void OpenReadsBinaryAndXmlPropertyLists(bool xml)
    {
        var text = ElementText.Default();
        // The tests address the first element passed as index 1 of the packed list, which
        // ElementAt(1) reads back below.
        var path = WritePlist("Doc.bf", (doc, elements) => Members(elements[1])["ContentText"] = "hello", xml, text);

        var context = Open(path);

        Assert.AreEqual("hello", ((ElementText)Elements(context.CurrentDocument).ElementAt(1)).Content.ContentText);
        // Opening a file also puts it on the recent list.
        Assert.IsTrue(FileHistoryManager.RecentRecords.Any(r => r.filePath == path));
    }

    [Test]
    public void OpenAsksForTheFile()
    {
        var path = WriteDocument("Chosen.bf", ElementText.Default());
        // The queued path is what the open dialog returns once InvokeOpenAsync shows it.
        StandaloneFileBrowser.QueueAnswer(path);

        Assert.AreEqual(path, Wait(Main.InvokeOpenAsync()));

        // The task yields the chosen path; the document is checked separately, once the current
        // context carries that path.
        Until(() => Main.CurrentDocumentContext?.FilePath == path, "the chosen file did not open");
        // The last dialog shown must be an open dialog with a single filter holding only the
        // extension "bf".
        Assert.AreEqual(("OpenFile", "bf"), (StandaloneFileBrowser.OpenedDialogs.Last().Kind, StandaloneFileBrowser.OpenedDialogs.Last().Extensions.Single().Extensions.Single()));
    }

    [Test]
    public void OpenMigratesAVersion1DocumentTo6()
    {
        // Removing "version" is what makes the file read as a version-1 document.
        var path = WritePlist("Old.bf", (doc, elements) =>
        {
            doc.Remove("version");
            Members(elements[1])["Common.ElementLayout"] = (int)ElementLayoutType.Horizontal;
            Members(elements[3])["Common.ElementLayout"] = (int)ElementLayoutType.Horizontal;
            // Later entries move down one place, so the indexes after this line count in the
            // shortened list.
            elements.RemoveAt(4);
            // An old bare file name, which migration turns into a path under the document's data
            // folder.
            Members(elements[4])["VideoPath"] = "clip.mp4";
            var web = Members(elements[6]);
            web["Type"] = 4;
            web["WebVideo.Service"] = (int)WebVideoService.YouTube;
            web["WebVideo.VideoId"] = "abc";
            web["WebVideo.VideoUrl"] = "https://www.youtube.com/watch?v=abc";
            web["WebVideo.ImageGuid"] = "g";
            web["WebVideo.PosterFrameImageBytes"] = new byte[0];
            Members(elements[8])["Type"] = 5;
        }, false, ElementText.Default(), ElementText.Default(), ElementImage.Default(ImageType.Video),
            ElementWidget.Default(WidgetType.Timer), ElementWidget.Default(WidgetType.Timer));

        var all = Elements(Open(path).CurrentDocument).ToList();

        var texts = all.OfType<ElementText>().ToList();
        // Every text element, including those given no layout, must come out with the grid layout
        // and tile size.
        Assert.IsTrue(texts.All(t => t.CommonContent.ElementLayout == ElementLayoutType.Grid && t.CommonContent.GridLayout == GridLayoutType.Tile2));
        Assert.IsTrue(texts.All(t => t.Content.TextHeight == HightType.Low));
        var video = all.OfType<ElementImage>().Single(e => e.Content.Type == ImageType.Video);
        Assert.AreEqual("data/clip.mp4", video.Content.VideoRelativePath);
        // Worked example: for a file at D/Old.bf the absolute path is D/data/clip.mp4, the
        // directory of the file joined with the migrated relative path.
        Assert.AreEqual(Path.GetDirectoryName(path) + "/data/clip.mp4", video.Content.VideoAbsolutePath);
        var web = all.OfType<ElementImage>().Single(e => e.Content.Type == ImageType.WebVideo);
        Assert.AreEqual(("abc", WebVideoService.YouTube), (web.Content.VideoId, web.Content.VideoService));
        Assert.AreEqual(WidgetType.Chart, all.OfType<ElementWidget>().Single().Content.Type);
    }

    [TestCase("array", "InvalidDocumentError")]
    [TestCase("version", "UndefinedVersionDocumentError")]
    [TestCase("bytes", "DocumentErrorFile")]
    public void OpenShowsTheErrorOfABrokenFile(string broken, string key)
    {
        var path = TempPath("Broken.bf");
        // Three ways to break a file: a property list whose top level is an array, a document with
        // a version string the reader does not define, and three bytes that are no property list
        // at all.
        var content = broken == "array" ? Plist.WriteObjectBinary(new List<object> { 1 })
            : broken == "version" ? Plist.WriteObjectBinary(new Dict { ["version"] = "7", ["notebooks"] = new List<object>() })
            : new byte[] { 1, 2, 3 };
        System.IO.File.WriteAllBytes(path, content);

        Main.OpenFrom(path);

        var dialog = Dialog();
        Assert.AreEqual(LanguageHelper.GetLoadErrorString(key), Message(dialog));
        // The failed open must not leave a tab for the path.
        Assert.IsNull(Main.DocumentController.DocumentComponents.FirstOrDefault(c => c.Context.FilePath == path));
        Press(dialog, 0);
        // The single button both confirms and closes the modal layer.
        Assert.IsFalse(AppDialog.IsShowingModalDialog());
    }

    [Test]
    public void OpenRecentReopensTheFileFromTheHomeScreen()
    {
        var path = WriteDocument("Recent.bf", ElementText.Default());
        Open(path);
        CloseAll();

        // The recent tile is found by the file name shown on it.
        var tile = HomeScreen.Instance.GetComponentsInChildren<DocumentItem>().First(d => d.GetComponentInChildren<TMPro.TextMeshProUGUI>().text == "Recent.bf");
        tile.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();

        Until(() => Main.CurrentDocumentContext?.FilePath == path, "the recent file did not open");
        // The history table keeps the path as UTF-16 bytes, so each row is decoded with
        // Encoding.Unicode before it is compared.
        var stored = new SqliteDatabase("History.db").ExecuteQuery("select path from files").Rows.Select(r => System.Text.Encoding.Unicode.GetString((byte[])r["path"]));
        Assert.AreEqual(path, stored.First());
    }

    [Test]
    public void SaveAsWritesTheDocumentAndReopeningGivesItBack()
    {
        var context = New();
        // A second slide gives the saved file content to recognize after reopening.
        AddSlide();
        var path = TempPath("Saved.bf");
        StandaloneFileBrowser.QueueAnswer(path);

        Assert.AreEqual(path, Wait(Main.InvokeSaveAsAsync()));

        Assert.AreEqual(path, context.FilePath);
        // Saving clears the edit mark.
        Assert.IsFalse(context.IsEdit);
        Assert.AreEqual(path, FileHistoryManager.RecentRecords[0].filePath);
        CloseAll();
        // The document is closed first, so the titles compared come from the file opened again.
        CollectionAssert.AreEqual(new[] { "New Slide", "New Slide (1)" }, Titles(Open(path).CurrentDocument.Notebooks[0]));
    }

    [Test]
    public void SaveAsCancelledWritesNothing()
    {
        var context = New();

        // With no answer queued, the save dialog ends as cancelled and the task yields an empty
        // string.
        Assert.AreEqual("", Wait(Main.InvokeSaveAsAsync()));

        Assert.AreEqual("", context.FilePath);
        Assert.AreEqual("SaveFile", StandaloneFileBrowser.OpenedDialogs.Last().Kind);
    }

    [Test]
    public void SaveAsToAFolderThatIsNotThereShowsTheErrorAndKeepsTheDocumentUntitled()
    {
        var context = New();
        AddFolder();
        Until(() => context.IsEdit, "the edit is not marked");
        // The folder "gone" is never created, so writing the file there fails.
        StandaloneFileBrowser.QueueAnswer(Path.Combine(Path.GetDirectoryName(TempPath("x")), "gone", "Doc.bf"));

        Main.InvokeSaveAs();

        var dialog = Dialog();
        Assert.AreEqual(LanguageHelper.GetDialogString("FailedSaveErrorMessage"), Message(dialog));
        // More than one dialog can follow a failed save; each is answered with its first button
        // until none remain.
        while (Dialogs().Any())
            Press(Dialogs().Last(), 0);
        // The document keeps no path and stays marked as edited, so its changes are not taken as
        // saved.
        Assert.AreEqual(("", true), (context.FilePath, context.IsEdit));
    }

    [Test]
    public void CtrlSSavesTheOpenFileWithVideoPathsRelativeToIt()
    {
        var video = WriteFile("clip.mp4");
        // The document sits in the video's folder, so the saved relative path is the bare file
        // name.
        var path = Path.Combine(Path.GetDirectoryName(video), "Doc.bf");
        // A presentation flag set only in the file checks that a save keeps settings it did not
        // change.
        System.IO.File.Copy(WritePlist("Doc.bf", (doc, _) => Presentation(doc)["numbering"] = true, false, Video(video)), path);
        var context = Open(path);
        AddSlide();
        Until(() => context.IsEdit, "the edit is not marked");

        Input.SetKeyDown(KeyCode.LeftControl);
        Input.PressKey(KeyCode.S);
        // Control is released only after the save, because the shortcut needs it held while S is
        // pressed.
        Until(() => !context.IsEdit, "the document was not saved");
        Input.SetKeyUp(KeyCode.LeftControl);

        var saved = Read(path);
        Assert.AreEqual(2, saved.Notebooks[0].Content.pages.Count);
        var element = Elements(saved).OfType<ElementImage>().Single();
        // The relative path is taken from the document's folder while the absolute path stays the
        // full path of the file.
        Assert.AreEqual(("clip.mp4", video), (element.Content.VideoRelativePath, element.Content.VideoAbsolutePath));
        Assert.IsTrue(saved.Notebooks[0].Content.pages[0].Content.EditorContextRef.CurrentPresentation.Content.Numbering);
    }

    [Test]
    public void SavingAReadOnlySampleAsksForANewFile()
    {
        var sample = Path.Combine(Application.streamingAssetsPath, "SampleDocuments", "Sample.bf");
        // A sample from StreamingAssets is opened read only, so Save must ask for a new path
        // instead of overwriting it.
        Main.OpenFrom(sample, isReadOnly: true);
        Until(() => Main.CurrentDocumentContext?.FilePath == sample, "the sample did not open");
        var path = TempPath("Mine.bf");
        StandaloneFileBrowser.QueueAnswer(path);

        Assert.AreEqual(path, Wait(Main.InvokeSaveAsync()));

        // After the save the document is bound to the new file and can be edited.
        Assert.IsFalse(Main.CurrentDocumentContext.IsReadOnly);
        Assert.IsTrue(System.IO.File.Exists(path));
    }

    // ---- close and quit ----

    [Test]
    public void ClosingAnUnsavedDocumentAsksAndCancelKeepsIt()
    {
        var context = New();
        AddFolder();
        Until(() => context.IsEdit, "the edit is not marked");

        Main.DocumentController.RequestCloseSelectedDocument();
        var dialog = Dialog();
        // An untitled document is named "Untitled.bf" in the prompt.
        Assert.AreEqual(string.Format(LanguageHelper.GetDialogString("ConformSaveMessage"), "Untitled.bf"), Message(dialog));
        // Button 1 cancels the close.
        Press(dialog, 1);

        Assert.AreSame(context, Main.CurrentDocumentContext);
        Assert.AreEqual(1, Main.DocumentController.DocumentComponents.Count);
    }

    [Test]
    public void ClosingAnUnsavedDocumentWithDontSaveLeavesTheFile()
    {
        var path = WriteDocument("Doc.bf");
        // The bytes are kept to prove that Don't save leaves the file unchanged.
        var before = System.IO.File.ReadAllBytes(path);
        var context = Open(path);
        AddFolder();
        Until(() => context.IsEdit, "the edit is not marked");

        Main.DocumentController.RequestCloseSelectedDocument();
        // Button 0 closes without saving, after which the home screen shows.
        Press(Dialog(), 0);

        Assert.AreEqual(0, Main.DocumentController.DocumentComponents.Count);
        Assert.IsTrue(HomeScreen.Instance.IsShowing);
        CollectionAssert.AreEqual(before, System.IO.File.ReadAllBytes(path));
    }

    [Test]
    public void ClosingAnUnsavedDocumentWithSaveWritesItFirst()
    {
        var path = WriteDocument("Doc.bf");
        var context = Open(path);
        AddFolder();
        Until(() => context.IsEdit, "the edit is not marked");

        Main.DocumentController.RequestCloseSelectedDocument();
        // Button 2 saves and then closes.
        Press(Dialog(), 2);

        Assert.AreEqual(0, Main.DocumentController.DocumentComponents.Count);
        CollectionAssert.AreEqual(new[] { "New Folder", "New Folder (1)" }, Read(path).Notebooks.Select(n => n.Content.title));
    }

    [Test]
    public void ClosingAnUnsavedDocumentBehindAnotherWithSaveWritesItAndNotTheOther()
    {
        var path = WriteDocument("First.bf");
        var context = Open(path);
        AddFolder();
        Until(() => context.IsEdit, "the edit is not marked");
        var other = WriteDocument("Second.bf");
        var before = System.IO.File.ReadAllBytes(other);
        Open(other);
        var tab = Main.DocumentController.DocumentComponents.Single(c => c.Context == context);

        // The close button on the tab of the document that is not in front, so the prompt and the
        // save must belong to that document.
        tab.transform.Find("_CloseButton").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Press(Dialog(), 2);

        Assert.AreEqual(other, Main.DocumentController.DocumentComponents.Single().Context.FilePath);
        CollectionAssert.AreEqual(new[] { "New Folder", "New Folder (1)" }, Read(path).Notebooks.Select(n => n.Content.title));
        // The document in front stays open and its file is not written.
        CollectionAssert.AreEqual(before, System.IO.File.ReadAllBytes(other));
    }

    [Test]
    public void QuittingAsksForEachUnsavedDocument()
    {
        var first = New();
        AddFolder();
        Until(() => first.IsEdit, "the edit is not marked");
        var second = New();
        AddFolder();
        Until(() => second.IsEdit, "the edit is not marked");
        try
        {
            // Each unsaved document is prompted for in turn; the first prompt is about the second
            // document, which Don't save closes.
            Application.Quit();
            Press(Dialog(), 0);
            Assert.IsFalse(EngineLoop.HasQuit);
            Assert.AreSame(first, Main.DocumentController.DocumentComponents.Single().Context);

            // Cancel on the prompt for the remaining document stops the quit, so the program keeps
            // running with that document.
            Press(Dialog(), 1);
            Frames(3);
            Assert.IsFalse(EngineLoop.HasQuit);
            Assert.IsFalse(AppDialog.IsShowingModalDialog());
            Assert.AreSame(first, Main.CurrentDocumentContext);
        }
        finally
        {
            // The quit's start marked a clean exit; the program is still running.
            PlayerPrefs.SetInt("Quit Succeeded", 0);
        }
    }

    // ---- export ----

    [Test]
    public void ExportWritesTheDocumentAndItsVideosToAFolder()
    {
        var video = WriteFile("clip.mp4");
        Open(WriteDocument("Doc.bf", Video(video)));
        // The exported file takes the folder's name, Out/Out.bf, and its videos go to Out/data.
        var target = Path.Combine(Path.GetDirectoryName(TempPath("x")), "Out");
        StandaloneFileBrowser.QueueAnswer(target);

        Main.InvokeExport();

        var exported = Path.Combine(target, "Out.bf");
        Until(() => System.IO.File.Exists(exported), "the document was not exported");
        // The copied video must hold the same text that was written as the source.
        Assert.AreEqual("video", System.IO.File.ReadAllText(Path.Combine(target, "data", "clip.mp4")));
        var element = Elements(Read(exported)).OfType<ElementImage>().Single();
        Assert.AreEqual("data/clip.mp4", element.Content.VideoRelativePath);
        Frames(3);
        // No modal layer may remain once the export has finished.
        Assert.IsFalse(AppDialog.IsShowingModalDialog());
    }

    [Test]
    public void HtmlExportFillsTheTemplateWithThePage()
    {
        var text = ElementText.Default();
        Open(WritePlist("Doc.bf", (doc, elements) => Members(elements[1])["ContentText"] = "hello html", false, text));
        var path = TempPath("Page.html");
        StandaloneFileBrowser.QueueAnswer(path);

        Main.InvokeExportHtml();

        Until(() => System.IO.File.Exists(path), "no HTML was written");
        var html = System.IO.File.ReadAllText(path);
        // The page title lists the slide, then the folder, then the program name.
        StringAssert.Contains("<title>New Slide | New Folder | Breakfast</title>", html);
        // Ten is the length of the text id="data">, so the JSON starts right after it; worked
        // example: a match at index 500 puts the start at 510, and the JSON runs up to the next
        // </script>.
        var start = html.IndexOf("id=\"data\">") + 10;
        var data = Newtonsoft.Json.Linq.JObject.Parse(html.Substring(start, html.IndexOf("</script>", start) - start));
        StringAssert.Contains("hello html", data.ToString());
        // No "{{" left means every placeholder of the template was filled.
        StringAssert.DoesNotContain("{{", html);
        Frames(3);
        Assert.IsFalse(AppDialog.IsShowingModalDialog());
    }

    // ---- notebooks and pages ----

    [Test]
    public void AddedFoldersAndSlidesGetUniqueNamesAndUndoRedo()
    {
        var context = New();
        AddFolder();
        // The slide goes to the new folder, which is selected after it is added.
        AddSlide();
        // A clashing name gets the next free number in parentheses.
        Assert.AreEqual(new[] { "New Folder", "New Folder (1)" }, NotebookTitles());
        CollectionAssert.AreEqual(new[] { "New Slide", "New Slide (1)" }, Titles(Notebook(1)));

        // Undo goes back in reverse order: first the slide, then the folder; the two redos bring
        // both back.
        Main.InvokeUndo();
        Assert.AreEqual(1, Notebook(1).Content.pages.Count);
        Main.InvokeUndo();
        Assert.AreEqual(new[] { "New Folder" }, NotebookTitles());
        Main.InvokeRedo();
        Main.InvokeRedo();
        CollectionAssert.AreEqual(new[] { "New Slide", "New Slide (1)" }, Titles(Notebook(1)));
    }

    [Test]
    public void RenamingASlideInItsRowKeepsTitlesUnique()
    {
        New();
        AddSlide();
        var row = Main.PageViewRef.GetItemComponent(1);

        // Calling the edit-done event directly does what finishing the row's text edit does.
        row.TextAreaRef.OnTextEditDone.Invoke("Intro");
        CollectionAssert.AreEqual(new[] { "New Slide", "Intro" }, Titles(Notebook()));

        // A title already used by another slide is refused with a dialog.
        row.TextAreaRef.OnTextEditDone.Invoke("New Slide");
        var dialog = Dialog();
        Assert.AreEqual(string.Format(LanguageHelper.GetDialogString("DuplicatedPage"), "New Slide"), Message(dialog));
        Press(dialog, 0);
        CollectionAssert.AreEqual(new[] { "New Slide", "Intro" }, Titles(Notebook()));
        // The row shows the kept title again, not the refused text.
        Assert.AreEqual("Intro", row.TextAreaRef.EdittingText);
    }

    [Test]
    public void RenamingAFolderInTheInspectorKeepsTitlesUnique()
    {
        New();
        AddFolder();
        Click(Main.NotebookViewRef, 1);
        var inspector = Main.CoverImageInspectorControllerRef;

        // Losing the focus commits the title typed in the inspector.
        inspector.TitleTextRef.text = "New Folder";
        inspector.OnFocusChanged(false);
        // The duplicate name is refused; OK only closes the dialog.
        Press(Dialog(), 0);
        inspector.TitleTextRef.text = "Mine";
        inspector.OnFocusChanged(false);

        Assert.AreEqual(new[] { "New Folder", "Mine" }, NotebookTitles());
        Main.InvokeUndo();
        // One undo takes back the accepted rename, which shows that the refused one left nothing
        // to undo.
        Assert.AreEqual(new[] { "New Folder", "New Folder (1)" }, NotebookTitles());
    }

    // The edit of a slide in a folder that is not the selected one, as the program's rename makes it.
    [Test]
    public void EditingASlideOfAnotherFolderKeepsBothFolders()
    {
        var context = New();
        AddSlide();
        AddFolder();
        Click(Main.NotebookViewRef, 1);
        var page = Notebook(0).Content.pages[0];

        // The edit targets a slide of the first folder while the second folder is selected.
        context.Edit(page, page.Rename("Intro"));

        Assert.AreEqual(new[] { "New Folder", "New Folder (1)" }, NotebookTitles());
        CollectionAssert.AreEqual(new[] { "Intro", "New Slide (1)" }, Titles(Notebook(0)));
        CollectionAssert.AreEqual(new[] { "New Slide" }, Titles(Notebook(1)));
        // The slide list still shows the selected folder, so the edit must not replace it with the
        // edited folder's slides.
        CollectionAssert.AreEqual(new[] { "New Slide" }, Main.PageViewRef.DataSource.Select(i => i.PageRef.Content.title));
    }

    [Test]
    public void DeletingASlideAsksFirst()
    {
        New();
        AddSlide();
        Click(Main.PageViewRef, 1);

        // Delete acts on the row that has the focus, and asks first.
        Input.PressKey(KeyCode.Delete);
        var dialog = Dialog();
        Assert.AreEqual(string.Format(LanguageHelper.GetDialogString("ConformDeletePageMessage"), "New Slide (1)"), Message(dialog));
        // Button 0 keeps the slide.
        Press(dialog, 0);
        Assert.AreEqual(2, Notebook().Content.pages.Count);

        // The row is selected again before the second Delete.
        Click(Main.PageViewRef, 1);
        Input.PressKey(KeyCode.Delete);
        // Button 1 deletes the slide.
        Press(Dialog(), 1);
        CollectionAssert.AreEqual(new[] { "New Slide" }, Titles(Notebook()));
        Assert.AreEqual(1, Main.PageViewRef.GetItemsCount());
    }

    [Test]
    public void DraggingASlideRowPutsItWhereItIsDropped()
    {
        var context = New();
        AddSlide();
        AddSlide();
        var rows = Main.PageViewRef;
        var before = new[] { "New Slide", "New Slide (1)", "New Slide (2)" };
        var after = new[] { "New Slide (1)", "New Slide", "New Slide (2)" };
        CollectionAssert.AreEqual(before, Titles(Notebook()));

        var last = rows.GetItemComponent(2).RectTransform;
        // The drop point is computed in a lambda instead of beforehand.
        EditorTests.Drag(rows.GetItemComponent(0).RectTransform, () =>
        {
            var r = Algorithm.GetScreenRectangle(last);
            // Three quarters of the last row's height from its yMin; worked example: yMin 100 and
            // height 40 give y 130. The test expects the dragged first slide to land between the
            // other two, not after the last.
            return new Vector2(r.center.x, r.yMin + r.height * 0.75f);
        });

        CollectionAssert.AreEqual(after, Titles(Notebook()));
        CollectionAssert.AreEqual(after, rows.DataSource.Select(i => i.PageRef.Content.title));
        Until(() => context.IsEdit, "no edit mark");
        Main.InvokeUndo();
        CollectionAssert.AreEqual(before, Titles(Notebook()));
        Main.InvokeRedo();
        var path = TempPath("Dragged.bf");
        StandaloneFileBrowser.QueueAnswer(path);
        // The redone order is saved, so the file must hold the dragged order.
        Wait(Main.InvokeSaveAsAsync());
        CollectionAssert.AreEqual(after, Titles(Read(path).Notebooks[0]));
    }

    [Test]
    public void DroppingASlideOnAnotherFolderRowMovesItThere()
    {
        var context = New();
        AddSlide();
        AddFolder();
        // The first folder is selected so its slides fill the slide list.
        Main.NotebookViewRef.Select(0);
        Frames(3);

        var folder = Main.NotebookViewRef.GetItemComponent(1).RectTransform;
        // The second slide is dropped on the centre of the second folder's row.
        EditorTests.Drag(Main.PageViewRef.GetItemComponent(1).RectTransform, () => Algorithm.GetScreenRectangle(folder).center);

        CollectionAssert.AreEqual(new[] { "New Slide" }, Titles(Notebook(0)));
        // The moved slide goes to the end of the target folder and keeps its title.
        CollectionAssert.AreEqual(new[] { "New Slide", "New Slide (1)" }, Titles(Notebook(1)));
        // Only the slide left behind stays in the list of the selected folder.
        Assert.AreEqual(1, Main.PageViewRef.GetItemsCount());
        Until(() => context.IsEdit, "no edit mark");
        Main.InvokeUndo();
        Assert.AreEqual(2, Notebook(0).Content.pages.Count);
        Assert.AreEqual(1, Notebook(1).Content.pages.Count);
    }

    [Test]
    public void CoverImageComesFromTheChosenFile()
    {
        New();
        var before = Notebook().Content.pages[0].Content.coverImageData;
        // A 16 by 16 texture gives a size the loaded cover can be checked against.
        var image = new Texture2D(16, 16);
        var path = TempPath("cover.png");
        System.IO.File.WriteAllBytes(path, image.EncodeToPNG());
        // The row's context menu is built directly, and its single menu is expected to hold the
        // cover command.
        var menu = Main.PageViewRef.GetItemComponent(0).BuildContextMenu(null, null).Single();
        StandaloneFileBrowser.QueueAnswer(path);

        menu.Items.Single(i => i.Label == LanguageHelper.GetContextMenuCaption("MenuChangeCoverImage")).OnClick();
        Frames(3);

        // The cover keeps the chosen file's bytes exactly, not a re-encoded copy.
        CollectionAssert.AreEqual(System.IO.File.ReadAllBytes(path), Notebook().Content.pages[0].Content.coverImageData);
        Assert.AreEqual(16, Notebook().Content.pages[0].Content.coverImage.texture.width);
        Main.InvokeUndo();
        // Undo restores the very same array object, not an equal copy.
        Assert.AreSame(before, Notebook().Content.pages[0].Content.coverImageData);
    }

    [Test]
    public void CoverImageThatIsNoImageShowsAnError()
    {
        New();
        var before = Notebook().Content.pages[0].Content.coverImageData;
        var menu = Main.PageViewRef.GetItemComponent(0).BuildContextMenu(null, null).Single();
        // A file named .png that holds only text.
        StandaloneFileBrowser.QueueAnswer(WriteFile("cover.png", "no image"));

        menu.Items.Single(i => i.Label == LanguageHelper.GetContextMenuCaption("MenuChangeCoverImage")).OnClick();

        var dialog = Dialog();
        Assert.AreEqual(LanguageHelper.GetLoadErrorString("ImageErrorFile"), Message(dialog));
        Press(dialog, 0);
        // After the error the cover is still the same array object.
        Assert.AreSame(before, Notebook().Content.pages[0].Content.coverImageData);
    }

    [Test]
    public void CopyPasteCutAndDuplicateOfSlides()
    {
        New();
        Click(Main.PageViewRef, 0);

        Main.Copy();
        // Paste and Duplicate each add a slide next to the selection, with the next free title.
        Main.Paste();
        Main.Duplicate();
        Settle();
        CollectionAssert.AreEqual(new[] { "New Slide", "New Slide (1)", "New Slide (2)" }, Titles(Notebook()));
        // Each slide has its own guid, so the copies are distinct slides.
        Assert.AreEqual(3, Notebook().Content.pages.Select(p => p.Content.guid).Distinct().Count());

        Click(Main.PageViewRef, 0);
        // Cut removes the slide; it goes back to the clipboard.
        Main.Cut();
        CollectionAssert.AreEqual(new[] { "New Slide (1)", "New Slide (2)" }, Titles(Notebook()));
        Main.Paste();
        // The slide keeps its title when pasted, since no slide is named that after the cut, and
        // it is expected in second place, not at the end.
        CollectionAssert.AreEqual(new[] { "New Slide (1)", "New Slide", "New Slide (2)" }, Titles(Notebook()));
    }

    [Test]
    public void CopyPasteAndDuplicateOfFolders()
    {
        New();
        AddSlide();
        Click(Main.NotebookViewRef, 0);

        Main.Copy();
        Main.Paste();
        Main.Duplicate();
        Settle();

        Assert.AreEqual(new[] { "New Folder", "New Folder (1)", "New Folder (2)" }, NotebookTitles());
        // A copied folder brings its slides along with their titles.
        CollectionAssert.AreEqual(Titles(Notebook(0)), Titles(Notebook(1)));
        CollectionAssert.AreEqual(Titles(Notebook(0)), Titles(Notebook(2)));
    }

    [Test]
    public void SlidePastedIntoAnotherDocumentKeepsItsVideo()
    {
        var video = WriteFile("clip.mp4");
        var path = Path.Combine(Path.GetDirectoryName(video), "Doc.bf");
        var content = Video(video).Content;
        // Only the relative path points at the real file; the absolute one points nowhere.
        content.VideoRelativePath = "clip.mp4";
        content.VideoAbsolutePath = "/elsewhere/clip.mp4";
        System.IO.File.Copy(WriteDocument("Doc.bf", new ElementImage(content, false)), path);
        Open(path);
        Click(Main.PageViewRef, 0);
        Main.Copy();

        New();
        Click(Main.PageViewRef, 0);
        Main.Paste();

        var pasted = Notebook().Content.pages[1].Content.EditorContextRef.CurrentPresentation.Elements.OfType<ElementImage>().Single();
        // In the untitled target the element holds no relative path and an absolute path to the
        // real file, which can come only from the relative path joined with the source document's
        // folder.
        Assert.AreEqual(("", video), (pasted.Content.VideoRelativePath, pasted.Content.VideoAbsolutePath));
    }

    [Test]
    public void TheTabShowsTheFileNameAndTheEditMark()
    {
        var context = New();
        var tab = Main.DocumentController.SelectedCompornent.transform;
        var label = tab.Find("_Label").GetComponent<TMPro.TextMeshProUGUI>();
        var mark = tab.Find("_EditingSymbol").gameObject;
        // A new document's tab shows "Untitled.bf" without the edit mark.
        Assert.AreEqual(("Untitled.bf", false), (label.text, mark.activeSelf));
        Assert.AreEqual("Breakfast", NativePluginAPI.WindowTitle);

        AddFolder();
        Until(() => mark.activeSelf, "no edit mark");
        Assert.IsTrue(context.IsEdit);

        StandaloneFileBrowser.QueueAnswer(TempPath("Named.bf"));
        Wait(Main.InvokeSaveAsAsync());
        // Two frames let the tab take the new name and drop the mark.
        Frames(2);
        Assert.AreEqual(("Named.bf", false), (label.text, mark.activeSelf));
    }
}

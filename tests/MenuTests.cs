// The menu bar (MenuBarCreator's menus through MenuBarControl) and the context menus (BfContextMenuManager on
// the context-menu key), run with the mouse as a user runs them.
using System;
using System.Collections.Generic;
using System.Linq;
using BreakFast;
using NUnit.Framework;
using UnityEngine;
using static EditorTests;
using static TestKit;

public class MenuTests
{
    /// <summary>
    /// Runs after every test, so a test that fails with a menu bar menu or a context menu still
    /// open does not leave it open for the next test; Restore, from the statically imported
    /// helpers, runs only after both kinds of menu are closed.
    /// </summary>
    [TearDown]
    public void Close()
    {
        Bar.CancelMenu();
        BfContextMenuManager.DeleteContextMenu();
        Restore();
    }

    /// <summary>
    /// Looked up again on each use with FindObjectOfType, so helpers always reach the menu bar of
    /// the current scene rather than a cached one.
    /// </summary>
    static MenuBarControl Bar => UnityEngine.Object.FindObjectOfType<MenuBarControl>();

    static string Caption(string key) => LanguageHelper.GetMenuCaption(key);

    // ---- The menu bar

    static ItemElementControl[] OpenItems() => Bar.GetOpenedMenus().SelectMany(m => m.GetComponentsInChildren<ItemElementControl>()).ToArray();

    /// <summary>
    /// Given to Click and Point as their reaches test, it accepts a GameObject only when the
    /// nearest component of c's type on it or its parents is c itself, so a hit on a neighbouring
    /// control of the same type does not count.
    /// </summary>
    static Func<GameObject, bool> Reaches(Component c) => go => go.GetComponentInParent(c.GetType()) == c;

    // Opens a menu of the menu bar with a click on its name.
    static void OpenMenu(string key)
    {
        // First throws when no menu name matches the caption, so an unknown key fails here rather
        // than clicking nothing.
        var menu = Bar.ElementCtls.First(c => c.GetLabel() == Caption(key));
        Click((RectTransform)menu.transform, reaches: Reaches(menu));
        Assert.IsTrue(Bar.GetOpenedMenus().Any(), "the menu did not open");
    }

    static ItemElementControl Item(string label)
    {
        // Searches the items of every open menu and takes the last match, and fails the test
        // rather than returning null.
        var item = OpenItems().LastOrDefault(i => i.GetElement().Label == label);
        Assert.IsNotNull(item, "no open item " + label);
        return item;
    }

    // Clicks an item of the open menus, given by its language key (or its label).
    static void ClickItem(string key, bool isKey = true)
    {
        // With isKey false the text is already the shown label, as for a file path in the recent
        // list or a caption with the experimental mark appended.
        var item = Item(isKey ? Caption(key) : key);
        Click((RectTransform)item.transform, reaches: Reaches(item));
        // The two frames let the item's command act before the caller checks its result.
        Frames(2);
    }

    // Rests the mouse on an item until its submenu opens.
    static void Hover(string key)
    {
        var item = Item(Caption(key));
        // Only moves the mouse and does not click, so the item's hover handling is what has to
        // open the submenu.
        Input.mousePosition = Point((RectTransform)item.transform, reaches: Reaches(item));
        // The wait ends only when an open child menu names this item's GameObject as its parent.
        Until(() => Bar.GetOpenedMenus().Any(m => m.isChildMenu && m.GetParentMenu() == item.gameObject), "the submenu did not open");
        Frames(1);
    }

    /// <summary>
    /// Every key but the last is hovered to open a submenu, and the last is clicked; Run("File",
    /// "FilePrint", "FilePrintFull") opens File, hovers FilePrint and clicks FilePrintFull. An
    /// empty path throws at Last.
    /// </summary>
    static void Run(string menu, params string[] path)
    {
        OpenMenu(menu);
        foreach (var key in path.Take(path.Length - 1))
            Hover(key);
        ClickItem(path.Last());
    }

    /// <summary>
    /// Cancels the menu and waits a frame before returning, so the next OpenMenu starts with the
    /// menu bar closed.
    /// </summary>
    static bool Enabled(string menu, string key)
    {
        OpenMenu(menu);
        var enabled = Item(Caption(key)).GetElement().IsEnable;
        Bar.CancelMenu();
        Frames(1);
        return enabled;
    }

    static DialogManager Dialog() => UnityEngine.Object.FindObjectsOfType<DialogManager>().FirstOrDefault();

    static void CloseDialog()
    {
        Until(() => Dialog() != null, "no dialog");
        var dialog = Dialog();
        // Prefers the first active button in the dialog's own list; only when there is none does
        // it look for a child Button named Cancel, and First throws if that is missing too.
        var button = dialog._Buttons.FirstOrDefault(b => b != null && b.isActiveAndEnabled)
            ?? dialog.GetComponentsInChildren<UnityEngine.UI.Button>().First(b => b.name == "Cancel");
        button.onClick.Invoke();
        // Waits for both the modal flag and the DialogManager to go, so the next step does not
        // meet a dialog that is still closing.
        Until(() => !AppDialog.IsShowingModalDialog() && Dialog() == null, "the dialog stays");
    }

    [Test]
    public void FileMenuMakesOpensSavesAndClosesDocuments()
    {
        OpenPage("|a|");
        var path = Main.FilePath;
        Click(View('a'));
        // Adds a text element after the selected a, so the saved page becomes |a|N|.
        Editor.ButtonPush_AddText();

        Run("File", "FileSave");
        Until(() => !Main.CurrentDocumentContext.IsEdit, "not saved");
        var copy = TempPath("Copy.bf");
        // The answer is queued before the menu item runs, so the save dialog that Save As opens
        // returns the copy path without user input.
        SFB.StandaloneFileBrowser.QueueAnswer(copy);
        Run("File", "FileSaveAs");
        Until(() => Main.FilePath == copy, "not saved as");
        Run("File", "FileClose");
        Until(() => !Main.DocumentController.DocumentComponents.Any(), "not closed");

        // Reopens the first path, which holds the edit because FileSave wrote it before Save As
        // moved the document to the copy.
        SFB.StandaloneFileBrowser.QueueAnswer(path);
        Run("File", "FileOpen");
        Until(() => Main.FilePath == path && Elements.Count > 0 && Views.Count == Elements.Count, "not opened");
        Assert.AreEqual("|a|N|", Shape(), "the saved page");
        Run("File", "FileNew");
        // After the open there is one document; FileNew adds a second one that has no file path
        // yet.
        Until(() => Main.DocumentController.DocumentComponents.Count() == 2 && Main.FilePath == "", "no new document");
    }

    [Test]
    public void OpenRecentListsTheRecentFilesAndOpensOne()
    {
        OpenPage("|a|");
        var path = Main.FilePath;
        CloseAll();

        OpenMenu("File");
        Hover("FileOpenRecent");
        // Reads the first item whose parent is the only open child menu, which must be the path of
        // the file just closed.
        Assert.AreEqual(path, OpenItems().First(i => Bar.GetOpenedMenus().Single(m => m.isChildMenu).transform == i.transform.parent).GetElement().Label, "the latest file comes first");
        ClickItem(path, isKey: false);
        Until(() => Main.FilePath == path, "the recent file did not open");
    }

    [Test]
    public void FileMenuExportsPrintsAndShowsThePreferences()
    {
        OpenPage("|a|");
        var folder = TempPath("Export");
        SFB.StandaloneFileBrowser.QueueAnswer(folder);
        Run("File", "FileExport", "FileExportCollectFiles");
        Until(() => System.IO.File.Exists(System.IO.Path.Combine(folder, "Export.bf")), "not exported");

        var html = TempPath("Page.html");
        SFB.StandaloneFileBrowser.QueueAnswer(html);
        OpenMenu("File");
        Hover("FileExport");
        // The HTML item's label carries the experimental mark, so it is built here and passed as a
        // label, not as a key.
        ClickItem(LanguageHelper.AppendExperimental(Caption("FileExportHtml")), isKey: false);
        Until(() => System.IO.File.Exists(html), "no HTML");

        // Clearing the list first means the count below sees only the two print pages.
        Application.OpenedUrls.Clear();
        Run("File", "FilePrint", "FilePrintFull");
        Run("File", "FilePrint", "FilePrintPage");
        Assert.AreEqual(2, Application.OpenedUrls.Count(u => u.Contains("/print/")), string.Join(" ", Application.OpenedUrls));

        Run("File", "FilePreferences");
        Assert.IsNotNull(UnityEngine.Object.FindObjectOfType<SettingsDialog>());
        CloseDialog();
    }

    [Test]
    public void QuitAsksTheProgramToQuit()
    {
        var asked = 0;
        // The handler counts each request and returns false, so the quit is refused and the test
        // run keeps going.
        Func<bool> refuse = () => { asked++; return false; };
        Application.wantsToQuit += refuse;
        try
        {
            Run("File", "FileQuit");
            Frames(2);
        }
        finally
        {
            // Removed in finally so that a failing Run does not leave every later quit refused.
            Application.wantsToQuit -= refuse;
        }
        // Exactly one request shows the item asked to quit once.
        Assert.AreEqual(1, asked);
    }

    [Test]
    public void EditMenuRunsTheEditorsCommands()
    {
        OpenPage("|a|b|");
        Click(View('a'));
        // Copy then paste inserts after the selected a: |a|b| becomes |a|a|b|, and Duplicate adds
        // one more a.
        Run("Edit", "EditCopy");
        Run("Edit", "EditPaste");
        Assert.AreEqual("|a|a|b|", Shape());
        Run("Edit", "EditDuplicate");
        Assert.AreEqual("|a|a|a|b|", Shape());
        Click(View('b'));
        // Cut removes the selected b; Undo brings it back and Redo removes it again.
        Run("Edit", "EditCut");
        Assert.AreEqual("|a|a|a|", Shape());
        Run("Edit", "EditUndo");
        Assert.AreEqual("|a|a|a|b|", Shape());
        Run("Edit", "EditRedo");
        Assert.AreEqual("|a|a|a|", Shape());
    }

    [Test]
    public void LayoutMenuAddsEachElementKind()
    {
        OpenPage("|a|");
        Click(View('a'));
        // One element kind for each item of the Add Element submenu, the menu being reopened each
        // time because a click closes it.
        foreach (var key in new[] { "Text", "Image", "Video", "TimerWidget", "DiceWidget", "WebCameraWidget", "UniverseWidget", "WebVideoWidget", "ChartWidget", "PictogramWidget", "Embed" })
        {
            OpenMenu("Layout");
            Hover("LayoutAddElement");
            // Only the Embed item carries the experimental mark on its label.
            ClickItem(key == "Embed" ? LanguageHelper.AppendExperimental(Caption("LayoutAddElementEmbed")) : Caption("LayoutAddElement" + key), isKey: false);
        }
        // The letters follow the menu order after a, so each new element lands after the one added
        // before it.
        Assert.AreEqual("|a|N|I|V|W|W|W|W|Y|W|W|E|", Shape());
    }

    [Test]
    public void LayoutMenuAddsFoldersAndSlidesAndGroupsCollapsesAndExpands()
    {
        OpenPage("|a|b|");
        var notebooks = Main.CurrentDocumentContext.CurrentDocument.Notebooks.Count;
        Run("Layout", "LayoutAddNote");
        Until(() => Main.CurrentDocumentContext.CurrentDocument.Notebooks.Count == notebooks + 1, "no folder added");
        OpenPage("|a|b|");
        var pages = Main.NotebookViewRef.SelectedItem.NotebookRef.Content.pages.Count;
        Run("Layout", "LayoutAddPage");
        Until(() => Main.NotebookViewRef.SelectedItem.NotebookRef.Content.pages.Count == pages + 1, "no slide added");

        OpenPage("|a|b|");
        Click(View('a'));
        // CtrlClick adds b to the selection, so Group joins a and b into one group, |ab|.
        CtrlClick(View('b'));
        Run("Layout", "LayoutGroup");
        Assert.AreEqual("|ab|", Shape());
        Editor.ButtonPush_AddImage();
        var image = ((ElementImageCompornent)View('I')).ElementImageContainerRef;
        Run("Layout", "LayoutCollapseAll");
        // Elements[1] is the group, because index 0 holds the page's leading separator.
        Assert.IsFalse(Elements[1].CommonContent.State.IsExpand);
        Assert.IsFalse(image.IsExpand);
        // The two frames come before b's view is checked, since that check is about b's view being
        // hidden rather than about its state.
        Frames(2);
        Assert.IsFalse(View('b').gameObject.activeSelf);
        // Once everything is collapsed, Collapse All is disabled.
        Assert.IsFalse(Enabled("Layout", "LayoutCollapseAll"), "all is collapsed");
        Run("Layout", "LayoutExpandAll");
        Assert.IsTrue(Elements[1].CommonContent.State.IsExpand);
        Assert.IsTrue(image.IsExpand);
        Click(View('a'));
        Run("Layout", "LayoutUnGroup");
        Assert.AreEqual("|a|b|I|", Shape());
    }

    [Test]
    public void ViewShareAndHelpItemsOpenTheirPagesAndDialogs()
    {
        OpenPage("|a|");
        Application.OpenedUrls.Clear();
        Run("View", "ViewPlayPresentation");
        Run("Share", "CloudOpenPage");
        Run("Help", "HelpTerms");
        Run("Help", "HelpPrivacyPolicy");
        Run("Help", "HelpLicense");
        // Five pages are expected: the presentation, the cloud page and the three help pages;
        // Until allows for pages that open after the click returns.
        Until(() => Application.OpenedUrls.Count == 5, "the pages did not open: " + string.Join(" ", Application.OpenedUrls));
        // The first URL comes from Play Presentation, the first item run.
        StringAssert.Contains("/preview/", Application.OpenedUrls[0]);
        CollectionAssert.Contains(Application.OpenedUrls, AppDialog.TermsUrl);
        CollectionAssert.Contains(Application.OpenedUrls, AppDialog.PrivacyPolicyUrl);
        CollectionAssert.Contains(Application.OpenedUrls, AppDialog.LicenseUrl);

        Run("Share", "CloudLogin");
        var login = UnityEngine.Object.FindObjectOfType<BreakFast.Cloud.CloudLoginDialog>();
        Assert.IsNotNull(login, "no sign-in dialog");
        // The sign-in dialog is closed through its own button handler rather than through
        // CloseDialog.
        login.OnClickCloseButton();
        Until(() => !AppDialog.IsShowingModalDialog(), "the sign-in dialog stays");
        Run("Help", "HelpAbout");
        CloseDialog();
        // Redirects the update host to a local port for the update check only; the finally clears
        // the mapping even when no dialog appears.
        HostMap.Set("updates.example", "http://127.0.0.1:1/");
        try
        {
            Run("Help", "HelpCheckForUpdates");
            CloseDialog();
        }
        finally
        {
            HostMap.Set("updates.example", null);
        }
        Run("Help", "HelpUserReport");
        CloseDialog();
    }

    [Test]
    public void MenuItemsFollowTheDocumentAndTheSelection()
    {
        // With no document open, the document items are disabled.
        Assert.IsFalse(Enabled("File", "FileClose"), "no document");
        Assert.IsFalse(Enabled("File", "FileSave"));
        Assert.IsFalse(Enabled("Layout", "LayoutAddElement"));
        Assert.IsFalse(Enabled("View", "ViewPlayPresentation"));
        // With nobody signed in, Share Page is disabled.
        Assert.IsFalse(Enabled("Share", "CloudSharePage"), "nobody is signed in");

        OpenPage("|a|b|");
        Assert.IsTrue(Enabled("File", "FileClose"));
        Assert.IsTrue(Enabled("Layout", "LayoutAddElement"));
        Click(View('a'));
        Assert.IsFalse(Enabled("Edit", "EditUndo"));
        Assert.IsTrue(Enabled("Edit", "EditCopy"));
        // Group needs more than one selected element, so it is disabled after a single click and
        // enabled after the CtrlClick.
        Assert.IsFalse(Enabled("Layout", "LayoutGroup"));
        CtrlClick(View('b'));
        Assert.IsTrue(Enabled("Layout", "LayoutGroup"));
        Wait(0.45f);
        Click(View('b'));
        // Deleting b puts a step on the undo list, which enables Undo.
        Press(KeyCode.Delete);
        Assert.IsTrue(Enabled("Edit", "EditUndo"));
        // A click on the empty viewport clears the selection, so Copy becomes disabled.
        Click(Editor.ScrollRectRef.viewport);
        Assert.IsFalse(Enabled("Edit", "EditCopy"), "nothing is selected");
    }

    // ---- Context menus

    static BfContextMenuComponent Top => BfContextMenuManager.ContextMenus.Peek();

    // Presses the context-menu key (the right button) over the target and returns the menu that opens.
    static BfContextMenuComponent RightClick(RectTransform target, Func<GameObject, bool> reaches = null)
    {
        // Button 1 is the right mouse button, which opens the context menu.
        Click(target, button: 1, reaches: reaches);
        Until(() => BfContextMenuManager.ContextMenus.Count > 0, "no context menu");
        return Top;
    }

    /// <summary>
    /// Joins the item labels with commas and writes separators as "-", giving strings such as
    /// "Add,-,Group,Ungroup,-,Cut,...".
    /// </summary>
    static string Labels(BfContextMenuComponent menu) => string.Join(",", menu.ContextMenu.Items.Select(i => i.IsSeparator ? "-" : i.Label));

    /// <summary>
    /// Searches only the newest menu; after HoverMenuItem that has to be the submenu, so Peek must
    /// return the menu opened last.
    /// </summary>
    static BfContextMenuItemComponent MenuItem(string label) => Top.ItemComponents.First(i => i.Item.Label == label);

    static void ClickMenuItem(string label)
    {
        Click((RectTransform)MenuItem(label).transform);
        Frames(2);
    }

    static void HoverMenuItem(string label)
    {
        // The submenu counts as open once exactly one more context menu exists than before the
        // hover.
        var count = BfContextMenuManager.ContextMenus.Count;
        Input.mousePosition = Point((RectTransform)MenuItem(label).transform);
        Until(() => BfContextMenuManager.ContextMenus.Count == count + 1, "the submenu did not open");
        Frames(1);
    }

    /// <summary>
    /// The five edit captions that close most of the context menus, in the order the menus list
    /// them.
    /// </summary>
    static string Edit => string.Join(",", new[] { "EditCut", "EditCopy", "EditPaste", "EditDuplicate", "EditDelete" }.Select(Caption));

    [Test]
    public void ElementContextMenuSelectsTheElementAndRunsItsItems()
    {
        OpenPage("|a|b|I|");

        var menu = RightClick(View('b').rectTransform);
        Assert.AreEqual(Caption("LayoutAddElement") + ",-," + Caption("LayoutGroup") + "," + Caption("LayoutUnGroup") + ",-," + Edit, Labels(menu));
        // A right click selects the element under the mouse.
        Assert.AreEqual("b", Selected());
        // Group is disabled with only b selected.
        Assert.IsFalse(MenuItem(Caption("LayoutGroup")).Item.IsEnable);
        ClickMenuItem(Caption("EditDelete"));
        Assert.AreEqual("|a|I|", Shape());
        // Running an item closes the context menu, leaving none on the stack.
        Assert.AreEqual(0, BfContextMenuManager.ContextMenus.Count, "the menu closes");

        RightClick(View('a').rectTransform);
        HoverMenuItem(Caption("LayoutAddElement"));
        ClickMenuItem(Caption("LayoutAddElementDiceWidget"));
        Assert.AreEqual("|a|W|I|", Shape());

        menu = RightClick(View('I').rectTransform);
        // An image's menu puts Import Image between Add Element and the rest.
        StringAssert.StartsWith(Caption("LayoutAddElement") + ",-," + LanguageHelper.GetContextMenuCaption("MenuImportImage") + ",-,", Labels(menu));
    }

    [Test]
    public void ElementContextMenuEditItemsRunOnTheElementUnderTheMouse()
    {
        OpenPage("|a|b|c|");
        // a is selected, but the edit items below act on the element under the mouse, not on the
        // selection.
        Click(View('a'));

        RightClick(View('b').rectTransform);
        ClickMenuItem(Caption("EditCopy"));
        RightClick(View('b').rectTransform);
        // The paste lands after the right-clicked b, giving |a|b|b|c|.
        ClickMenuItem(Caption("EditPaste"));
        Assert.AreEqual("|a|b|b|c|", Shape());
        RightClick(View('c').rectTransform);
        ClickMenuItem(Caption("EditDuplicate"));
        Assert.AreEqual("|a|b|b|c|c|", Shape());
        RightClick(View('a').rectTransform);
        ClickMenuItem(Caption("EditCut"));
        Assert.AreEqual("|b|b|c|c|", Shape());
        // After Cut, the clipboard holds a copy of the cut a alone.
        Assert.AreEqual("a", string.Concat(((ClipboardDataElements)AppClipboard.Data).Clone().Select(Letter)));

        Click(View('b'));
        // Last picks the second c, so the group is made of the first b and the last c.
        CtrlClick(Views.Last(v => Letter(v.ElementRef) == 'c'));
        RightClick(View('b').rectTransform);
        ClickMenuItem(Caption("LayoutGroup"));
        Assert.AreEqual("|bc|b|c|", Shape());
    }

    [Test]
    public void GroupContextMenuRunsItsItemsOnTheGroup()
    {
        OpenPage("|ab|c|");
        var group = Groups().Single();

        var menu = RightClick(group.rectTransform);
        Assert.AreEqual(Caption("LayoutAddElement") + ",-," + Caption("LayoutGroup") + "," + Caption("LayoutUnGroup") + ",-," + Edit, Labels(menu));
        Assert.IsTrue(group.Selected);
        ClickMenuItem(Caption("LayoutUnGroup"));
        Assert.AreEqual("|a|b|c|", Shape());
    }

    [Test]
    public void SeparatorContextMenuInsertsAndPastesAtTheSeparator()
    {
        OpenPage("|a|b|");

        // Views[2] is the separator between a and b (Views[0] is the leading separator and
        // Views[1] is a); the test accepts only hits on that separator.
        var menu = RightClick(Views[2].rectTransform, go => go.GetComponentInParent<ElementSeparatorCompornent>() == Views[2]);
        Assert.AreEqual(Caption("LayoutAddElement") + ",-," + Edit, Labels(menu));
        // Collects every add item except Timer and the separators before the menu opens, so they
        // can be run directly after the Timer item is clicked.
        var adds = menu.ContextMenu.Items[0].ChildMenu.Items.Where(i => !i.IsSeparator && i.Label != Caption("LayoutAddElementTimerWidget")).ToList();
        HoverMenuItem(Caption("LayoutAddElement"));
        ClickMenuItem(Caption("LayoutAddElementTimerWidget"));
        Assert.AreEqual("|a|W|b|", Shape());
        // Elements[3] is the new widget: separator, a, separator, widget.
        Assert.AreEqual(WidgetType.Timer, ((ElementWidget)Elements[3]).Content.Type);
        adds.ForEach(i => i.OnClick());
        // Each item is inserted right after the separator that follows a, pushing the earlier ones
        // down, so the order comes out reversed: Text (N) ends up nearest the Timer and Pictogram
        // nearest a.
        Assert.AreEqual("|a|W|W|Y|W|W|W|V|I|N|W|b|", Shape(), "each item inserts right after that separator");

        OpenPage("|a|W|b|");
        Click(View('a'));
        // Two lines on the system clipboard paste as two text elements, p and q.
        GUIUtility.systemCopyBuffer = "p\nq";
        // Views[4] is the separator between W and b, so the paste goes there and not after the
        // selected a.
        RightClick(Views[4].rectTransform, go => go.GetComponentInParent<ElementSeparatorCompornent>() == Views[4]);
        ClickMenuItem(Caption("EditPaste"));
        Assert.AreEqual("|a|W|p|q|b|", Shape());
    }

    [Test]
    public void EditorBackgroundContextMenuAddsAtTheEnd()
    {
        OpenPage("|a|b|");

        // The test accepts only hits on the viewport itself, so no element is reached and the
        // added text goes to the end of the page.
        var menu = RightClick(Editor.ScrollRectRef.viewport, go => go.transform == Editor.ScrollRectRef.viewport);
        Assert.AreEqual(Caption("LayoutAddElement") + ",-," + Edit, Labels(menu));
        HoverMenuItem(Caption("LayoutAddElement"));
        ClickMenuItem(Caption("LayoutAddElementText"));
        Assert.AreEqual("|a|b|N|", Shape());
    }

    [Test]
    public void PageAndNotebookContextMenusRunTheirItems()
    {
        OpenPage("|a|");
        var pages = Main.NotebookViewRef.SelectedItem.NotebookRef.Content.pages.Count;
        var page = Main.PageViewRef.GetItemComponent(0);

        var menu = RightClick((RectTransform)page.transform, go => go.GetComponentInParent<PageCompornent>() == page);
        // The cover item's caption depends on whether the page already has a cover image.
        var cover = LanguageHelper.GetContextMenuCaption(page.Item.PageRef.Content.coverImage == null ? "MenuImportCoverImage" : "MenuChangeCoverImage");
        Assert.AreEqual(string.Join(",", Caption("LayoutAddPage"), "-", cover, "-", LanguageHelper.GetContextMenuCaption("MenuPlayPresentation"),
            LanguageHelper.GetContextMenuCaption("MenuSharePage"), "-", Edit), Labels(menu));
        ClickMenuItem(Caption("LayoutAddPage"));
        Until(() => Main.NotebookViewRef.SelectedItem.NotebookRef.Content.pages.Count == pages + 1, "no slide added");

        var notebooks = Main.CurrentDocumentContext.CurrentDocument.Notebooks.Count;
        var notebook = Main.NotebookViewRef.GetItemComponent(0);
        menu = RightClick((RectTransform)notebook.transform, go => go.GetComponentInParent<NotebookCompornent>() == notebook);
        StringAssert.StartsWith(Caption("LayoutAddNote") + ",-,", Labels(menu));
        ClickMenuItem(Caption("LayoutAddNote"));
        Until(() => Main.CurrentDocumentContext.CurrentDocument.Notebooks.Count == notebooks + 1, "no folder added");
    }
}

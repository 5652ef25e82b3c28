// Element search (the search field, its results and history) and the statistics of a page or notebook.
using System.Collections.Generic;
using System.Linq;
using BreakFast;
using BreakFast.IO;
using NanoPlist;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static TestKit;

public class SearchTests
{
    static SearchManager Search => Main.SearchManagerRef;

    static SearchResultView Results => Search.GetComponentInChildren<SearchResultView>(true);

    static InspectorTextField Field => Search.GetComponentInChildren<InspectorTextField>(true);

    static ElementSearcher Searcher => Search.GetComponent<ElementSearcher>();

    /// <summary>
    /// The search history is static and shared, so SetUp keeps a copy and TearDown puts it back.
    /// </summary>
    List<string> _history;

    [SetUp]
    public void Keep() => _history = SearchManager.SearchStringHistory.ToList();

    [TearDown]
    public void Restore()
    {
        // Leaves search mode and resets the field and the AND mode, so each test starts with an
        // empty OR search.
        if (Search.IsActive)
            Search.OnButtonPush_SwitchSearchMode();
        Field.Text = "";
        Searcher.AndMode = false;
        SearchManager.SearchStringHistory = new Queue<string>(_history);
        CloseAll();
    }

    static ElementText Text(string text, string caption = "")
    {
        var content = ElementText.Default().Content;
        content.ContentText = text;
        content.Caption = caption;
        return new ElementText(content);
    }

    static Page NewPage(string title, params Element[] elements)
    {
        var page = Page.NewPage(title);
        // Every element is followed by a separator, and one more separator starts the page: two
        // elements give separator, e1, separator, e2, separator.
        var all = new List<Element> { new ElementSeparator() };
        all.AddRange(elements.SelectMany(e => new[] { e, new ElementSeparator() }));
        page.Content.EditorContextRef.CurrentPresentation = new Presentation(new Presentation.ContentType { Theme = ThemeType.FlatYellow, Elements = all.AsReadOnly() });
        return page;
    }

    static Notebook NewNotebook(string title, params Page[] pages) => new Notebook(new Notebook.ContentType { title = title, pages = pages.ToList().AsReadOnly() });

    // A document of the given notebooks, written as the program saves.
    public static string WriteNotebooks(string name, params Notebook[] notebooks)
    {
        var document = new Document(new Document.ContentType { notebooks = notebooks.ToList().AsReadOnly() });
        var path = TempPath(name);
        // Written as a binary plist of the packed document, the same form the program saves in, so
        // Open reads it through its normal path.
        System.IO.File.WriteAllBytes(path, Plist.WriteObjectBinary(DocumentSerialization.PackDocument(document)));
        return path;
    }

    // Types the words into the search field and submits them, as Enter does.
    static List<DocumentNodeItem> Submit(string words)
    {
        if (!Search.IsActive)
            Search.OnButtonPush_SwitchSearchMode();
        Field.Text = words;
        // Invokes the field's submit event directly, as Enter would, then waits two frames for the
        // results list to fill.
        Field.OnSubmit.Invoke(words);
        Frames(2);
        return Results.CurrentItems.ToList();
    }

    static string[] Found(string words) => Submit(words).Select(item => item.Text).ToArray();

    [Test]
    public void AResultFocusesItsNotebookPageAndElement()
    {
        Open(WriteNotebooks("Search.bf",
            NewNotebook("Notes", NewPage("Intro", Text("Hello"))),
            NewNotebook("Food", NewPage("Menu", Text("Soup")), NewPage("Dessert", Text("Cake"), Text("Apple pie")))));

        var items = Submit("apple");
        Assert.AreEqual(1, items.Count);
        // Element results end with a space, while notebook and page titles do not.
        Assert.AreEqual("Apple pie ", items[0].Text);
        items[0].GetComponent<Button>().onClick.Invoke();

        Until(() => Editor.CurrentEditorContext.Components.Any(c => c.Selected), "the element is not selected");
        Assert.AreEqual("Food", Main.NotebookViewRef.SelectedItem.NotebookRef.Content.title);
        Assert.AreEqual("Dessert", Main.PageViewRef.SelectedItem.PageRef.Content.title);
        var selected = Editor.CurrentEditorContext.Components.Single(c => c.Selected);
        Assert.AreEqual("Apple pie", ((ElementText)selected.ElementRef).Content.ContentText);
        Assert.AreEqual(selected.gameObject, EventSystem.current.currentSelectedGameObject);
    }

    [Test]
    public void ResultsCoverTitlesAndElementsInOrder()
    {
        var caption = ElementImage.Default(ImageType.SingleImage).Content;
        caption.Caption = "fruit photo";
        var widget = ElementWidget.Default(WidgetType.Timer).Content;
        widget.Title = "Fruit timer";
        var embed = ElementEmbed.Default();
        Open(WriteNotebooks("Kinds.bf", NewNotebook("Fruit", NewPage("Fruit list", Text("plain", "fruit caption"), new ElementImage(caption), new ElementWidget(widget), embed))));

        // Matching ignores case, and the results come in document order: notebook title, page
        // title, a text with its caption joined, the image caption and the widget title; the embed
        // adds no result.
        CollectionAssert.AreEqual(new[] { "Fruit", "Fruit list", "plain fruit caption", "fruit photo", "Fruit timer " }, Found("FRUIT"));
    }

    /// <summary>
    /// Full-width letters match plain ones, and hiragana matches katakana.
    /// </summary>
    [TestCase("ＡＰＰＬＥ", "Apple")]
    [TestCase("りんご", "リンゴ")]
    public void KeywordsAreNormalised(string words, string text)
    {
        Open(WriteDocument("Normal.bf", Text(text)));
        CollectionAssert.AreEqual(new[] { text + " " }, Found(words));
    }

    [Test]
    public void WordsMatchAnyOrAllByTheMode()
    {
        Open(WriteDocument("Modes.bf", Text("red apple"), Text("green apple"), Text("red car")));

        // The ideographic space also splits words, and by default a result needs only one of them.
        CollectionAssert.AreEquivalent(new[] { "red apple ", "green apple ", "red car " }, Found("red　apple"));
        Searcher.AndMode = true;
        // In AND mode a result needs every word, in any order.
        CollectionAssert.AreEqual(new[] { "red apple " }, Found("apple red"));
    }

    [Test]
    public void HistoryKeepsTheLastFiveSearchesAndRunsThemAgain()
    {
        SearchManager.SearchStringHistory.Clear();
        Open(WriteDocument("History.bf", Text("one two three four five six")));
        // A repeated search is not added again and keeps its place: one, two, (one skipped),
        // three, four, five fills five slots, and six pushes out one.
        foreach (var words in new[] { "one", "two", "one", "three", "four", "five", "six" })
            Submit(words);
        CollectionAssert.AreEqual(new[] { "two", "three", "four", "five", "six" }, SearchManager.SearchStringHistory);

        Field.Text = "";
        // An empty change event shows the history instead of results, in the same order as the
        // queue.
        Field.OnChanged.Invoke("");
        Frames(2);
        var shown = Results.GetComponentsInChildren<DocumentNodeHistory>();
        CollectionAssert.AreEqual(SearchManager.SearchStringHistory, shown.Select(h => h.Text));
        // shown[1] is "three"; clicking it puts the word back into the field and runs the search
        // again, which finds the single text.
        shown[1].GetComponent<Button>().onClick.Invoke();
        Frames(2);
        Assert.AreEqual("three", Field.Text);
        Assert.AreEqual(1, Results.CurrentItems.Count);
    }

    [Test]
    public void StatisticsCountThePageAndTheNotebook() => SettingsTests.KeepingSettings(() =>
    {
        // KeepingSettings restores the settings after the test, so the language change does not
        // outlast it.
        SettingsTests.UseLanguage(2);
        var video = ElementImage.Default(ImageType.Video).Content;
        video.VideoDurationMilisec = 150_000;
        video.VideoAbsolutePath = "/nowhere/clip.mp4";
        var image = ElementImage.Default(ImageType.SingleImage);
        Open(WriteNotebooks("Stats.bf", NewNotebook("Talk",
            NewPage("One", Text("one two three", "four"), image),
            NewPage("Two", ElementWidget.Default(WidgetType.Dice), new ElementImage(video)))));
        var statistics = Main.StatisticsInspectorControllerRef;

        EventSystem.current.SetSelectedGameObject(Main.PageViewRef.GetItemComponent(0).gameObject);
        Frames(2);
        // Page One counts the three words of the text plus the one word of its caption, and its
        // one image; that page has no video.
        Assert.AreEqual("4", statistics.WordCountTextRef.text.Split(' ')[0]);
        Assert.AreEqual("1", statistics.ImageCountTextRef.text.Split(' ')[0]);
        Assert.AreEqual("00:00:00", statistics.MovieDurationTextRef.text);
        Assert.IsFalse(statistics.VideoNotFoundRtfRef.gameObject.activeSelf);

        EventSystem.current.SetSelectedGameObject(Main.NotebookViewRef.GetItemComponent(0).gameObject);
        Frames(2);
        Assert.AreEqual("1", statistics.WidgetCountTextRef.text.Split(' ')[0]);
        Assert.AreEqual("2", statistics.PageCountTextRef.text.Split(' ')[0]);
        // 150,000 ms of video in the notebook shows as 00:02:30, and its missing file turns on the
        // not-found notice.
        Assert.AreEqual("00:02:30", statistics.MovieDurationTextRef.text);
        Assert.IsTrue(statistics.VideoNotFoundRtfRef.gameObject.activeSelf, "the broken video link is not shown");
        // 150 s of video, 4 words at 0.6 s, one image and one widget at 60 s: 272.4 s.
        StringAssert.StartsWith("4", statistics.RequiredTimeTextRef.text);
    });
}

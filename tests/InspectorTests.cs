// The inspectors: each control of an inspector, changed as the user changes it, delivers its edit to the
// editor as one undoable commit of the page's presentation, seen in /preview/json and kept by save.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using BreakFast;
using Cysharp.Threading.Tasks;
using NanoPlist;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static TestKit;

/// <summary>
/// Each test opens a document of its own in a temporary file and works its inspectors. Close then
/// closes every document after each test.
/// </summary>
public class InspectorTests
{
    /// <summary>
    /// OpenPage and OpenGroup set this file, and Kept saves and reopens it.
    /// </summary>
    string path;

    [TearDown]
    public void Close() => CloseAll();

    // Opens a new document of one page holding the elements, each in a run of its own.
    void OpenPage(params Element[] elements) => Open(path = WriteDocument("Inspect.bf", elements));

    // Opens a new document of one page whose elements make one run: a group.
    void OpenGroup(params Element[] elements)
    {
        // A new Document is indexed at notebook 0 and page 0, so it has at least one of each.
        var document = new Document();
        var context = document.Notebooks[0].Content.pages[0].Content.EditorContextRef;
        // Separators only at both ends and none between the elements, so all of them form one run.
        var all = new Element[] { new ElementSeparator() }.Concat(elements).Append(new ElementSeparator()).ToList();
        // This replaces the page's whole presentation, with the FlatYellow theme and the element
        // list built above.
        context.CurrentPresentation = new Presentation(new Presentation.ContentType { Theme = ThemeType.FlatYellow, Elements = all.AsReadOnly() });
        path = TempPath("Group.bf");
        // The document is written directly as a binary plist and then opened like any file.
        System.IO.File.WriteAllBytes(path, Plist.WriteObjectBinary(DocumentSerialization.PackDocument(document)));
        Open(path);
    }

    // The n-th element of the page (separators left out).
    static Element At(int index) => Editor.CurrentEditorContext.CurrentPresentation.Elements.Where(e => !e.IsSeparator).ElementAt(index);

    /// <summary>
    /// This asks the program's HTTP server for /preview/json, drops the separators by their Type
    /// number and gives the n-th element's content. Preview(i) and At(i) name the same element.
    /// </summary>
    static JToken Preview(int index) =>
        JObject.Parse(Get("/preview/json"))["Elements"].Where(e => (int)e["Type"] != (int)ElementType.Separator).ElementAt(index)["ElementContent"];

    // Selects the elements' views as a click does (the editor takes the focus) and returns the inspector shown.
    static T Select<T>(params int[] indexes) where T : IElementInspector
    {
        // The views in page order without separators. The indexes given to Select point into this
        // list.
        var views = Editor.CurrentEditorContext.Components.Where(c => !c.IsSeparator).ToList();
        Editor.SelectComponents(indexes.Select(i => views[i]));
        // The editor takes the focus, as after a click. The inspector is looked up two frames
        // later.
        EventSystem.current.SetSelectedGameObject(views[indexes[0]].gameObject);
        Frames(2);
        return Shown<T>();
    }

    static T Shown<T>() where T : IElementInspector
    {
        // Single throws unless exactly one inspector of type T is among the element inspectors and
        // the group inspectors together.
        var inspector = Editor.Inspectors.Concat(Editor.GroupInspectors).OfType<T>().Single();
        Assert.IsTrue(inspector.gameObject.activeInHierarchy, typeof(T).Name + " is not shown");
        return inspector;
    }

    // Selects the page's group as a click on it does.
    static T SelectGroup<T>() where T : IElementInspector
    {
        // The page must hold exactly one group, or Single throws.
        var group = Editor.ContentRef.GetComponentsInChildren<ElementGroupCompornent>().Single();
        // The click event names the group through pointerDrag, and the group object then takes the
        // focus.
        Editor.OnPointerClick_Group(new PointerEventData(EventSystem.current) { pointerDrag = group.gameObject });
        EventSystem.current.SetSelectedGameObject(group.gameObject);
        Frames(2);
        return Shown<T>();
    }

    static T Field<T>(object owner, string name)
    {
        // This walks from the object's type up through its base types. Reflection does not return
        // private fields of a base class from a derived type, so each level is searched with
        // DeclaredOnly.
        for (var t = owner.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(owner);
        }
        throw new MissingFieldException(name);
    }

    /// <summary>
    /// Setting isOn raises the toggle's change only when the value differs. Checking a toggle that
    /// is already on does nothing, which is why ThemeToggleCommitsItsTheme turns its toggle off
    /// first.
    /// </summary>
    static void Check(Toggle toggle, bool on = true)
    {
        toggle.isOn = on;
        Frames();
    }

    /// <summary>
    /// The click handlers are called directly, with no pointer event, and then one frame runs.
    /// </summary>
    static void Click(Button button)
    {
        button.onClick.Invoke();
        Frames();
    }

    /// <summary>
    /// Setting the text alone does not commit, as TextAreaCommitsTheContentWhenItLosesFocus shows.
    /// The edit is delivered when the area reports losing the focus.
    /// </summary>
    static void Type(InspectorTextArea area, string text)
    {
        area.text = text;
        area.OnFocusChanged(false);
        Frames();
    }

    static void Type(InspectorScrollTextArea area, string text)
    {
        area.text = text;
        area.OnFocusChanged(false);
        Frames();
    }

    /// <summary>
    /// This field reports losing the focus through an event rather than a method, but it commits
    /// the same way.
    /// </summary>
    static void Type(InspectorTextField field, string text)
    {
        field.Text = text;
        field.OnFocusChanged.Invoke(false);
        Frames();
    }

    /// <summary>
    /// The task moves on with the engine's frames, so it is polled frame by frame and never blocked
    /// on. GetResult throws again any exception the task ended with.
    /// </summary>
    static T Wait<T>(UniTask<T> task)
    {
        var awaiter = task.GetAwaiter();
        Until(() => awaiter.IsCompleted, "the task did not end");
        return awaiter.GetResult();
    }

    /// <summary>
    /// The PNG of a new 16x12 texture, written to a temporary file and returned by path for the
    /// file dialog.
    /// </summary>
    static string Png(int width, int height)
    {
        var texture = new Texture2D(width, height);
        var file = TempPath("Image.png");
        System.IO.File.WriteAllBytes(file, texture.EncodeToPNG());
        return file;
    }

    // Saves the document, closes it and opens it again.
    static void Saved(string path)
    {
        // The old context is kept, so the reopened document can be told apart from the one just
        // saved.
        var saved = Main.CurrentDocumentContext;
        // The save must finish and report the same path the document was opened from.
        Assert.AreEqual(path, Wait(Main.InvokeSaveAsync()));
        CloseAll();
        Main.OpenFrom(path);
        // The wait lasts until a new context with this path has more than one component view, that
        // is, until the page is built again.
        Until(() => Main.CurrentDocumentContext != saved && Main.CurrentDocumentContext?.FilePath == path && Editor.CurrentEditorContext.Components.Count > 1, "the saved document did not open");
        Frames(3);
    }

    // The edit is in the page's presentation and in its preview; it was one commit, which one undo takes
    // back and redo brings again; saved and reopened, the document keeps it.
    void Kept<T>(int index, Func<Element, T> read, T before, T after, string json)
    {
        // The value is checked in the model first, then in the preview JSON at the given path,
        // such as Common.ElementColor.
        Assert.AreEqual(after, read(At(index)));
        var value = Preview(index).SelectToken(json);
        // The JSON writes enums and chars as their numbers and bools as True or False. For
        // example, TextSizeMode.Large is compared as the text of its integer value.
        Assert.AreEqual(after is Enum || after is char ? Convert.ToInt32(after).ToString() : after is bool b ? (b ? "True" : "False") : after.ToString(), value.ToString());
        // One undo must give back the value from before, and leave nothing more to undo. So the
        // edit and everything the test did before it since the page opened were one commit.
        Editor.InvokeUndo();
        Frames();
        Assert.AreEqual(before, read(At(index)));
        Assert.IsFalse(Editor.CanUndo(), "more than one commit");
        // Redo brings the edit back before the save. After reopening, the saved file must hold it.
        Editor.InvokeRedo();
        Frames();
        Saved(path);
        Assert.AreEqual(after, read(At(index)));
    }

    /// <summary>
    /// These casts throw InvalidCastException when the element is of another kind.
    /// </summary>
    static ElementText.ContentType Text(Element e) => ((ElementText)e).Content;
    static ElementImage.ContentType Image(Element e) => ((ElementImage)e).Content;
    static ElementWidget.ContentType Widget(Element e) => ((ElementWidget)e).Content;

    // ---- Text

    [Test]
    public void TextSizeToggleSetsTheTextSize()
    {
        OpenPage(ElementText.Default());
        // The third size toggle turns the default Regular into Large.
        Check(Select<TextInspectorController>(0).FontSizeToggleRefs[2]);
        Kept(0, e => Text(e).TextSize, TextSizeMode.Regular, TextSizeMode.Large, "TextSize");
    }

    // Each toggle list maps its toggles, in order, to the values of its property.
    [TestCase("FontSizeToggleRefs", 0, "TextSize", TextSizeMode.Small)]
    [TestCase("HeightToggleRefs", 0, "TextHeight", HightType.Low)]
    [TestCase("HeightToggleRefs", 2, "TextHeight", HightType.High)]
    [TestCase("AlignVToggleRefs", 0, "TextVerticalAlignment", TextVerticalAlignmentMode.Top)]
    [TestCase("AlignVToggleRefs", 2, "TextVerticalAlignment", TextVerticalAlignmentMode.Bottom)]
    [TestCase("AlignHToggleRefs", 1, "TextAlignment", TextAlignmentMode.Center)]
    [TestCase("AlignHToggleRefs", 2, "TextAlignment", TextAlignmentMode.Right)]
    public void TextTogglesSetTheirValuesInOrder(string list, int index, string property, object value)
    {
        OpenPage(ElementText.Default(), ElementText.Default());
        // Both texts are selected. The toggle picked from the named list must set the same value
        // in each of them.
        Check(Field<List<Toggle>>(Select<TextInspectorController>(0, 1), list)[index]);
        for (int i = 0; i < 2; i++)
            Assert.AreEqual(value, typeof(ElementText.ContentType).GetField(property).GetValue(Text(At(i))));
    }

    [Test]
    public void TextAreaCommitsTheContentWhenItLosesFocus()
    {
        OpenPage(ElementText.Default());
        var inspector = Select<TextInspectorController>(0);
        // The text is set and a frame runs without the focus leaving, so the element still holds
        // the default text.
        inspector.InspectorMainTextAreaRef.text = "Hello";
        Frames();
        Assert.AreEqual("New Text", Text(At(0)).ContentText, "committed before the focus left");
        Type(inspector.InspectorMainTextAreaRef, "Hello");
        Kept(0, e => Text(e).ContentText, "New Text", "Hello", "ContentText");
    }

    [Test]
    public void CaptionAndLinkAreCommittedAndTheLinkOpens()
    {
        OpenPage(ElementText.Default());
        var inspector = Select<TextInspectorController>(0);
        Type(inspector.InspectorCaptionTextAreaRef, "Note");
        // Turning the link toggle on stores LinkToURL. The URL then comes from the area typed into
        // next.
        Check(inspector.LinkToURLRef);
        Type(inspector.InspectorLinkToURLAreaRef, "https://example.com/");
        // The button is found by its child name. The URL it opens is recorded in
        // Application.OpenedUrls, newest last.
        Click(inspector.transform.Find("OpenLink").GetComponent<Button>());
        Assert.AreEqual(("Note", true, "https://example.com/"), (Text(At(0)).Caption, Text(At(0)).LinkToURL, Text(At(0)).LinkedURL));
        Assert.AreEqual("https://example.com/", Application.OpenedUrls.Last());
        Saved(path);
        Assert.AreEqual(("Note", true, "https://example.com/"), (Text(At(0)).Caption, Text(At(0)).LinkToURL, Text(At(0)).LinkedURL));
    }

    [Test]
    public void BulletMenuNumbersTheText()
    {
        OpenPage(ElementText.Default());
        var menu = Select<TextInspectorController>(0).MainTextStyleMenuRef;
        // This opens the style dropdown. Its menu object is read from a private field and must
        // hold three items.
        menu.OnButtonClick();
        Frames();
        var items = Field<GameObject>(menu, "currentOpenedDropdownMenu").GetComponentsInChildren<DropdownMenuItemControl>();
        Assert.AreEqual(3, items.Length);
        // The third item turns on numbering. The menu closes, and the view's rendered text shows
        // "1. ".
        Click(items[2].ItemButton);
        Assert.IsFalse(menu.IsOpen);
        var view = (ElementTextCompornent)Editor.CurrentEditorContext.Components.First(c => !c.IsSeparator);
        StringAssert.Contains("1. ", view.MainTextTMProRef.text);
        Kept(0, e => Text(e).ContentTextBullet, TextBulletMode.None, TextBulletMode.Number, "ContentTextBullet");
    }

    [Test]
    public void FontListSetsTheCaptionFont()
    {
        OpenPage(ElementText.Default());
        var list = Select<TextInspectorController>(0).CaptionTextFontStyleListRef;
        // Inactive items are counted as well. Two items because Auto has none, and the second sets
        // Sub.
        var items = list.GetComponentsInChildren<DropdownItem>(true);
        Assert.AreEqual(2, items.Length, "one item per font but Auto");
        Click(Field<Button>(items[1], "button"));
        Kept(0, e => Text(e).CaptionFontType, ElementFontType.Auto, ElementFontType.Sub, "CaptionFontType");
    }

    // ---- Image

    [Test]
    public void ImageHeightToggleSetsTheHeight()
    {
        OpenPage(ElementImage.Default(ImageType.SingleImage));
        // The first height toggle turns the image's default High into Low.
        Check(Field<List<Toggle>>(Select<ImageInspectorController>(0), "heightToggles")[0]);
        Kept(0, e => Image(e).Height, HightType.High, HightType.Low, "Height");
    }

    // The clips in the toggles' order; a crop position is offered for the clips that cut the image.
    [Test]
    public void ClipTogglesSetTheClipAndOfferACropWhereItCuts()
    {
        OpenPage(ElementImage.Default(ImageType.SingleImage));
        var inspector = Select<ImageInspectorController>(0);
        var clips = Field<List<Toggle>>(inspector, "clippingToggles");
        // Each clip and whether it cuts the image. When it cuts, the alignment group is
        // interactable and a crop position can be picked.
        var cuts = new[] { (ClipMode.Fit, false), (ClipMode.Circle, true), (ClipMode.Square, true), (ClipMode.Block, false), (ClipMode.Fill, true) };
        foreach (var (clip, cut) in cuts)
        {
            // The toggles' order is Fill, Fit, Circle, Square, Block. For example, Fit is toggle
            // 1. The loop ends on Fill, so the alignment group is left enabled.
            Check(clips[new[] { ClipMode.Fill, ClipMode.Fit, ClipMode.Circle, ClipMode.Square, ClipMode.Block }.ToList().IndexOf(clip)]);
            Assert.AreEqual((clip, cut), (Image(At(0)).Clip, Field<CanvasGroup>(inspector, "alignmentGroup").interactable));
        }
        // The fifth alignment toggle sets CenterBottom.
        Check(Field<List<Toggle>>(inspector, "alignmentToggles")[4]);
        Assert.AreEqual(AlignmentMode.CenterBottom, Image(At(0)).CropPosition);
    }

    [Test]
    public void ImageCaptionAndLinkAreCommitted()
    {
        OpenPage(ElementImage.Default(ImageType.SingleImage));
        var inspector = Select<ImageInspectorController>(0);
        Type(Field<InspectorTextArea>(inspector, "captionTextArea"), "Photo");
        Check(Field<Toggle>(inspector, "linkToURLToggle"));
        Type(Field<InspectorTextArea>(inspector, "linkToURLTextArea"), "https://example.com/");
        // Caption, link switch and URL are checked only after saving and reopening.
        Saved(path);
        Assert.AreEqual(("Photo", true, "https://example.com/"), (Image(At(0)).Caption, Image(At(0)).LinkToURL, Image(At(0)).LinkedURL));
    }

    // ---- Colour

    [Test]
    public void ColorToggleSetsTheElementColor()
    {
        OpenPage(ElementImage.Default(ImageType.SingleImage));
        // The third colour toggle turns Plain into Primal.
        Check(Select<ColorInspectorController>(0).ColorToggleRefs[2]);
        Kept(0, e => e.CommonContent.ElementColor, ElementColorType.Plain, ElementColorType.Primal, "Common.ElementColor");
    }

    [Test]
    public void OverlayToggleSetsTheFilter()
    {
        OpenPage(ElementText.Default());
        Check(Select<ColorInspectorController>(0).OverLayFilter);
        Kept(0, e => e.CommonContent.OverLayFilter, false, true, "Common.OverLayFilter");
    }

    [Test]
    public void BackgroundImageOfATextIsImportedBlurredAndInverted()
    {
        OpenPage(ElementText.Default());
        var inspector = Select<ColorInspectorController>(0);
        // Picking a background sets the text's colour to None and shows the background
        // sub-inspector.
        Check(inspector.BackgroundImageToggleRef);
        Assert.AreEqual(ElementColorType.None, At(0).CommonContent.ElementColor);
        Assert.IsTrue(inspector.BackgroundImageInspector.gameObject.activeSelf);
        var image = Png(16, 12);
        // QueueAnswer gives this path as the answer of the next file dialog, which the import
        // button opens.
        SFB.StandaloneFileBrowser.QueueAnswer(image);
        Click(inspector.ImportImageButton);
        // The import ends some frames later, so the test waits until the bytes are in the element.
        Until(() => At(0).CommonContent.BackgroundImageBytes?.Length > 0, "no background image");
        Frames();
        Check(inspector.BlurToggle);
        Check(inspector.InverseTextColorToggle);
        var export = TempPath("Background.png");
        // The export writes the stored bytes to this file. They must equal the imported file byte
        // for byte, so the image is stored unchanged.
        SFB.StandaloneFileBrowser.QueueAnswer(export);
        Click(inspector.ExportImageButton);
        Assert.AreEqual(System.IO.File.ReadAllBytes(image), System.IO.File.ReadAllBytes(export));
        Saved(path);
        var common = At(0).CommonContent;
        Assert.AreEqual((System.IO.File.ReadAllBytes(image), true, true), (common.BackgroundImageBytes, common.BackgroundImageBlur, common.BackgroundImageTextColorInverse));
    }

    // A background is for texts: picked for a text and an image, the image keeps its colour.
    [Test]
    public void BackgroundLeavesTheColorOfOtherKinds()
    {
        OpenPage(ElementText.Default(), ElementImage.Default(ImageType.SingleImage));
        // The text and the image are selected together. The text becomes None, while the image
        // keeps Plain.
        Check(Select<ColorInspectorController>(0, 1).BackgroundImageToggleRef);
        Assert.AreEqual((ElementColorType.None, ElementColorType.Plain), (At(0).CommonContent.ElementColor, At(1).CommonContent.ElementColor));
    }

    [Test]
    public void ChartOffersNoPrimalColor()
    {
        OpenPage(ElementWidget.Default(WidgetType.Chart), ElementText.Default());
        var toggles = Select<ColorInspectorController>(0).ColorToggleRefs;
        // For the chart, the third toggle is hidden.
        Assert.AreEqual(new[] { true, true, false }, toggles.Select(t => t.gameObject.activeSelf).ToArray());
        // The same toggle objects are shown again when the text is selected, so all three must be
        // active once more.
        Select<ColorInspectorController>(1);
        Assert.IsTrue(toggles.All(t => t.gameObject.activeSelf));
    }

    // ---- Groups

    [Test]
    public void GroupColorToggleColorsTheGroup()
    {
        OpenGroup(ElementText.Default(), ElementText.Default());
        // The fourth group colour toggle sets Primal on every element of the run. The second is
        // checked here, and Kept follows the first.
        Check(SelectGroup<ColorGroupInspectorController>().ColorToggleRefs[3]);
        Assert.AreEqual(ElementColorType.Primal, At(1).CommonContent.GroupColor);
        Kept(0, e => e.CommonContent.GroupColor, ElementColorType.None, ElementColorType.Primal, "Common.GroupColor");
    }

    [Test]
    public void GroupLayoutTogglesSetTheLayout()
    {
        OpenGroup(ElementText.Default(), ElementText.Default());
        var inspector = SelectGroup<GroupLayoutInspectorController>();
        // The third frame toggle sets the Frame layout with BrickTop. The sixth grid toggle then
        // sets Grid with WingEdge.
        Check(inspector.FrameToggleRefs[2]);
        Assert.AreEqual((ElementLayoutType.Frame, FrameLayoutType.BrickTop), (At(1).CommonContent.ElementLayout, At(1).CommonContent.FrameLayout));
        Check(inspector.GridToggleRefs[5]);
        Assert.AreEqual((ElementLayoutType.Grid, GridLayoutType.WingEdge), (At(1).CommonContent.ElementLayout, At(1).CommonContent.GridLayout));
        // Undo takes back the grid change, so the frame change is the only commit left for Kept to
        // check against the default StepLeft.
        Editor.InvokeUndo();
        Frames();
        Kept(0, e => e.CommonContent.FrameLayout, FrameLayoutType.StepLeft, FrameLayoutType.BrickTop, "Common.FrameLayout");
    }

    // The layout commits only a real change: picking the layout the group has adds no undo step.
    [Test]
    public void GroupLayoutCommitsOnlyARealChange()
    {
        OpenGroup(ElementText.Default(), ElementText.Default());
        var inspector = SelectGroup<GroupLayoutInspectorController>();
        // Turning the toggle off and back on leaves the group's layout as it was, and nothing is
        // left to undo.
        Check(inspector.VerticalToggleRef, false);
        Check(inspector.VerticalToggleRef);
        Assert.IsFalse(Editor.CanUndo());
    }

    // ---- Animation, height, embed, presenter

    [Test]
    public void AnimationAndScrollTogglesSetTheModes()
    {
        OpenPage(ElementText.Default());
        var inspector = Select<AnimationInspectorController>(0);
        // The first scroll toggle sets Off. Undo takes it back, so the animation change is the
        // single commit for Kept.
        Check(inspector.ScrollToggleRefs[0]);
        Assert.AreEqual(ScrollMode.Off, At(0).CommonContent.ScrollModeValue);
        Editor.InvokeUndo();
        Frames();
        // The second animation toggle turns None into Secret.
        Check(inspector.AnimationToggleRefs[1]);
        Kept(0, e => e.CommonContent.AnimationModeValue, AnimationMode.None, AnimationMode.Secret, "Common.AnimationModeValue");
    }

    [Test]
    public void HeightOfAMixedSelectionSetsEachKind()
    {
        OpenPage(ElementText.Default(), ElementImage.Default(ImageType.SingleImage), ElementEmbed.Default());
        // A text, an image and an embed selected together. The first toggle sets Low in each
        // kind's own field: TextHeight, Height, and the embed's Height.
        Check(Field<List<Toggle>>(Select<HeightInspector>(0, 1, 2), "heightToggles")[0]);
        Assert.AreEqual((HightType.Low, HightType.Low), (Text(At(0)).TextHeight, Image(At(1)).Height));
        Kept(2, e => ((ElementEmbed)e).Content.Height, HightType.High, HightType.Low, "Height");
    }

    // The height inspector is for mixed selections only: other inspectors set the height of one kind.
    [TestCase(new[] { 0 })]
    [TestCase(new[] { 0, 1 })]
    [TestCase(new[] { 2, 3 })]
    [TestCase(new[] { 0, 4 })]
    public void HeightInspectorIsNotShownForOneKind(int[] selection)
    {
        // The page is two texts, two images and a dice widget. The cases select one text, both
        // texts, both images, and a text with the widget.
        OpenPage(ElementText.Default(), ElementText.Default(), ElementImage.Default(ImageType.SingleImage), ElementImage.Default(ImageType.SingleImage), ElementWidget.Default(WidgetType.Dice));
        // PresenterInspector is the inspector Select looks up here. It must be shown for every one
        // of these selections.
        Select<PresenterInspector>(selection);
        Assert.IsFalse(Editor.Inspectors.OfType<HeightInspector>().Single().gameObject.activeSelf);
    }

    [Test]
    public void EmbedHtmlAndHeightAreCommitted()
    {
        OpenPage(ElementEmbed.Default());
        var inspector = Select<EmbedInspector>(0);
        // The second height toggle sets Medium. Undo takes it back before the HTML is typed.
        Check(Field<List<Toggle>>(inspector, "heightToggles")[1]);
        Assert.AreEqual(HightType.Medium, ((ElementEmbed)At(0)).Content.Height);
        Editor.InvokeUndo();
        Frames();
        Type(Field<InspectorScrollTextArea>(inspector, "rawHtmlTextArea"), "<p>Hi</p>");
        Kept(0, e => ((ElementEmbed)e).Content.RawHtml, "<h1>Embed Element here.</h1>", "<p>Hi</p>", "RawHtml");
    }

    [Test]
    public void PresenterNotesAreCommittedAndCounted()
    {
        OpenPage(ElementText.Default(), ElementImage.Default(ImageType.SingleImage));
        var inspector = Select<PresenterInspector>(0, 1);
        Type(Field<InspectorScrollTextArea>(inspector, "presenterTextArea"), "Say hello");
        // The count shows 9, the length of "Say hello". Both selected elements get the text.
        StringAssert.Contains("9", Field<TMPro.TextMeshProUGUI>(inspector, "countText").text);
        Assert.AreEqual("Say hello", At(1).CommonContent.PresenterText);
        Kept(0, e => e.CommonContent.PresenterText, "", "Say hello", "Common.PresenterText");
    }

    // ---- Widgets

    static T Sub<T>(WidgetInspectorController widget, string field) where T : WidgetInspectorBase
    {
        // The sub-inspector for the widget's kind is a field of the widget inspector, and it must
        // be active.
        var inspector = Field<T>(widget, field);
        Assert.IsTrue(inspector.gameObject.activeInHierarchy, typeof(T).Name + " is not shown");
        return inspector;
    }

    [Test]
    public void WidgetTitleAndCaptionAreCommitted()
    {
        OpenPage(ElementWidget.Default(WidgetType.Dice));
        var inspector = Select<WidgetInspectorController>(0);
        // The caption is only set and never loses the focus. Committing the title must carry it
        // too, as one commit.
        inspector.InspectorCaptionTextAreaRef.text = "Who goes first";
        Type(inspector.InspectorTitleTextAreaRef, "Roll");
        Assert.AreEqual("Who goes first", Widget(At(0)).Caption);
        Kept(0, e => Widget(e).Title, "", "Roll", "Title");
    }

    [Test]
    public void DiceMembersAreCommittedAndCounted()
    {
        OpenPage(ElementWidget.Default(WidgetType.Dice));
        var dice = Sub<DiceWidgetInspector>(Select<WidgetInspectorController>(0), "diceWidgetInspector");
        // Two lines, so two members, and the title ends with "(2)".
        Type(Field<InspectorTextArea>(dice, "diceMemberTextArea"), "Ann\nBen");
        StringAssert.EndsWith("(2)", Field<TMPro.TextMeshProUGUI>(dice, "diceMemberTitle").text);
        Kept(0, e => Widget(e).Dice.Members, "Alice\nBob\nEve", "Ann\nBen", "Dice.Members");
    }

    [Test]
    public void TimerToggleAndSpinnersSetTheTime()
    {
        OpenPage(ElementWidget.Default(WidgetType.Timer));
        var timer = Sub<TimerWidgetInspector>(Select<WidgetInspectorController>(0), "timerWidgetInspector");
        // Showing the inspector must not write its controls' values into the widget.
        Assert.IsFalse(Editor.CanUndo(), "selecting the timer changed it");
        // The timer is switched off and the change undone, so the spinner's change is the only
        // commit left.
        Check(Field<Toggle>(timer, "useLimitTimeToggle"), false);
        Assert.IsFalse(Widget(At(0)).Timer.UseLimitTime);
        Editor.InvokeUndo();
        Frames();
        // The minutes spinner's plus button raises 1 to 2.
        Click(Field<Button>(Field<UIWidgets.Spinner>(timer, "minSpinner"), "plusButton"));
        Kept(0, e => Widget(e).Timer.Minutes, 1, 2, "Timer.Minutes");
    }

    // Selecting widgets whose switches differ shows the first one's and changes none of them.
    [TestCase(WidgetType.Timer)]
    [TestCase(WidgetType.Universe)]
    public void SelectingWidgetsLeavesThemAsTheyAre(WidgetType type)
    {
        var content = ElementWidget.Default(type).Content;
        // Only the first widget has both switches flipped, so the two widgets differ.
        content.Timer.UseLimitTime = !content.Timer.UseLimitTime;
        content.Universe.IsFastAnimation = !content.Universe.IsFastAnimation;
        OpenPage(new ElementWidget(content), ElementWidget.Default(type));
        // The second widget is selected alone first, then both. The inspector passes from one's
        // values to the other's, and still neither widget may change.
        Select<WidgetInspectorController>(1);
        Select<WidgetInspectorController>(0, 1);
        Assert.AreNotEqual(Widget(At(0)).Timer.UseLimitTime, Widget(At(1)).Timer.UseLimitTime);
        Assert.AreNotEqual(Widget(At(0)).Universe.IsFastAnimation, Widget(At(1)).Universe.IsFastAnimation);
        Assert.IsFalse(Editor.CanUndo());
    }

    [Test]
    public void CameraListSetsTheDevice()
    {
        OpenPage(ElementWidget.Default(WidgetType.WebCamera));
        var camera = Sub<CameraWidgetInspector>(Select<WidgetInspectorController>(0), "cameraWidgetInspector");
        // Inactive items are listed as well. The first item is the automatic choice, stored as its
        // localized name.
        var items = Field<CameraDropdownList>(camera, "cameraList").GetComponentsInChildren<DropdownItem>(true);
        Click(Field<Button>(items[0], "button"));
        var auto = LanguageHelper.GetString(LanguageEnum.SectionType.WebCameraWidgetInspector, "CameraAuto");
        Kept(0, e => Widget(e).WebCamera.DeviceName, "", auto, "WebCamera.DeviceName");
    }

    [Test]
    public void UniverseStringsSizesAndSpeedAreCommitted()
    {
        OpenPage(ElementWidget.Default(WidgetType.Universe));
        var universe = Sub<UniverseWidgetInspector>(Select<WidgetInspectorController>(0), "universeWidgetInspector");
        // Two lines of strings, the third title size, the second flying size and fast animation.
        // All of them are checked after reopening.
        Type(Field<InspectorTextArea>(universe, "stringsTextArea"), "Sun\nMoon");
        Check(Field<List<Toggle>>(universe, "titleFontSizeToggles")[2]);
        Check(Field<List<Toggle>>(universe, "flyingStringsFontSizeToggles")[1]);
        Check(Field<Toggle>(universe, "fastAnimationToggle"));
        Saved(path);
        var saved = Widget(At(0)).Universe;
        Assert.AreEqual(("Sun\nMoon", TextSizeMode.Large, TextSizeMode.Regular, true), (saved.Strings, saved.TextSize, saved.FlyingStringsSize, saved.IsFastAnimation));
    }

    // Typed data has its full-width digits made plain, and each row is written again as "label,value"
    // with the chart's decimals; a row that is not a number stays as typed.
    [Test]
    public void ChartDataIsNormalisedAndCommitted()
    {
        OpenPage(ElementWidget.Default(WidgetType.Chart));
        var chart = Sub<ChartWidgetInspector>(Select<WidgetInspectorController>(0), "chartWidgetInspector");
        var area = Field<InspectorScrollTextArea>(chart, "chartDataTextArea");
        // The area is emptied and given the focus, so the typed input goes into it.
        area.text = "";
        area.ForceFocus(false);
        Frames(2);
        // The digits are full-width, and a space follows the comma. With the default of no
        // decimals, 12.6 becomes 13, giving "Tea,13". "x" is not a number, so that row stays as
        // typed.
        Input.AddInputString("Tea, １２.６\nCake,x");
        Frames(3);
        area.OnFocusChanged(false);
        Frames();
        Kept(0, e => Widget(e).Chart.DataSource, "Breakfast,300\nLunch,200\nDinner,100", "Tea,13\nCake,x", "Chart.DataSource");
    }

    [Test]
    public void ChartSettingsAreCommitted()
    {
        OpenPage(ElementWidget.Default(WidgetType.Chart));
        var chart = Sub<ChartWidgetInspector>(Select<WidgetInspectorController>(0), "chartWidgetInspector");
        // These toggles set Bar, Ratio and Show. The separate-digit switch is turned on, and one
        // plus click moves the decimals from 0 to 1.
        Check(Field<List<Toggle>>(chart, "designToggles")[1]);
        Check(Field<List<Toggle>>(chart, "unitToggles")[2]);
        Check(Field<List<Toggle>>(chart, "usageToggles")[1]);
        Check(Field<Toggle>(chart, "separateDigitToggle"));
        Click(Field<Button>(Field<UIWidgets.Spinner>(chart, "decimalPlacesCountSpinner"), "plusButton"));
        Type(Field<InspectorTextField>(chart, "unitTextField"), "kg");
        Type(Field<InspectorTextField>(chart, "vLabelTextField"), "Weight");
        Saved(path);
        var c = Widget(At(0)).Chart;
        Assert.AreEqual((ElementWidget.ContentTypeChart.ChartType.Bar, ElementWidget.ContentTypeChart.ChartUnitType.Ratio, ElementWidget.ContentTypeChart.ChartUsageGuideType.Show, true, 1, "kg", "Weight"),
            (c.Type, c.UnitType, c.UsageGuideType, c.SeparateDigit, c.DecimalPlaces, c.Unit, c.VerticalAxisLabel));
    }

    // The paste button takes spreadsheet cells (tab separated) from the clipboard as CSV.
    [Test]
    public void ChartPasteTakesTabSeparatedCells()
    {
        // The user's clipboard is kept and put back in finally.
        var clipboard = GUIUtility.systemCopyBuffer;
        try
        {
            OpenPage(ElementWidget.Default(WidgetType.Chart));
            var chart = Sub<ChartWidgetInspector>(Select<WidgetInspectorController>(0), "chartWidgetInspector");
            // Tab separated cells are taken as commas: "Tea,3" and "Cake,4".
            GUIUtility.systemCopyBuffer = "Tea\t3\nCake\t4";
            Click(Field<Button>(chart, "pasteButton"));
            Kept(0, e => Widget(e).Chart.DataSource, "Breakfast,300\nLunch,200\nDinner,100", "Tea,3\nCake,4", "Chart.DataSource");
        }
        finally
        {
            GUIUtility.systemCopyBuffer = clipboard;
        }
    }

    // In the chart's data Ctrl+A selects the text, not the page's elements, and Ctrl+C copies it as tab separated cells.
    [Test]
    public void ChartDataCopiesAsTabSeparatedCells()
    {
        try
        {
            OpenPage(ElementWidget.Default(WidgetType.Chart), ElementText.Default());
            var chart = Sub<ChartWidgetInspector>(Select<WidgetInspectorController>(0), "chartWidgetInspector");
            var area = Field<InspectorScrollTextArea>(chart, "chartDataTextArea");
            // The chart's data area is focused, so Ctrl+A and Ctrl+C act on its text.
            area.ForceFocus(false);
            Frames(2);
            EditorTests.Ctrl(KeyCode.A);
            EditorTests.Ctrl(KeyCode.C);
            // The default data is copied with each comma turned into a tab.
            Assert.AreEqual("Breakfast\t300\nLunch\t200\nDinner\t100", GUIUtility.systemCopyBuffer);
            Assert.IsTrue(chart.gameObject.activeInHierarchy, "the chart's inspector stays");
        }
        finally
        {
            // The clipboard is emptied so the copied data does not reach later tests.
            GUIUtility.systemCopyBuffer = "";
        }
    }

    // Types into an input field as the user does: select it, type, leave it.
    static void Enter(InputField field, string typed)
    {
        // A frame after selecting lets the field start editing before the typed input arrives.
        // Clearing the selection ends the edit.
        EventSystem.current.SetSelectedGameObject(field.gameObject);
        Frames();
        Input.AddInputString(typed);
        Frames();
        EventSystem.current.SetSelectedGameObject(null);
        Frames();
    }

    static PictogramWidgetInspector Pictogram() =>
        Sub<PictogramWidgetInspector>(Select<WidgetInspectorController>(0), "pictogramWidgetInspector");

    // Clicks a glyph of an icon list where it is laid out.
    static void ClickIcon(BreakFast.IconFont icons, char glyph)
    {
        // The glyph's index in the parsed text gives its character info. The centre of its quad,
        // turned into world space, becomes the mouse position the click is delivered at.
        int index = icons.GetParsedText().IndexOf(glyph);
        Assert.GreaterOrEqual(index, 0, "the glyph is not listed");
        var c = icons.textInfo.characterInfo[index];
        Input.mousePosition = icons.rectTransform.TransformPoint((c.bottomLeft + c.topRight) / 2);
        icons.OnPointerClick(new PointerEventData(EventSystem.current));
        Frames(2);
    }

    // A searched icon, clicked, becomes the glyph and the first of the recent icons.
    [Test]
    public void PictogramSearchedIconBecomesTheGlyphAndARecentIcon()
    {
        // The recent icons are kept, because this test adds to them, and are put back in finally.
        var recent = IconHistoryManager.RecentRecords.ToArray();
        try
        {
            OpenPage(ElementWidget.Default(WidgetType.Pictogram));
            var pictogram = Pictogram();
            var icons = Field<BreakFast.IconFont>(pictogram, "iconFont");
            // Submitting the search "close" must leave exactly that one glyph in the list, once
            // the colour tags are stripped.
            Field<InspectorTextField>(pictogram, "searchTextField").OnSubmit.Invoke("close");
            Frames(2);
            Assert.AreEqual("\ue5cd", icons.GetParsedText().Replace("<color=#FFFFFF>", "").Replace("</color>", ""));
            ClickIcon(icons, '\ue5cd');
            Assert.AreEqual('\ue5cd', IconHistoryManager.RecentRecords[0]);
            StringAssert.Contains("\ue5cd", Field<BreakFast.IconFont>(pictogram, "recentlyIconFont").GetParsedText());
            // The default glyph is E0F0, and the clicked one becomes the widget's glyph.
            Kept(0, e => Widget(e).Pictogram.IconUnicode, '\ue0f0', '\ue5cd', "Pictogram.IconUnicode");
        }
        finally
        {
            // Touching moves a glyph to the front. Touching the saved list in reverse order,
            // oldest first, leaves it in its old order.
            IconHistoryManager.Clear();
            foreach (var glyph in recent.Reverse())
                IconHistoryManager.Touch(glyph);
            IconHistoryManager.StoreInDatabase();
        }
    }

    // Rotation wraps at 360 degrees, scale steps by ten.
    [Test]
    public void PictogramTransformIsCommitted()
    {
        OpenPage(ElementWidget.Default(WidgetType.Pictogram));
        var pictogram = Pictogram();
        // 450 degrees wraps to 90, that is, 450 - 360.
        Enter(Field<RotationSpinner>(pictogram, "rotationSpinner"), "450");
        Assert.AreEqual(90, Widget(At(0)).Pictogram.Rotation);
        // One minus click steps the scale down to 90.
        Click(Field<Button>(Field<ScaleSpinner>(pictogram, "scaleSpinner"), "minusButton"));
        Check(Field<Toggle>(pictogram, "horizontalFlipToggle"));
        Check(Field<Toggle>(pictogram, "verticalFlipToggle"));
        Saved(path);
        var saved = Widget(At(0)).Pictogram;
        Assert.AreEqual((90, 90, true, true), (saved.Rotation, saved.Scale, saved.HorizontalFlip, saved.VerticalFlip));
    }

    // A typed alpha may end with its percent sign; a preset colour is opaque.
    [Test]
    public void PictogramColorIsCommitted()
    {
        OpenPage(ElementWidget.Default(WidgetType.Pictogram));
        var pictogram = Pictogram();
        Check(Field<Toggle>(pictogram, "colorCustomToggle"));
        // The typed string begins with a backspace character, then the six hex digits. The alpha
        // field accepts a trailing percent sign, and 40% is stored as 40.
        Enter(Field<ColorHexInputField>(pictogram, "customColorInputField"), "\bff8800");
        Enter(Field<PercentageInputField>(pictogram, "customColorAlphaInputField"), "40%");
        var p = Widget(At(0)).Pictogram;
        Assert.AreEqual((ElementWidget.ContentTypePictogram.ColorMode.Custom, "FF8800", 40), (p.IconColorMode, p.CustomColorCode, p.CustomColorAlpha));
        // The third preset button sets FF0000 with alpha 100, and the colour mode stays Custom.
        Click(Field<List<Button>>(pictogram, "colorButtons")[2]);
        Saved(path);
        p = Widget(At(0)).Pictogram;
        Assert.AreEqual((ElementWidget.ContentTypePictogram.ColorMode.Custom, "FF0000", 100), (p.IconColorMode, p.CustomColorCode, p.CustomColorAlpha));
    }

    [Test]
    public void PictogramStyleHeightAndLinkAreCommitted()
    {
        OpenPage(ElementWidget.Default(WidgetType.Pictogram));
        var pictogram = Pictogram();
        var styles = Field<IconFontStyleList>(pictogram, "fontStyleList").GetComponentsInChildren<DropdownItem>(true);
        // The third style item sets RoundRegular. The first height toggle sets Low.
        Click(Field<Button>(styles[2], "button"));
        Check(Field<List<Toggle>>(pictogram, "heightToggles")[0]);
        Check(Field<Toggle>(pictogram, "linkToUrlToggle"));
        Type(Field<InspectorTextArea>(pictogram, "linkUrlTextArea"), "https://example.org/");
        Click(Field<Button>(pictogram, "openLinkButton"));
        Assert.AreEqual("https://example.org/", Application.OpenedUrls.Last());
        Saved(path);
        var saved = Widget(At(0)).Pictogram;
        Assert.AreEqual((BreakFast.IconFont.FontStyle.RoundRegular, HightType.Low, true, "https://example.org/"), (saved.FontStyle, saved.HeightType, saved.LinkToURL, saved.LinkedURL));
    }

    // ---- The page: in-place text, cover and title, theme, screen mode

    // Enter on a selected text edits it in place; what is typed goes through the text inspector, and
    // Ctrl+Enter commits it.
    [Test]
    public void InPlaceEditingCommitsThroughTheTextInspector()
    {
        OpenPage(ElementText.Default());
        var inspector = Select<TextInspectorController>(0);
        // Return on the selected text starts editing it in place. The typed "!" is added to "New
        // Text" and shows in the inspector's area.
        Input.PressKey(KeyCode.Return);
        Frames(3);
        Input.AddInputString("!");
        Frames(2);
        Assert.AreEqual("New Text!", inspector.InspectorMainTextAreaRef.text);
        // Return is pressed while left Control is held down, which commits. Control is released
        // afterwards.
        Input.SetKeyDown(KeyCode.LeftControl);
        Input.PressKey(KeyCode.Return);
        Frames(3);
        Input.SetKeyUp(KeyCode.LeftControl);
        Frames();
        Kept(0, e => Text(e).ContentText, "New Text", "New Text!", "ContentText");
    }

    /// <summary>
    /// The first page of the first notebook, the only page these documents have.
    /// </summary>
    static Page Page() => Main.CurrentDocumentContext.CurrentDocument.Notebooks[0].Content.pages[0];

    static CoverImageInspectorController FocusPage()
    {
        // Focusing the page view shows the cover inspector. NotebookTitleIsSet gets the same
        // inspector through the notebook view.
        EventSystem.current.SetSelectedGameObject(Main.PageViewRef.gameObject);
        Frames(2);
        Assert.IsTrue(Main.CoverImageInspectorControllerRef.gameObject.activeInHierarchy);
        return Main.CoverImageInspectorControllerRef;
    }

    [Test]
    public void PageTitleAndCoverAreSet()
    {
        OpenPage(ElementText.Default());
        var cover = FocusPage();
        Assert.AreEqual("New Slide", cover.Title);
        // The new title reaches the preview's PageTitle at once.
        Type(cover.TitleTextRef, "Intro");
        Assert.AreEqual("Intro", (string)JObject.Parse(Get("/preview/json"))["PageTitle"]);
        var before = Page().Content.coverImageData;
        var image = Png(16, 12);
        SFB.StandaloneFileBrowser.QueueAnswer(image);
        Click(cover.transform.Find("Import").GetComponent<Button>());
        Assert.AreEqual(System.IO.File.ReadAllBytes(image), Page().Content.coverImageData);
        var export = TempPath("Cover.png");
        SFB.StandaloneFileBrowser.QueueAnswer(export);
        Click(cover.Exportbutton);
        Assert.AreEqual(System.IO.File.ReadAllBytes(image), System.IO.File.ReadAllBytes(export));
        // Undo takes back only the cover import. The title stays, so the import was a commit of
        // its own.
        Main.InvokeUndo();
        Frames();
        Assert.AreEqual((before, "Intro"), (Page().Content.coverImageData, Page().Content.title));
        Main.InvokeRedo();
        Saved(path);
        Assert.AreEqual(("Intro", System.IO.File.ReadAllBytes(image)), (Page().Content.title, Page().Content.coverImageData));
    }

    // A file that is not an image is refused with the error dialog, and the cover stays as it was.
    [Test]
    public void CoverImportOfANonImageShowsTheErrorAndKeepsTheCover()
    {
        OpenPage(ElementText.Default());
        var cover = FocusPage();
        var before = Page().Content.coverImageData;
        var file = TempPath("Broken.png");
        // Text written under a PNG name. The import must refuse it.
        System.IO.File.WriteAllText(file, "not an image");
        SFB.StandaloneFileBrowser.QueueAnswer(file);
        Click(cover.transform.Find("Import").GetComponent<Button>());
        Until(() => UnityEngine.Object.FindObjectsOfType<DialogManager>().Any(), "no error dialog");
        Frames();
        var dialog = UnityEngine.Object.FindObjectOfType<DialogManager>();
        // The dialog shows the localized load-error text for a bad image file. Its first button
        // closes it.
        Assert.AreEqual(LanguageHelper.GetLoadErrorString("ImageErrorFile"), dialog._Labels[0].text);
        dialog._Buttons[0].onClick.Invoke();
        Frames(3);
        Assert.IsFalse(UnityEngine.Object.FindObjectsOfType<DialogManager>().Any());
        // The cover is unchanged and nothing was committed.
        Assert.AreEqual(before, Page().Content.coverImageData);
        Assert.IsFalse(Main.CanUndo());
    }

    [Test]
    public void NotebookTitleIsSet()
    {
        OpenPage(ElementText.Default());
        EventSystem.current.SetSelectedGameObject(Main.NotebookViewRef.gameObject);
        Frames(2);
        // The title field set while the notebook view has the focus names the notebook, seen as
        // NotebookTitle in the preview.
        Type(Main.CoverImageInspectorControllerRef.TitleTextRef, "Lessons");
        Assert.AreEqual("Lessons", (string)JObject.Parse(Get("/preview/json"))["NotebookTitle"]);
        Saved(path);
        Assert.AreEqual("Lessons", Main.CurrentDocumentContext.CurrentDocument.Notebooks[0].Content.title);
    }

    // The toggles follow the modes' order: 800 px, 1280 px, auto, full.
    [Test]
    public void ScreenModeToggleSetsThePageMode()
    {
        OpenPage(ElementText.Default());
        FocusPage();
        var toggles = Field<Toggle[]>(Main.ScreenModeInspectorRef, "toggles");
        // The second toggle sets MaxWidth with 1280. The fourth sets Full, and the preview then
        // reports width 800.
        Check(toggles[1]);
        Assert.AreEqual((ScreenMode.MaxWidth, 1280), (Page().Content.screenMode, Page().Content.screenWidth));
        Check(toggles[3]);
        var json = JObject.Parse(Get("/preview/json"));
        Assert.AreEqual(((int)ScreenMode.Full, 800), ((int)json["ScreenMode"], (int)json["ScreenWidth"]));
        // Undo takes back Full, so the page is again at width 1280. After reopening it is MaxWidth
        // with 1280.
        Main.InvokeUndo();
        Frames();
        Assert.AreEqual(1280, Page().Content.screenWidth);
        Saved(path);
        Assert.AreEqual((ScreenMode.MaxWidth, 1280), (Page().Content.screenMode, Page().Content.screenWidth));
    }

    [Test]
    public void ThemeToggleCommitsItsTheme()
    {
        OpenPage(ElementText.Default());
        FocusPage();
        // The toggles are indexed by the theme's number. The page's theme, FlatYellow, is shown as
        // on.
        var toggle = Main.ThemeInspectorControllerRef.ThemeToggleRefs[(int)ThemeType.FlatYellow];
        Assert.IsTrue(toggle.isOn, "the page's theme is not shown");
        var before = Editor.CurrentEditorContext.CurrentPresentation;
        // The toggle is turned off first, so turning it on is a real change that reaches the
        // editor.
        toggle.isOn = false;
        Check(toggle);
        // Picking the same theme still commits a new presentation object, and its theme stays
        // FlatYellow.
        Assert.AreNotSame(before, Editor.CurrentEditorContext.CurrentPresentation);
        Assert.AreEqual(ThemeType.FlatYellow, Editor.CurrentEditorContext.CurrentPresentation.Theme);
    }
}

// The page editor (BreakFastEditor) with a document open: the page's views, adding, deleting, grouping,
// moving, the clipboard, undo, the element buttons and the keys, each run as its button, menu item or key runs it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using BreakFast;
using BreakFast.IO;
using NanoPlist;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.EventSystems;
using static TestKit;

public class EditorTests
{
    [TearDown]
    public void Close() => Restore();

    // Lets go of the keys, closes the gallery, empties the clipboards and closes the documents.
    public static void Restore()
    {
        // Input is reset before anything else, so no key or mouse button held by a failed test is
        // still down when the next test starts.
        Input.ResetInputAxes();
        // FindObjectOfType without its inactive flag finds only an active gallery, so the null
        // check covers a gallery that is already hidden.
        UnityEngine.Object.FindObjectOfType<ElementPresetList>()?.gameObject.SetActive(false);
        // Both clipboards are emptied because tests read the type of the app clipboard after a
        // copy and put text into the system buffer to paste it; either one left over would change
        // what the next Ctrl+V pastes.
        AppClipboard.Data = new ClipboardDataEmpty();
        GUIUtility.systemCopyBuffer = "";
        CloseAll();
    }

    // ---- The page as a string: '|' a separator, a text by its first letter, I image, V video, Y web video,
    // W widget, E embed. Elements between two separators form one run (a group).

    public static EditorContext Context => Editor.CurrentEditorContext;

    /// <summary>
    /// Read again from the current editor context on each use, so after an edit, an undo or a paste
    /// it shows the presentation the editor holds now.
    /// </summary>
    public static ReadOnlyCollection<Element> Elements => Context.CurrentPresentation.Elements;

    /// <summary>
    /// One view per element in page order, separators included, which is why tests can index a
    /// separator view by its element's position, as Views[2] for the second separator of "|a|b|".
    /// </summary>
    public static List<ElementCompornent> Views => Context.Components;

    /// <summary>
    /// Starts from the default text content and replaces only its text, so Letter later reads the
    /// first character: Text("two") shows as 't' in Shape().
    /// </summary>
    public static ElementText Text(string text)
    {
        var content = ElementText.Default().Content;
        content.ContentText = text;
        return new ElementText(content);
    }

    /// <summary>
    /// Any character not listed becomes a one-character text, so Parse and Letter round-trip:
    /// Parse('a') gives a text "a" and Letter gives back 'a'.
    /// </summary>
    public static Element Parse(char c) => c switch
    {
        '|' => new ElementSeparator(),
        'I' => ElementImage.Default(ImageType.SingleImage),
        'V' => ElementImage.Default(ImageType.Video),
        'Y' => ElementImage.Default(ImageType.WebVideo),
        'W' => ElementWidget.Default(WidgetType.Dice),
        'E' => ElementEmbed.Default(),
        _ => Text(c.ToString()),
    };

    public static char Letter(Element e) => e switch
    {
        ElementSeparator => '|',
        ElementText t => t.Content.ContentText.FirstOrDefault(),
        ElementImage i => i.Content.Type == ImageType.Video ? 'V' : i.Content.Type == ImageType.WebVideo ? 'Y' : 'I',
        ElementWidget => 'W',
        ElementEmbed => 'E',
        _ => '?',
    };

    /// <summary>
    /// For a separator, a text "a" and a separator this gives "|a|".
    /// </summary>
    public static string Shape() => string.Concat(Elements.Select(Letter));

    // The elements of a run of several share a grid layout, as grouping leaves them.
    public static List<Element> Build(string shape)
    {
        // One element per character, separators included, so a shape should begin and end with '|'
        // to form closed runs.
        var elements = shape.Select(Parse).ToList();
        // Only runs of two or more become grids; a lone element keeps its default layout, which
        // the tests expect to be Vertical. For "|ab|c|" the run of a and b gets Grid and Tile2,
        // and c is left as it is. The run items serve as indices into elements.
        foreach (var run in Algorithm.GroupBySeparator(elements, e => e.IsSeparator).Where(r => r.Count > 1))
        {
            foreach (var i in run)
            {
                var common = elements[i].CommonContent;
                common.ElementLayout = ElementLayoutType.Grid;
                common.GridLayout = GridLayoutType.Tile2;
                // The element returned by SetCommonContent replaces the list entry, so the list
                // that is returned holds the grid layout.
                elements[i] = elements[i].SetCommonContent(common);
            }
        }
        return elements;
    }

    /// <summary>
    /// Packs a new document whose first page has these elements and the FlatYellow theme, writes it
    /// as a binary plist to a temp file, and returns the path for Open. The first test checks
    /// number colours against that same theme.
    /// </summary>
    public static string WritePage(IEnumerable<Element> elements)
    {
        var document = new Document();
        var context = document.Notebooks[0].Content.pages[0].Content.EditorContextRef;
        context.CurrentPresentation = new Presentation(new Presentation.ContentType { Theme = ThemeType.FlatYellow, Elements = elements.ToList().AsReadOnly() });
        var path = TempPath("Page.bf");
        System.IO.File.WriteAllBytes(path, Plist.WriteObjectBinary(DocumentSerialization.PackDocument(document)));
        return path;
    }

    // Opens a one-page document of that shape and waits for the page's views.
    public static void OpenPage(string shape) => OpenPage(Build(shape));

    public static void OpenPage(IEnumerable<Element> elements)
    {
        Open(WritePage(elements));
        // A null entry is a view that is missing or already destroyed, so the wait ends only when
        // every element has a live view.
        Until(() => Elements.Count > 0 && Views.Count == Elements.Count && Views.All(v => v != null), "the page has no views");
        // Two more frames pass before tests measure or click the views.
        Frames(2);
    }

    /// <summary>
    /// Picks the first non-separator view with that letter, so the shapes used with View give
    /// distinct letters to the elements they name.
    /// </summary>
    public static ElementCompornent View(char letter) => Views.First(v => !v.IsSeparator && Letter(v.ElementRef) == letter);

    // The group views of the page's runs (a group view of an earlier page may still be fading out).
    public static ElementGroupCompornent[] Groups() => Editor.ContentRef.GetComponentsInChildren<ElementGroupCompornent>()
        .Where(g => g.GetElementTransforms().Any(t => Views.Contains(t.GetComponent<ElementCompornent>()))).ToArray();

    // ---- The mouse and the keys, through Input and the event system.

    // A point of the target that a click reaches: the topmost thing there hands clicks to the target
    // (or, for targets that take no clicks themselves, is what reaches says).
    public static Vector2 Point(RectTransform target, float height = 0.5f, Func<GameObject, bool> reaches = null)
    {
        // By default a point counts when the nearest IPointerClickHandler above the hit object is
        // the target itself, so a hit on a child that passes clicks up also counts.
        reaches ??= go => ExecuteEvents.GetEventHandler<IPointerClickHandler>(go) == target.gameObject;
        var r = Algorithm.GetScreenRectangle(target);
        // Tries up to 7 heights by 5 widths, 35 points, with the requested height and the middle
        // column first, and passes over points covered by a child button or by another view.
        foreach (var fy in new[] { height, 0.3f, 0.7f, 0.1f, 0.9f, 0.03f, 0.97f })
        {
            foreach (var fx in new[] { 0.5f, 0.25f, 0.75f, 0.1f, 0.9f })
            {
                // For a rectangle running from x 100 to x 300, fx 0.25 gives x 150; y is measured
                // upward from the bottom edge by fy of the height.
                var p = new Vector2(r.xMin + r.width * fx, r.yMin + r.height * fy);
                Input.mousePosition = p;
                var hits = Algorithm.GetRaycastResults();
                // Only the topmost raycast hit is checked, because that object is the one that
                // receives the click.
                if (hits.Count > 0 && reaches(hits[0].gameObject))
                    return p;
            }
        }
        // The name of whatever is over the middle goes into the failure message to show what
        // covers the target.
        Input.mousePosition = r.center;
        var top = Algorithm.GetRaycastResults().Select(h => h.gameObject.name).FirstOrDefault();
        Assert.Fail("no point of " + target.name + " takes a click (" + top + " is over its middle)");
        // Assert.Fail throws, so this line is never reached; it only gives the method a value on
        // every path.
        return default;
    }

    // Waits until the target stays where it is (views glide to their places after a change of the page;
    // a group's frame may stand while its elements still glide into it).
    public static void Settle(RectTransform target)
    {
        // For a group view the parts are its element transforms plus its own frame, because the
        // frame can stand still while its elements are still moving; any other target is watched
        // alone.
        var parts = target.GetComponent<ElementGroupCompornent>()?.GetElementTransforms().Append(target).ToArray() ?? new[] { target };
        Vector2[] Places() => parts.Select(p => Algorithm.GetScreenRectangle(p).position).ToArray();
        var last = Places();
        var since = Time.unscaledTime;
        Until(() =>
        {
            var now = Places();
            // Zip pairs each part with its own earlier place; any move over half a pixel restarts
            // the quiet period.
            if (now.Zip(last, Vector2.Distance).Any(d => d > 0.5f))
            {
                last = now;
                since = Time.unscaledTime;
            }
            // The target counts as settled after 0.05 s of unscaled time with no part moving: a
            // view still gliding at t 1.00 and quiet afterwards passes from t 1.05.
            return Time.unscaledTime - since > 0.05f;
        }, target.name + " keeps moving");
    }

    public static void Click(RectTransform target, int button = 0, float height = 0.5f, Func<GameObject, bool> reaches = null)
    {
        // Settling first keeps Point from picking a spot the view will leave before the press.
        Settle(target);
        Input.mousePosition = Point(target, height, reaches);
        // The pointer moves one frame before the press so the event system sees the pointer over
        // the target when the button goes down.
        Frames(1);
        Input.SetMouseButton(button, true);
        Frames(1);
        Input.SetMouseButton(button, false);
        // Button 0 is the left button; the two frames after the release give the editor time to
        // act on the click before the test asserts.
        Frames(2);
    }

    public static void Click(ElementCompornent view) => Click(view.rectTransform);

    // Ctrl-click: one more element in the selection.
    public static void CtrlClick(ElementCompornent view)
    {
        // Control stays down through the press and the release, so the editor reads the modifier
        // at the moment of the click.
        Input.SetKeyDown(KeyCode.LeftControl);
        Click(view);
        Input.SetKeyUp(KeyCode.LeftControl);
        Frames(1);
    }

    public static void Press(KeyCode key, params KeyCode[] modifiers)
    {
        // Modifiers go down a frame before the key and up only after it, so the key handler sees
        // them held.
        foreach (var m in modifiers) Input.SetKeyDown(m);
        Frames(1);
        Input.PressKey(key);
        Frames(2);
        foreach (var m in modifiers) Input.SetKeyUp(m);
        Frames(2);
    }

    public static void Ctrl(KeyCode key) => Press(key, KeyCode.LeftControl);

    public static void CtrlShift(KeyCode key) => Press(key, KeyCode.LeftControl, KeyCode.LeftShift);

    /// <summary>
    /// Letters of the selected views in page order; "ac" means the a and c views are selected.
    /// </summary>
    public static string Selected() => string.Concat(Views.Where(v => v.Selected).Select(v => Letter(v.ElementRef)));

    // ---- Show a page

    [Test]
    public void PageShowsOneViewPerElementItsRunsAsGroupsAndNumbers()
    {
        OpenPage("|a|bc|I|W|E|");

        var kinds = Views.Select(v => v.GetType().Name.Replace("Element", "").Replace("Compornent", ""));
        // Separators get views of their own, one per separator element, in page order.
        Assert.AreEqual("Separator Text Separator Text Text Separator Image Separator Widget Separator Embed Separator", string.Join(" ", kinds));
        var group = Groups().Single();
        CollectionAssert.AreEqual(new[] { View('b').transform, View('c').transform }, group.GetElementTransforms());
        // Numbers count only non-separator views, from 1, across runs.
        CollectionAssert.AreEqual(new[] { 1, 2, 3, 4, 5, 6 }, Views.Where(v => !v.IsSeparator).Select(v => v.Number));
        var book = Theme.GetTheme(ThemeType.FlatYellow);
        // The number colour comes from the page's theme, set by WritePage, applied to the
        // element's colour.
        Assert.AreEqual(book.GetTextColor(Elements[1].ElementColor), View('a').NumberText.color);
    }

    /// <summary>
    /// The blank middle line " " gets no bullet and keeps its space in all three cases, while the
    /// indents differ with the text size.
    /// </summary>
    [TestCase(TextSizeMode.Regular, TextBulletMode.Number, "1. <indent=24px>x</indent>\n \n2. <indent=24px>y</indent>")]
    [TestCase(TextSizeMode.Large, TextBulletMode.FilledCircle, "<space=-9px>・ <indent=19px>x</indent>\n \n<space=-9px>・ <indent=19px>y</indent>")]
    [TestCase(TextSizeMode.Small, TextBulletMode.None, "x\n \ny")]
    public void TextViewsShowBulletsOnTheNonBlankLines(TextSizeMode size, TextBulletMode bullet, string shown)
    {
        var content = Text("x\n \ny").Content;
        content.TextSize = size;
        content.ContentTextBullet = bullet;
        OpenPage(new Element[] { new ElementSeparator(), new ElementText(content), new ElementSeparator() });

        Assert.AreEqual(shown, ((ElementTextCompornent)Views[1]).MainTextTMProRef.text);
    }

    [Test]
    public void NumberBulletsMakeRoomForTwoDigits()
    {
        // Ten one-letter lines a to j, so the last bullet is the first with two digits.
        var content = Text(string.Join("\n", "abcdefghij".Select(c => c.ToString()))).Content;
        content.ContentTextBullet = TextBulletMode.Number;
        OpenPage(new Element[] { new ElementSeparator(), new ElementText(content), new ElementSeparator() });

        // The indent grows from 24px to 34px at "10.", making room for the extra digit.
        StringAssert.EndsWith("\n9. <indent=24px>i</indent>\n10. <indent=34px>j</indent>", ((ElementTextCompornent)Views[1]).MainTextTMProRef.text);
    }

    // A video file of the given length (MP4: the header of one video track of ten frames a second).
    public static string WriteMp4(double seconds)
    {
        // Each MP4 box is a four-byte big-endian size that includes its own 8 header bytes, then
        // the four-letter type, then the body; ReverseEndianness before GetBytes yields big-endian
        // bytes on a little-endian machine.
        byte[] Box(string type, params byte[][] parts)
        {
            var body = parts.SelectMany(p => p).ToArray();
            return BitConverter.GetBytes(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(8 + body.Length))
                .Concat(System.Text.Encoding.ASCII.GetBytes(type)).Concat(body).ToArray();
        }
        byte[] U32(params int[] values) => values.SelectMany(v => BitConverter.GetBytes(System.Buffers.Binary.BinaryPrimitives.ReverseEndianness(v))).ToArray();
        // For 2.5 s this gives 25 frames.
        var frames = (int)Math.Round(seconds * 10);
        // The movie and media headers use a timescale of 1000 and a duration of frames times 100,
        // so 25 frames give 2500 units, which is 2.5 s. The stts box has one entry of 25 samples
        // of 100 units each, a tenth of a second per frame.
        var bytes = Box("ftyp", System.Text.Encoding.ASCII.GetBytes("isom"), U32(0)).Concat(Box("moov",
            Box("mvhd", U32(0, 0, 0, 1000, frames * 100)),
            Box("trak", Box("tkhd", U32(0)), Box("mdia",
                Box("mdhd", U32(0, 0, 0, 1000, frames * 100)),
                Box("hdlr", U32(0, 0), System.Text.Encoding.ASCII.GetBytes("vide")),
                Box("minf", Box("stbl", Box("stts", U32(0, 1, frames, 100)))))))).ToArray();
        var path = TempPath("Video.mp4");
        System.IO.File.WriteAllBytes(path, bytes);
        return path;
    }

    /// <summary>
    /// Stores the path, duration and byte length exactly as given, so a test can seed values that
    /// do not match the file.
    /// </summary>
    public static ElementImage Video(string path, long duration, long length)
    {
        var content = ElementImage.Default(ImageType.Video).Content;
        content.VideoAbsolutePath = path;
        content.VideoDurationMilisec = duration;
        content.VideoFileByteLength = length;
        return new ElementImage(content);
    }

    [Test]
    public void VideoDurationsAreRefreshedFromTheFiles()
    {
        var file = WriteMp4(2.5);
        var missing = file + ".gone";
        // The first video has a wrong duration (99) and length (1); the second points to a file
        // that does not exist.
        OpenPage(new Element[] { new ElementSeparator(), Video(file, 99, 1), new ElementSeparator(), Video(missing, 5000, 7), new ElementSeparator() });

        // The wait allows for durations refreshed after the views appear; 2500 is the 2.5 s
        // written by WriteMp4, in milliseconds.
        Until(() => ((ElementImage)Elements[1]).Content.VideoDurationMilisec == 2500, "the duration was not read from the file");
        Assert.AreEqual(new System.IO.FileInfo(file).Length, ((ElementImage)Elements[1]).Content.VideoFileByteLength);
        // A video whose file is missing ends up with its duration and length both set to zero.
        Assert.AreEqual(0, ((ElementImage)Elements[3]).Content.VideoDurationMilisec);
        Assert.AreEqual(0, ((ElementImage)Elements[3]).Content.VideoFileByteLength);
    }

    // ---- Add

    // The page as /preview/json shows it, in the letters of Shape().
    public static string PreviewShape()
    {
        // Maps the preview's numeric Type to Shape letters: 2 is a separator, 0 a text by its
        // first character, 1 an image whose own Type indexes "IVY" (1 gives 'V'), 3 a widget, and
        // any other number an embed.
        var json = Newtonsoft.Json.Linq.JObject.Parse(Get("/preview/json"));
        return string.Concat(json["Elements"].Select(e => (int)e["Type"] switch
        {
            2 => '|',
            0 => ((string)e["ElementContent"]["ContentText"]).FirstOrDefault(),
            1 => "IVY"[(int)e["ElementContent"]["Type"]],
            3 => 'W',
            _ => 'E',
        }));
    }

    /// <summary>
    /// The types of the page's widgets in page order.
    /// </summary>
    static WidgetType[] WidgetTypes() => Elements.OfType<ElementWidget>().Select(w => w.Content.Type).ToArray();

    [Test]
    public void AddButtonsAppendEachKindAfterTheLastAdded()
    {
        OpenPage("|a|");

        // Each add lands after the element added just before it, so the shape lists the kinds in
        // the order of these calls, each as its own run.
        Editor.ButtonPush_AddText();
        Editor.ButtonPush_AddImage();
        Editor.ButtonPush_AddVideo();
        Editor.ButtonPush_AddEmbed();
        Editor.ButtonPush_AddWidget();
        foreach (var type in new[] { WidgetType.Timer, WidgetType.Dice, WidgetType.WebCamera, WidgetType.Universe, WidgetType.Chart, WidgetType.Pictogram })
            Editor.AddWidget(type);
        Frames(2);

        Assert.AreEqual("|a|N|I|V|E|W|W|W|W|W|W|W|", Shape());
        // The plain widget button adds the type a new ElementWidget has by default; the six
        // AddWidget calls follow in their order.
        CollectionAssert.AreEqual(new[] { new ElementWidget().Content.Type, WidgetType.Timer, WidgetType.Dice, WidgetType.WebCamera, WidgetType.Universe, WidgetType.Chart, WidgetType.Pictogram }, WidgetTypes());
        // Only the element added last is selected.
        Assert.AreEqual("W", Selected());
        Assert.AreEqual(Shape(), PreviewShape());
        Assert.AreEqual(Elements.Count, Views.Count);
        // Index 5 is the image in "|a|N|I|...".
        Assert.IsNotEmpty(((ElementImage)Elements[5]).Content.ImageBytes, "a new image holds a preset picture");
    }

    [Test]
    public void AddingInARunJoinsItsLayoutAndAfterAGroupMakesANewRun()
    {
        OpenPage("|ab|c|");
        // With a selected inside the run ab, the new text goes right after a within that run and
        // takes the run's grid and tile layout.
        Click(View('a'));
        Editor.ButtonPush_AddText();
        Assert.AreEqual("|aNb|c|", Shape());
        Assert.AreEqual(ElementLayoutType.Grid, Elements[2].ElementLayout);
        Assert.AreEqual(GridLayoutType.Tile2, Elements[2].CommonContent.GridLayout);

        Frames(2);
        // height 0.98 starts the search near one edge of the frame, where the element views inside
        // it are less likely to cover it.
        Click(Groups().Single().rectTransform, height: 0.98f);
        Assert.IsTrue(Groups().Single().Selected);
        // With the group selected, the new embed forms a run of its own after the group and keeps
        // the Vertical layout.
        Editor.ButtonPush_AddEmbed();
        Assert.AreEqual("|aNb|E|c|", Shape());
        Assert.AreEqual(ElementLayoutType.Vertical, Elements[5].ElementLayout);
    }

    [Test]
    public void AddElementMenuItemsAddTheirKinds()
    {
        OpenPage("|a|");

        // Each non-separator item is clicked in menu order; the expected shape shows what each
        // adds, a web video 'Y' among them.
        foreach (var item in Editor.AddElementMenu.Items.Where(i => !i.IsSeparator))
            item.OnClick();
        Frames(2);

        Assert.AreEqual("|a|N|I|V|W|W|W|W|Y|W|W|E|", Shape());
        CollectionAssert.AreEqual(new[] { WidgetType.Timer, WidgetType.Dice, WidgetType.WebCamera, WidgetType.Universe, WidgetType.Chart, WidgetType.Pictogram }, WidgetTypes());
    }

    [Test]
    public void PresetGalleryItemsAddTheirElements()
    {
        OpenPage("|a|");
        var button = UnityEngine.Object.FindObjectOfType<PresetElementButton>().GetComponent<UnityEngine.UI.Button>();
        // The true flag also finds the gallery while it is inactive, before the button has shown
        // it.
        var gallery = UnityEngine.Object.FindObjectOfType<ElementPresetList>(true);
        var items = gallery.GetComponentsInChildren<ElementPresetItem>(true);
        CollectionAssert.AreEquivalent(new[] { "Title", "Introduction", "Image", "Image, Portfolio", "Document" }, items.Select(i => i.Preset.Category.ToString()));

        button.onClick.Invoke();
        Frames(1);
        Assert.IsTrue(gallery.gameObject.activeSelf, "the button shows the gallery");
        items.Single(i => i.Preset.Category == ElementPreset.PresetCategory.Title).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        items.Single(i => i.Preset.Category == ElementPreset.PresetCategory.Introduction).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Frames(2);

        // The Title preset adds one text run; the Introduction preset adds a run of two texts in a
        // grid.
        Assert.AreEqual("|a|T|NA|", Shape());
        Assert.AreEqual(TextSizeMode.Large, ((ElementText)Elements[3]).Content.TextSize);
        Assert.AreEqual(ElementLayoutType.Grid, Elements[5].ElementLayout);
        // After the presets only the elements of the last one are selected.
        Assert.AreEqual("NA", Selected());
    }

    [Test]
    public void EachPresetClickAddsElementsOfTheirOwn()
    {
        OpenPage("|a|");
        UnityEngine.Object.FindObjectOfType<PresetElementButton>().GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Frames(1);
        var title = UnityEngine.Object.FindObjectOfType<ElementPresetList>().GetComponentsInChildren<ElementPresetItem>()
            .Single(i => i.Preset.Category == ElementPreset.PresetCategory.Title).GetComponent<UnityEngine.UI.Button>();
        title.onClick.Invoke();
        title.onClick.Invoke();
        Frames(2);
        Assert.AreEqual("|a|T|T|", Shape());

        // Elements[3] is the first of the two titles; only it changes, so the two clicks added
        // separate elements.
        Editor.NewElementDelivered(new[] { new ModifyElement { oldElement = Elements[3], newElement = Text("X") } });
        Assert.AreEqual("|a|X|T|", Shape(), "an edit of one added element leaves the other");
    }

    [Test]
    public void DraggingAPresetIntoThePageDropsItsElementsThere()
    {
        OpenPage("|a|b|");
        UnityEngine.Object.FindObjectOfType<PresetElementButton>().GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
        Frames(1);
        var item = UnityEngine.Object.FindObjectOfType<ElementPresetList>().GetComponentsInChildren<ElementPresetItem>()
            .Single(i => i.Preset.Category == ElementPreset.PresetCategory.Title);
        // The centre of the separator between a and b is taken before the drag, while the page is
        // still unchanged.
        var separator = Algorithm.GetScreenRectangle(Views[2].rectTransform).center;

        Input.mousePosition = Point((RectTransform)item.transform);
        Frames(1);
        Input.SetMouseButton(0, true);
        Frames(1);
        // Moving 40 px down with the button held starts the drag before the pointer reaches the
        // separator.
        Input.mousePosition += new Vector3(0f, -40f);
        Frames(2);
        Input.mousePosition = separator;
        Frames(2);
        Input.SetMouseButton(0, false);
        Frames(3);

        Assert.AreEqual("|a|T|b|", Shape());
        Assert.IsFalse(Editor.IsDragging);
    }

    // ---- Delete, undo and redo

    [Test]
    public void DeleteKeyRemovesTheSelectionLeavingOneSeparatorAndSelectsANeighbour()
    {
        OpenPage("|a|bc|d|");

        // Removing b from the run bc leaves c alone, and one separator stays between a and c.
        Click(View('b'));
        Press(KeyCode.Delete);
        Assert.AreEqual("|a|c|d|", Shape());
        Assert.AreEqual(ElementLayoutType.Vertical, Elements[3].ElementLayout, "an element left alone is no longer in a grid");
        Assert.AreEqual("c", Selected());

        // Backspace deletes like Delete when no text is being edited, and the next element, d, is
        // then selected.
        Press(KeyCode.Backspace);
        Assert.AreEqual("|a|d|", Shape());
        Assert.AreEqual("d", Selected());
        Assert.AreEqual(Elements.Count, Views.Count);
        Assert.AreEqual(Shape(), PreviewShape());
    }

    [Test]
    public void DeleteKeyOnAClickedGroupRemovesItsRunAndUndoBringsItBack()
    {
        OpenPage("|xy|z|");

        // Clicking the frame selects the group itself, so Delete removes the whole run xy.
        Click(Groups().Single().rectTransform, height: 0.98f);
        Press(KeyCode.Delete);
        Assert.AreEqual("|z|", Shape());
        // Ctrl+Z brings back both elements and the separator between them.
        Ctrl(KeyCode.Z);
        Assert.AreEqual("|xy|z|", Shape());

        Click(Groups().Single().rectTransform, height: 0.98f);
        Press(KeyCode.Backspace);
        Assert.AreEqual("|z|", Shape());
    }

    [Test]
    public void UndoAndRedoKeysStepThroughTheCommits()
    {
        OpenPage("|a|");
        Editor.ButtonPush_AddText();
        Editor.ButtonPush_AddEmbed();
        Frames(2);

        // Each add was one commit, so each Ctrl+Z removes one element, newest first.
        Ctrl(KeyCode.Z);
        Assert.AreEqual("|a|N|", Shape());
        Ctrl(KeyCode.Z);
        Assert.AreEqual("|a|", Shape());
        // After both undos nothing is left to undo; Ctrl+Shift+Z then redoes the first add only.
        Assert.IsFalse(Editor.CanUndo());
        CtrlShift(KeyCode.Z);
        Assert.AreEqual("|a|N|", Shape());
        Assert.AreEqual(Elements.Count, Views.Count);
        Assert.AreEqual(Shape(), PreviewShape());
    }

    // ---- Group, ungroup, connect, disconnect

    [Test]
    public void GroupKeyGathersTheSelectionAtTheFirstAndUngroupKeySplitsIt()
    {
        OpenPage("|a|b|c|");
        Click(View('a'));
        CtrlClick(View('c'));
        // Ctrl+G gathers a and c into one run at a's place, and b moves behind it.
        Ctrl(KeyCode.G);

        Assert.AreEqual("|ac|b|", Shape());
        Assert.AreEqual(ElementLayoutType.Grid, Elements[1].ElementLayout);
        Assert.AreEqual(ElementLayoutType.Grid, Elements[2].ElementLayout);
        var group = Groups().Single();
        Assert.IsTrue(group.Selected);
        CollectionAssert.AreEqual(new[] { View('a').transform, View('c').transform }, group.GetElementTransforms());

        // Ctrl+Shift+G puts each element of the run into its own run in the same order and leaves
        // both selected.
        CtrlShift(KeyCode.G);
        Assert.AreEqual("|a|c|b|", Shape());
        Assert.AreEqual("ac", Selected());
        Assert.IsTrue(Elements.All(e => e.ElementLayout == ElementLayoutType.Vertical), "an element left alone is no longer in a grid");
        // The group view may take some frames to go, so the test waits for it.
        Until(() => Groups().Length == 0, "the group view stays");
    }

    [Test]
    public void UngroupingOneOfARunKeepsTheRestTogether()
    {
        OpenPage("|abc|");
        Click(View('b'));
        // Only b is selected; the expected shape has a separator on each side of it.
        CtrlShift(KeyCode.G);

        Assert.AreEqual("|a|b|c|", Shape());
    }

    [Test]
    public void SeparatorConnectButtonJoinsTheNeighboursAndDisconnectSplitsThem()
    {
        OpenPage("|a|bc|d|");

        // Views[2] is the separator between a and the run bc.
        var separator = (ElementSeparatorCompornent)Views[2];
        // Its connect button joins a into the run after it.
        Click(separator.ConnectButtonRef.GetComponent<RectTransform>());
        Assert.AreEqual("|abc|d|", Shape());
        Assert.IsTrue(Elements.Skip(1).Take(3).All(e => e.ElementLayout == ElementLayoutType.Grid && e.CommonContent.GridLayout == GridLayoutType.Tile2),
            "the joined element takes the layout of the group it joins");
        Assert.IsTrue(Groups().Single().Selected);

        Frames(2);
        // The disconnect button of c splits c off the end of the run.
        View('c').DisConnectButton.onClick.Invoke();
        Frames(2);
        Assert.AreEqual("|ab|c|d|", Shape());
        Assert.AreEqual(Elements.Count, Views.Count);
        Assert.AreEqual(Shape(), PreviewShape());
    }

    // ---- The element buttons: group layout and colours

    [Test]
    public void GroupLayoutButtonStepsTheLayoutOfTheWholeRun()
    {
        OpenPage("|ab|c|");
        // The layout button is found by its path under the group view.
        var button = Groups().Single().transform.Find("UI/LayoutButton").GetComponent<RectTransform>();

        // One click steps the run from Tile2 to Tile3 for each of its elements; c, in its own run,
        // is not touched.
        Click(button);
        Assert.AreEqual(GridLayoutType.Tile3, Elements[1].CommonContent.GridLayout);
        Assert.AreEqual(GridLayoutType.Tile3, Elements[2].CommonContent.GridLayout);
        Assert.AreEqual(ElementLayoutType.Vertical, Elements[4].ElementLayout);
        Assert.IsTrue(Editor.CanUndo());
    }

    [Test]
    public void ColourButtonsCycleTheElementAndTheGroupColour()
    {
        OpenPage("|ab|c|");
        Click(View('c'));

        Editor.OnClick_Color(View('c'));
        // c starts with the colour Plain; the element colour cycles past None.
        Assert.AreEqual(ElementColorType.Plain.NextColorWithoutNone(), Elements[4].ElementColor);
        Editor.OnClick_GroupColor(Groups().Single());
        // The group colour starts at None and its cycle includes None; both elements of the run
        // get the same value.
        Assert.AreEqual(ElementColorType.None.NextColorWithNone(), Elements[1].CommonContent.GroupColor);
        Assert.AreEqual(ElementColorType.None.NextColorWithNone(), Elements[2].CommonContent.GroupColor);
        // One undo puts the group colour back to None.
        Ctrl(KeyCode.Z);
        Assert.AreEqual(ElementColorType.None, Elements[1].CommonContent.GroupColor);
    }

    // ---- Copy, cut, paste, duplicate

    [Test]
    public void CopyCutAndPasteKeysMoveElementsThroughTheAppClipboard()
    {
        OpenPage("|a|bc|d|");
        // Stale OS text is put in place to check that copying clears it, so that Ctrl+V pastes the
        // copied elements.
        GUIUtility.systemCopyBuffer = "stale";

        Click(View('b'));
        Ctrl(KeyCode.C);
        var data = (ClipboardDataElements)AppClipboard.Data;
        // The copy records the file path of the document it came from.
        Assert.AreEqual(Main.FilePath, data.DocumentFilePath);
        Assert.AreEqual("", GUIUtility.systemCopyBuffer, "copying leaves no OS text to paste instead");
        Click(View('d'));
        // With d selected, b is pasted after d as a run of its own, so it leaves the grid of bc.
        Ctrl(KeyCode.V);
        Assert.AreEqual("|a|bc|d|b|", Shape());
        Assert.AreEqual(ElementLayoutType.Vertical, Elements[8].ElementLayout, "a single copied element leaves its grid");

        Click(View('a'));
        // Ctrl+X removes a with its separator.
        Ctrl(KeyCode.X);
        Assert.AreEqual("|bc|d|b|", Shape());
        Click(View('c'));
        // With c selected, a is pasted into c's run right after c.
        Ctrl(KeyCode.V);
        Assert.AreEqual("|bca|d|b|", Shape());
        Assert.AreEqual(Elements.Count, Views.Count);
        Assert.AreEqual(Shape(), PreviewShape());
    }

    [Test]
    public void PastingOsTextMakesATextPerLineAndAWebVideoOfAVideoUrl()
    {
        OpenPage("|a|");
        Click(View('a'));
        // Each non-blank line, CRLF or LF, becomes a text; the blank line and the trailing newline
        // add nothing, and the video URL becomes a web video.
        GUIUtility.systemCopyBuffer = "one\r\n\r\ntwo\nhttps://www.youtube.com/watch?v=abc\n";
        Ctrl(KeyCode.V);

        Assert.AreEqual("|a|o|t|Y|", Shape());
        Assert.AreEqual("two", ((ElementText)Elements[5]).Content.ContentText);
        Assert.AreEqual("https://www.youtube.com/watch?v=abc", ((ElementImage)Elements[7]).Content.VideoUrl);
    }

    [Test]
    public void PastingElementsOfAnotherDocumentTakesTheirVideoPathsAlong()
    {
        var file = WriteMp4(1);
        OpenPage(new Element[] { new ElementSeparator(), Video(file, 1000, new System.IO.FileInfo(file).Length), new ElementSeparator() });
        Click(View('V'));
        Ctrl(KeyCode.C);
        // The app clipboard survives CloseAll, so the paste below comes from another document.
        CloseAll();

        OpenPage("|a|");
        Click(View('a'));
        Ctrl(KeyCode.V);
        Assert.AreEqual("|a|V|", Shape());
        // The pasted video still resolves to the file of the first document.
        Assert.AreEqual(file, ((ElementImage)Elements[3]).GetVideoPath());
    }

    [Test]
    public void DuplicateKeyCopiesEachSelectedRunAfterItsRun()
    {
        OpenPage("|ab|c|");
        Click(View('a'));
        CtrlClick(View('c'));
        // a and c sit in different runs, so each copy follows its own run as a run of its own.
        Ctrl(KeyCode.D);

        Assert.AreEqual("|ab|a|c|c|", Shape());
        // The copy of a, alone in its run, leaves the grid.
        Assert.AreEqual(ElementLayoutType.Vertical, Elements[4].ElementLayout);
        Assert.AreEqual("ac", Selected());
        // The duplicate is a separate element object, not the same one placed twice.
        Assert.AreNotSame(Elements[1], Elements[4]);
        Assert.AreEqual(Elements.Count, Views.Count);
    }

    // ---- Move by drag and drop

    public static void Wait(float seconds)
    {
        // Unscaled time makes the wait independent of the time scale.
        var end = Time.unscaledTime + seconds;
        Until(() => Time.unscaledTime > end, "time did not pass");
    }

    // Drags the view with the mouse and drops it where target says once the page has settled.
    public static void Drag(ElementCompornent view, Func<Vector2> target) => Drag(view.rectTransform, target);

    /// <summary>
    /// target is called only after the wait, so the drop point is measured on the page as it stands
    /// once the dragged view has left its place.
    /// </summary>
    public static void Drag(RectTransform view, Func<Vector2> target)
    {
        Settle(view);
        var from = Point(view);
        Input.mousePosition = from;
        Frames(1);
        Input.SetMouseButton(0, true);
        Frames(1);
        // A 40 px move with the button held starts the drag.
        Input.mousePosition = from + new Vector2(40f, 0f);
        Frames(2);
        // The 0.8 s wait lets the page rearrange before the pointer moves to the target.
        Wait(0.8f);
        Input.mousePosition = target();
        Frames(2);
        Input.SetMouseButton(0, false);
        Frames(3);
    }

    /// <summary>
    /// The horizontal centre, at a fraction of the height above the bottom edge, since screen y
    /// grows upward: 0.75 lies in the upper part of the view.
    /// </summary>
    static Vector2 On(ElementCompornent view, float height = 0.5f)
    {
        var r = Algorithm.GetScreenRectangle(view.rectTransform);
        return new Vector2(r.center.x, r.yMin + r.height * height);
    }

    [Test]
    public void DroppingOnASeparatorMakesANewRunThere()
    {
        OpenPage("|a|b|c|");
        // Views[2] is the separator between a and b, so a becomes a run of its own after b.
        Drag(View('a'), () => On(Views[2]));

        Assert.AreEqual("|b|a|c|", Shape());
        Assert.AreEqual(Elements.Count, Views.Count);
        Assert.AreEqual(Shape(), PreviewShape());
    }

    /// <summary>
    /// 0.75, in b's upper half, puts c before b; 0.25, in its lower half, puts c after b.
    /// </summary>
    [TestCase(0.75f, "|acb|d|")]
    [TestCase(0.25f, "|abc|d|")]
    public void DroppingOnAnElementJoinsItsRunAboveOrBelowIt(float height, string shape)
    {
        OpenPage("|ab|c|d|");
        Drag(View('c'), () => On(View('b'), height));

        Assert.AreEqual(shape, Shape());
        Assert.IsTrue(Elements.Skip(1).Take(3).All(e => e.ElementLayout == ElementLayoutType.Grid), "the dropped element takes the run's layout");
    }

    [Test]
    public void DroppingOnTheTopOfAGroupFrameJoinsItsRunFirst()
    {
        OpenPage("|a|bc|d|");
        Settle(View('a').rectTransform);
        var from = Point(View('a').rectTransform);
        Input.mousePosition = from;
        Frames(1);
        Input.SetMouseButton(0, true);
        Frames(1);
        Input.mousePosition = from + new Vector2(40f, 0f);
        Frames(2);
        Wait(0.8f);
        // The pointer first rests on d for five frames so the page rearranges while the drag goes
        // on.
        Input.mousePosition = On(View('d'));
        Frames(5);
        var group = Algorithm.GetScreenRectangle(Groups().Single().rectTransform);
        // Then it moves to 5 px below the top edge of the group frame, which drops a at the start
        // of the run bc.
        Input.mousePosition = new Vector2(group.center.x, group.yMax - 5f);
        Frames(2);
        Input.SetMouseButton(0, false);
        Frames(3);

        Assert.AreEqual("|abc|d|", Shape());
    }

    [Test]
    public void DroppingBelowThePageAppendsAndAboveItPutsFirst()
    {
        OpenPage("|a|b|c|");
        var viewport = Algorithm.GetScreenRectangle(Editor.ScrollRectRef.viewport);
        // 10 px above the bottom of the viewport drops a after the last run.
        Drag(View('a'), () => new Vector2(viewport.center.x, viewport.yMin + 10f));
        Assert.AreEqual("|b|c|a|", Shape());

        // A pause between the two drags.
        Wait(0.5f);
        // 5 px above the top of the viewport drops c before the first run.
        Drag(View('c'), () => new Vector2(viewport.center.x, viewport.yMax + 5f));
        Assert.AreEqual("|c|b|a|", Shape());
    }

    [Test]
    public void DraggingAGroupMovesTheWholeRunToTheNearestSeparator()
    {
        OpenPage("|ab|c|d|");
        // The target is the last separator before d, the one between c and d; the whole run ab
        // moves there.
        Drag(Groups().Single(), () => On(Views.Last(v => v.IsSeparator && Views.IndexOf(v) < Views.IndexOf(View('d')))));

        Assert.AreEqual("|c|ab|d|", Shape());
        Assert.AreEqual(Elements.Count, Views.Count);
    }

    // ---- Expand and collapse

    [Test]
    public void GroupExpandButtonFoldsTheRunToItsFirstElement()
    {
        OpenPage("|ab|c|");
        var group = Groups().Single();
        var button = group.transform.Find("UI/ExpandButton").GetComponent<RectTransform>();

        // The expand button clears IsExpand on every element of the run and hides all views but
        // the first.
        Click(button);
        Assert.IsFalse(Elements[1].CommonContent.State.IsExpand);
        Assert.IsFalse(Elements[2].CommonContent.State.IsExpand);
        Assert.IsFalse(View('b').gameObject.activeSelf);
        Assert.IsTrue(View('a').gameObject.activeSelf);

        // A second click expands the run again and shows b.
        Click(button);
        Assert.IsTrue(Elements[2].CommonContent.State.IsExpand);
        Assert.IsTrue(View('b').gameObject.activeSelf);
    }

    // ---- Keys

    [Test]
    public void ArrowKeysMoveTheSelectionOverSeparatorsAndShiftExtendsIt()
    {
        OpenPage("|a|bc|d|");
        Click(View('a'));

        // Down moves from a to b, over the separator between them.
        Press(KeyCode.DownArrow);
        Assert.AreEqual("b", Selected());
        Press(KeyCode.DownArrow);
        Assert.AreEqual("c", Selected());
        // Shift+Down extends the selection to d instead of moving it.
        Press(KeyCode.DownArrow, KeyCode.LeftShift);
        Assert.AreEqual("cd", Selected());
        // Up without Shift drops the selection back to one element.
        Press(KeyCode.UpArrow);
        Assert.AreEqual("c", Selected());
        Press(KeyCode.UpArrow);
        // Further Up presses past a change nothing.
        Press(KeyCode.UpArrow);
        Press(KeyCode.UpArrow);
        Assert.AreEqual("a", Selected(), "the selection stops at the first element");
    }

    [Test]
    public void SelectAllKeySelectsEveryElementAndReturnOpensTheTextOfOne()
    {
        OpenPage("|a|bW|");
        Click(View('W'));
        // Ctrl+A selects all three elements across both runs.
        Ctrl(KeyCode.A);
        Assert.AreEqual("abW", Selected());

        Click(View('b'));
        // Return opens text editing only on the selected element.
        Press(KeyCode.Return);
        Assert.IsTrue(((ElementTextCompornent)View('b')).IsTextAreaActive);
        Assert.IsFalse(((ElementTextCompornent)View('a')).IsTextAreaActive);
    }

    // While a text is edited in place the keys are the text's: Backspace takes the character before the cursor.
    [Test]
    public void TypingInPlaceEditsTheTextAndBackspaceTakesOneCharacter()
    {
        OpenPage("|t|u|");
        Click(View('t'));
        Press(KeyCode.Return);
        // Typing starts after the existing "t", so the cursor begins at the end of the text.
        Input.AddInputString("Hix");
        Frames(2);
        // Backspace takes only the x; the unchanged shape below shows no element was deleted.
        Press(KeyCode.Backspace);
        Input.AddInputString("\ny");
        Frames(2);
        // Ctrl+Return ends the edit and keeps the typed text.
        Press(KeyCode.Return, KeyCode.LeftControl);

        Assert.AreEqual("|t|u|", Shape());
        Assert.AreEqual("tHi\ny", ((ElementText)Elements[1]).Content.ContentText);
        Assert.IsFalse(((ElementTextCompornent)View('t')).IsTextAreaActive);
    }

    // A click inside the open text (not a double click) keeps the edit and moves into the caption.
    [Test]
    public void ClickInsideTheOpenTextKeepsTheEditAndMovesToTheCaption()
    {
        OpenPage("|t|u|");
        var view = (ElementTextCompornent)View('t');
        Click(view);
        Press(KeyCode.Return);
        // The pause keeps the next click from counting as a double click with the earlier one.
        Wait(0.5f);
        // Any hit inside this text view counts, since the caption area may not handle clicks
        // itself.
        Click(view.CaptionTextAreaRef.GetComponent<RectTransform>(), reaches: go => go.GetComponentInParent<ElementTextCompornent>() == view);
        Input.AddInputString("Note");
        Frames(2);

        Assert.IsTrue(view.IsTextAreaActive);
        Assert.AreEqual("Note", view.CaptionTextAreaRef.Text);
    }
}

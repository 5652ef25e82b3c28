// Media: image, PDF and video files made by the test, dropped on the editor or imported through the
// inspectors' buttons, exported through the save dialog; web video posters and the media picker's web
// list answered by a local server through the host map; a page's images shrunk for upload.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using BreakFast;
using Cysharp.Threading.Tasks;
using NUnit.Framework;
using Paroxe.PdfRenderer;
using RenderHeads.Media.AVProVideo;
using SFB;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static TestKit;

public class MediaTests
{
    /// <summary>
    /// The mouse position is saved before each test, because Drop and the PDF tests move it to the
    /// editor's viewport, and Close restores it.
    /// </summary>
    Vector3 mouse;

    [SetUp]
    public void KeepMouse() => mouse = Input.mousePosition;

    [TearDown]
    public void Close()
    {
        Input.mousePosition = mouse;
        var left = UnityEngine.Object.FindObjectsOfType<DialogManager>().Concat<Component>(UnityEngine.Object.FindObjectsOfType<MediaSelectorDialog>()).ToList();
        // The names are captured before the dialogs are destroyed and are asserted only after
        // CloseAll, so a failing test still cleans up before it reports the dialogs it left open.
        var names = left.Select(d => d.name).ToList();
        foreach (var dialog in left)
            UnityEngine.Object.Destroy(dialog.gameObject);
        CloseAll();
        Assert.IsEmpty(names, "dialogs were left open");
        Assert.IsFalse(AppDialog.IsShowingModalDialog() || UnityEngine.Object.FindObjectsOfType<UIWidgets.ModalHelper>().Any(), "a modal background was left");
    }

    // ---- input files ----

    // An image of two colours: red on the left half, blue on the right.
    static Texture2D Halves(int width, int height)
    {
        // Only the column (i % width) chooses the colour, so row order does not matter. With width
        // 40, columns 0–19 are red and 20–39 blue; with width 9, width/2 is 4, so columns 0–3 are
        // red.
        var texture = new Texture2D(width, height, TextureFormat.RGBA32, false);
        texture.SetPixels32(Enumerable.Range(0, width * height)
            .Select(i => i % width < width / 2 ? new Color32(255, 0, 0, 255) : new Color32(0, 0, 255, 255)).ToArray());
        texture.Apply();
        return texture;
    }

    static string Write(string name, byte[] bytes)
    {
        // The file lives at TempPath(name), so writing the same name twice within one test
        // replaces the earlier file.
        var path = TempPath(name);
        File.WriteAllBytes(path, bytes);
        return path;
    }

    static string Png(int width, int height, string name = "image.png") => Write(name, Halves(width, height).EncodeToPNG());

    // A JPEG with an APP1 segment after SOI holding an EXIF orientation tag (big-endian TIFF, one IFD entry).
    static byte[] JpegBytes(int width, int height, int orientation)
    {
        var jpeg = Halves(width, height).EncodeToJPG(95);
        var tiff = new byte[] { 0x4D, 0x4D, 0, 0x2A, 0, 0, 0, 8, 0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, (byte)orientation, 0, 0, 0, 0, 0, 0 };
        var body = Encoding.ASCII.GetBytes("Exif\0\0").Concat(tiff).ToArray();
        // A JPEG segment length counts its own two length bytes but not the marker. Here the body
        // is 6 + 26 = 32 bytes, so the field holds 34.
        var app1 = new byte[] { 0xFF, 0xE1, (byte)((body.Length + 2) >> 8), (byte)(body.Length + 2) }.Concat(body);
        // The first two bytes of the encoded JPEG are the start marker, so the APP1 segment is
        // spliced in directly after them, ahead of everything the encoder wrote.
        return jpeg.Take(2).Concat(app1).Concat(jpeg.Skip(2)).ToArray();
    }

    // A PDF with one page per width (100 points high), objects and xref table written by hand.
    static string Pdf(params int[] widths)
    {
        // Slot 1 is a placeholder for the Pages object (object 2), filled in once every page's
        // object number is known.
        var objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", "" };
        foreach (var width in widths)
        {
            var draw = "0 0 1 rg 10 10 50 50 re f";
            // Before the page is added, objects.Count is 2 + 2i, so the page becomes object 3 + 2i
            // and its Contents reference, Count + 2 = 4 + 2i, names the stream added on the next
            // line.
            objects.Add($"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 {width} 100] /Contents {objects.Count + 2} 0 R >>");
            objects.Add($"<< /Length {draw.Length} >>\nstream\n{draw}\nendstream");
        }
        // For widths (100, 200, 300) this writes Kids [3 0 R 5 0 R 7 0 R] with /Count 3.
        objects[1] = "<< /Type /Pages /Kids [" + string.Join(" ", widths.Select((_, i) => $"{3 + 2 * i} 0 R")) + $"] /Count {widths.Length} >>";
        var pdf = new StringBuilder("%PDF-1.4\n");
        var offsets = new List<int>();
        for (int i = 0; i < objects.Count; i++)
        {
            // The offset is taken before each object is written because the xref table needs each
            // object's starting byte. The text is ASCII, so characters and bytes line up.
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        int xref = pdf.Length;
        // The table has one entry per object plus the free entry 0. For three pages, that is 8
        // objects and /Size 9.
        pdf.Append($"xref\n0 {objects.Count + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
            pdf.Append($"{offset:D10} 00000 n \n");
        pdf.Append($"trailer\n<< /Size {objects.Count + 1} /Root 1 0 R >>\nstartxref\n{xref}\n%%EOF\n");
        return Write("doc.pdf", Encoding.ASCII.GetBytes(pdf.ToString()));
    }

    static byte[] Box(string type, params byte[][] body) =>
        Int(8 + body.Sum(b => b.Length)).Concat(Encoding.ASCII.GetBytes(type)).Concat(body.SelectMany(b => b)).ToArray();

    static byte[] Int(int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };

    // An MP4 header: ftyp, then moov with mvhd (duration) and one video trak: tkhd (size), mdhd, hdlr "vide",
    // stts (30 frames a second).
    static string Mp4(double seconds, int width, int height)
    {
        const int timescale = 30000;
        // For 2.5 seconds this gives 75 frames. The movie duration is 2.5 × 30000 = 75000, and the
        // media duration is 75 × 1000, also 75000 in the same timescale.
        int frames = (int)Math.Round(seconds * 30);
        var mvhd = Box("mvhd", new byte[12], Int(timescale), Int((int)(seconds * timescale)), new byte[80]);
        // Width and height go in as 16.16 fixed point, which is why each is shifted left by 16.
        var tkhd = Box("tkhd", new byte[76], Int(width << 16), Int(height << 16));
        var mdhd = Box("mdhd", new byte[12], Int(timescale), Int(frames * 1000), new byte[4]);
        var hdlr = Box("hdlr", new byte[8], Encoding.ASCII.GetBytes("vide"), new byte[13]);
        // There is a single stts entry: every frame lasts 1000 ticks of a 30000 timescale, that
        // is, 1/30 s.
        var stts = Box("stts", new byte[4], Int(1), Int(frames), Int(1000));
        var trak = Box("trak", tkhd, Box("mdia", mdhd, hdlr, Box("minf", Box("stbl", stts))));
        return Write("movie.mp4", Box("ftyp", Encoding.ASCII.GetBytes("isom"), new byte[4]).Concat(Box("moov", mvhd, trak)).ToArray());
    }

    // ---- a local server for the fixed hosts ----

    sealed class Server : IDisposable
    {
        readonly HttpListener m_Listener = new HttpListener();
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly List<string> Asked = new List<string>();
        public readonly string Url;

        // Answers the paths in Files and 404 for others, for each host given (through the host map).
        public Server(params string[] hosts)
        {
            // Binding to port 0 lets the OS choose a free port; the probe is then stopped so the
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}";
            probe.Stop();
            m_Listener.Prefixes.Add(Url + "/");
            m_Listener.Start();
            // Requests are served on a thread-pool task, so the constructor returns while the
            // listener runs.
            Task.Run(Serve);
            foreach (var host in hosts)
                HostMap.Set(host, Url);
        }

        async Task Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                // GetContextAsync throws once Dispose closes the listener, which is how the loop
                // ends.
                try { context = await m_Listener.GetContextAsync(); }
                catch (Exception) { return; }
                var path = context.Request.Url.AbsolutePath;
                // Asked is filled from the server task while tests read it on the main thread,
                // hence the lock. It records every path, including those that get a 404.
                lock (Asked) Asked.Add(path);
                if (Files.TryGetValue(path, out var body))
                    context.Response.OutputStream.Write(body, 0, body.Length);
                else
                    context.Response.StatusCode = 404;
                context.Response.Close();
            }
        }

        // The hosts stay mapped to this address, where nothing answers any more.
        public void Dispose() => m_Listener.Close();
    }

    // ---- the program ----

    static T Field<T>(object owner, string name) =>
        (T)owner.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(owner);

    static Element[] Elements => Editor.CurrentEditorContext.CurrentPresentation.Elements.ToArray();

    /// <summary>
    /// Separators are skipped, so index 0 is the first real element. In "- Text - Image -",
    /// Image(1) is the image.
    /// </summary>
    static ElementImage Image(int index) => (ElementImage)Elements.Where(e => !e.IsSeparator).ElementAt(index);

    static T Wait<T>(UniTask<T> task)
    {
        var awaiter = task.GetAwaiter();
        // The task is polled frame by frame through Until, and GetResult rethrows a failure or
        // cancellation, which the PDF tests rely on.
        Until(() => awaiter.IsCompleted, "the task did not end");
        return awaiter.GetResult();
    }

    // Selects the n-th element's view as a click does; returns the image inspector's sub-inspector of that type.
    static T Select<T>(int index) where T : Component
    {
        var view = Editor.CurrentEditorContext.Components.Where(c => !c.IsSeparator).ElementAt(index);
        Editor.SelectComponents(new[] { view });
        EventSystem.current.SetSelectedGameObject(view.gameObject);
        // Two frames give the inspectors time to switch to the new selection before they are
        // searched.
        Frames(2);
        // Inactive children are searched too, so a sub-inspector that exists but is hidden fails
        // the visibility assertion instead of the Single call.
        var inspector = Editor.Inspectors.OfType<ImageInspectorController>().Single().GetComponentsInChildren<T>(true).Single();
        Assert.IsTrue(inspector.gameObject.activeInHierarchy, typeof(T).Name + " is not shown");
        return inspector;
    }

    static void Click(object owner, string button) => Field<Button>(owner, button).onClick.Invoke();

    // Drops the files on the middle of the editor as the OS would, and waits until the page has new elements.
    static void Drop(int expectedElements, params string[] paths)
    {
        var viewport = Algorithm.GetScreenRectangle(Editor.ScrollRectRef.viewport);
        // The mouse is placed over the viewport's centre so the queued drop lands on the editor.
        Input.mousePosition = viewport.center;
        NativePluginAPI.QueueFileDrop(paths);
        // The count includes elements already on the page, so a page holding one text element
        // expects 1 plus the number of files accepted.
        Until(() => Elements.Count(e => !e.IsSeparator) == expectedElements, "the dropped files did not become elements");
    }

    // The message of the error dialog shown, which is closed by its button.
    static string TakeErrorDialog()
    {
        DialogManager dialog = null;
        // The dialog is found by name prefix; Until keeps retrying, because the dialog appears
        // only after the drop is processed.
        Until(() => (dialog = UnityEngine.Object.FindObjectsOfType<DialogManager>().FirstOrDefault(d => d.name.StartsWith("GenericErrorDialog"))) != null, "no error dialog");
        var message = dialog._Labels[0].text;
        dialog._Buttons[0].onClick.Invoke();
        Frames(2);
        return message;
    }

    /// <summary>
    /// The bounds leave room for JPEG compression, which does not keep the pure red and blue
    /// exactly.
    /// </summary>
    static bool Red(Color32 c) => c.r > 200 && c.b < 60;

    // ---- images ----

    [Test]
    public void DroppedImageFilesBecomeImageElements()
    {
        Open(WriteDocument("Drop.bf", ElementText.Default()));
        var png = Png(40, 30);
        var jpeg = Write("photo.jpg", JpegBytes(40, 20, 6));

        // Three non-separator elements are expected: the existing text and the two images.
        Drop(3, png, jpeg);

        var kinds = Elements.Select(e => e.IsSeparator ? "-" : e.GetElementType().ToString());
        Assert.AreEqual("- Text - Image - Image -", string.Join(" ", kinds));
        Assert.AreEqual(File.ReadAllBytes(png), Image(1).Content.ImageBytes);
        Assert.AreEqual(new Rect(0, 0, 40, 30), Image(1).Content.ImageSprite.rect);
        Assert.IsTrue(Image(1).IsExpand, "a wide image is shown expanded");
        // The JPEG is 40×20 and orientation 6 turns it, so the sprite becomes 20 wide and 40 high.
        // Being taller than wide, it is not expanded.
        Assert.AreEqual(new Rect(0, 0, 20, 40), Image(2).Content.ImageSprite.rect, "the EXIF orientation was not applied");
        Assert.IsFalse(Image(2).IsExpand);
    }

    [TestCase(1, 40, 20, 10, 10)]
    [TestCase(3, 40, 20, 30, 10)]
    [TestCase(6, 20, 40, 10, 30)]
    [TestCase(8, 20, 40, 10, 10)]
    public void ExifOrientationTurnsTheImageUpright(int orientation, int width, int height, int redX, int redY)
    {
        // Every case encodes the same 40×20 picture with the red half on the left; the expected
        // size shows whether the orientation swaps width and height.
        using (var image = BreakFast.IO.File.LoadImage(JpegBytes(40, 20, orientation)))
        {
            Assert.AreEqual((width, height), (image.Texture2D.width, image.Texture2D.height));
            var pixels = image.Texture2D.GetPixels32();
            // Pixels are read row by row, width per row. For case 6, (10, 30) is index 30 × 20 +
            // 10 = 610, and the point mirrored through the centre is (9, 9), index 189, which must
            // not be red.
            Assert.IsTrue(Red(pixels[redY * width + redX]), "the red half is not where the orientation puts it");
            Assert.IsFalse(Red(pixels[(height - 1 - redY) * width + width - 1 - redX]));
        }
    }

    [TestCase("tiny")]
    [TestCase("broken")]
    public void TinyOrBrokenImagesAreRefusedWithTheirDialog(string kind)
    {
        Open(WriteDocument("Refuse.bf", ElementText.Default()));
        // An 8×8 PNG is valid but too small; the broken file is a short byte array that is not a
        // whole image.
        var bad = kind == "tiny" ? Png(8, 8) : Write("broken.png", new byte[] { 0x89, 0x50, 0x4E, 0x47, 1, 2, 3 });

        // Only the second file becomes an element, so two non-separators are expected. The 9×9
        // image shows that 9 pixels a side is accepted while 8 is refused.
        Drop(2, bad, Png(9, 9, "small.png"));

        Assert.AreEqual("The image could not be loaded.", TakeErrorDialog());
        Assert.AreEqual(new Rect(0, 0, 9, 9), Image(1).Content.ImageSprite.rect);
    }

    [Test]
    public void LargeImagesAreShownDownsizedAndKeptWhole()
    {
        Open(WriteDocument("Large.bf", ElementText.Default()));
        var png = Png(1200, 300);

        Drop(2, png);

        // The sprite is 0.8 of the 1200×300 file, keeping its 4:1 ratio, while the element keeps
        // the file's original bytes.
        Assert.AreEqual(new Rect(0, 0, 960, 240), Image(1).Content.ImageSprite.rect);
        Assert.AreEqual(File.ReadAllBytes(png), Image(1).Content.ImageBytes);
    }

    [Test]
    public void ImageInspectorImportsAndExportsTheImage()
    {
        Open(WriteDocument("ImageInspector.bf", ElementImage.Default(ImageType.SingleImage, true)));
        var inspector = Select<SingleImageInspector>(0);
        var guid = Image(0).Content.ImageGuid;
        var png = Png(50, 20);

        // The file browser's answer is queued before the click, so the dialog the button opens
        // returns this path.
        StandaloneFileBrowser.QueueAnswer(png);
        Click(inspector, "importButton");
        Until(() => Image(0).Content.ImageBytes.SequenceEqual(File.ReadAllBytes(png)), "the image was not imported");
        // Importing gives the image a new GUID, not just new bytes.
        Assert.AreNotEqual(guid, Image(0).Content.ImageGuid);
        Assert.AreEqual(new Rect(0, 0, 50, 20), Image(0).Content.ImageSprite.rect);

        var saved = TempPath("saved.png");
        StandaloneFileBrowser.QueueAnswer(saved);
        Click(inspector, "exportButton");
        Until(() => File.Exists(saved), "nothing was saved");
        Assert.AreEqual(File.ReadAllBytes(png), File.ReadAllBytes(saved));
        // The default export name is built from the slide name, the kind "image" and a number.
        Assert.AreEqual("New Slide_image_1.png", StandaloneFileBrowser.OpenedDialogs.Last().DefaultName);
    }

    [Test]
    public void CoverImportedFromAFileIsExported()
    {
        Open(WriteDocument("Cover.bf", ElementText.Default()));
        // Selecting the first page item makes the cover inspector act on that page.
        EventSystem.current.SetSelectedGameObject(Main.PageViewRef.GetItemComponent(0).gameObject);
        Frames(2);
        var cover = Main.CoverImageInspectorControllerRef;
        var jpeg = Write("cover.jpg", JpegBytes(64, 32, 1));

        StandaloneFileBrowser.QueueAnswer(jpeg);
        cover.transform.Find("Import").GetComponent<Button>().onClick.Invoke();
        Until(() => Main.PageViewRef.SelectedItem.PageRef.Content.coverImageData.SequenceEqual(File.ReadAllBytes(jpeg)), "the cover was not imported");
        Assert.AreEqual(new Rect(0, 0, 64, 32), Main.PageViewRef.SelectedItem.PageRef.Content.coverImage.rect);

        var saved = TempPath("cover-out.jpg");
        StandaloneFileBrowser.QueueAnswer(saved);
        cover.Exportbutton.onClick.Invoke();
        Until(() => File.Exists(saved), "nothing was saved");
        Assert.AreEqual(File.ReadAllBytes(jpeg), File.ReadAllBytes(saved));
        var dialog = StandaloneFileBrowser.OpenedDialogs.Last();
        // For the cover, the default name carries no extension; "jpg" comes from the dialog's
        // first filter, taken from the JPEG bytes.
        Assert.AreEqual(("page_New Slide_coverimage", "jpg"), (dialog.DefaultName, dialog.Extensions[0].Extensions[0]));
    }

    [Test]
    public void TextBackgroundImportedFromAFile()
    {
        Open(WriteDocument("Background.bf", ElementText.Default()));
        var view = Editor.CurrentEditorContext.Components.First(c => !c.IsSeparator);
        Editor.SelectComponents(new[] { view });
        EventSystem.current.SetSelectedGameObject(view.gameObject);
        Frames(2);
        var png = Png(30, 60);

        StandaloneFileBrowser.QueueAnswer(png);
        Editor.Inspectors.OfType<ColorInspectorController>().Single().ImportImageButton.onClick.Invoke();

        // Elements[0] is a separator, so the text element sits at index 1.
        Until(() => Elements[1].CommonContent.BackgroundImageBytes.SequenceEqual(File.ReadAllBytes(png)), "the background was not imported");
        Assert.AreEqual(ImageType.SingleImage, Elements[1].CommonContent.BackgroundContentType);
        Assert.AreEqual(new Rect(0, 0, 30, 60), Elements[1].CommonContent.BackgroundImageSprite.rect);
    }

    // ---- export ----

    [Test]
    public void ExportTakesTheImageOfTheElementsKindUnderACleanName()
    {
        var png = File.ReadAllBytes(Png(20, 20));
        var jpeg = JpegBytes(20, 20, 1);
        var video = ElementImage.Default(ImageType.Video).Content;
        video.VideoThumbnailBytes = jpeg;
        var text = ElementText.Default().Content;
        text.Common.BackgroundImageBytes = png;
        var cases = new (Element element, byte[] bytes, string name)[]
        {
            (new ElementImage(video), jpeg, "a_b.jpg"),
            (new ElementText(text), png, "a_b.png"),
        };
        foreach (var (element, bytes, name) in cases)
        {
            var saved = TempPath(name);
            StandaloneFileBrowser.QueueAnswer(saved);
            // ExportImage takes the element by ref, so it is copied into a local first.
            var e = element;
            InspectorUtility.ExportImage(ref e, "a/_b");
            Until(() => File.Exists(saved), "nothing was saved");
            Assert.AreEqual(bytes, File.ReadAllBytes(saved));
            // The slash is dropped from "a/_b", and the extension follows the byte format: JPEG
            // thumbnail bytes give .jpg, PNG background bytes give .png.
            Assert.AreEqual(name, StandaloneFileBrowser.OpenedDialogs.Last().DefaultName);
        }

        Element empty = ElementText.Default();
        // A default text element has no background image. NUnit's Assert.Throws wants exactly
        // Exception, so a derived exception type would fail here.
        Assert.Throws<Exception>(() => InspectorUtility.ExportImage(ref empty, "none"), "bytes that are neither PNG nor JPEG");
    }

    // ---- PDF ----

    static PDFDialogManager PdfDialog()
    {
        PDFDialogManager dialog = null;
        Until(() => (dialog = UnityEngine.Object.FindObjectOfType<PDFDialogManager>()) != null, "no PDF dialog");
        // Two frames let the dialog fill in its page count and preview before it is read.
        Frames(2);
        return dialog;
    }

    [Test]
    public void DroppedPdfImportsTheChosenPagesAtTheChosenDpi()
    {
        Open(WriteDocument("Pdf.bf", ElementText.Default()));
        NativePluginAPI.QueueFileDrop(Pdf(100, 200, 300));
        Input.mousePosition = Algorithm.GetScreenRectangle(Editor.ScrollRectRef.viewport).center;
        var dialog = PdfDialog();
        Assert.AreEqual(3, dialog.PageCount);
        Assert.AreEqual("1 / 3", dialog.PageTextFieldRef.Text);
        Assert.AreEqual(new Rect(0, 0, 10, 10), dialog.PreviewImageRef.sprite.rect, "the preview is the first page at a tenth");

        dialog.RangeToggleRef.isOn = true;
        dialog.RangeTextFieldRef.Text = "2-3";
        // DpiToggles[2] is the 120 dpi option, as the size assertions below show.
        dialog.DpiToggles[2].isOn = true;
        dialog._Buttons[1].onClick.Invoke();

        Until(() => Elements.Count(e => !e.IsSeparator) == 3, "the pages did not become elements");
        Assert.AreEqual("- Text - Image Image -", string.Join(" ", Elements.Select(e => e.IsSeparator ? "-" : e.GetElementType().ToString())));
        Assert.AreEqual(BreakFast.IO.File.ImageFormat.PNG, BreakFast.IO.File.GetImageFormat(Image(1).Content.ImageBytes));
        // Points are 1/72 inch. At 120 dpi, 200 × 120 / 72 = 333.3 and 100 × 120 / 72 = 166.7,
        // both truncated, giving 333×166; page 3 is 300 × 120 / 72 = 500 wide.
        Assert.AreEqual(new Rect(0, 0, 333, 166), Image(1).Content.ImageSprite.rect, "page 2 at 120 dpi");
        Assert.AreEqual(new Rect(0, 0, 500, 166), Image(2).Content.ImageSprite.rect, "page 3 at 120 dpi");
    }

    // A range typed in the range field (Enter): the pages Import then gives; null: refused with its dialog.
    [TestCase("2", new[] { 1 })]
    [TestCase(" 1 - 3 ", new[] { 0, 1, 2 })]
    [TestCase("3-2", null)]
    [TestCase("0", null)]
    [TestCase("2-4", null)]
    [TestCase("1,2", null)]
    public void PageRangeChoosesThePages(string range, int[] pages)
    {
        // The dialog is opened directly, without a document, so the task returns the chosen
        // settings or is cancelled.
        var task = AppDialog.ShowPDFImportDialogAsync(new PDFDocument(Pdf(100, 200, 300)));
        var dialog = PdfDialog();
        dialog.RangeToggleRef.isOn = true;
        dialog.RangeTextFieldRef.Text = range;
        // Setting Text alone does not apply the range; OnSubmit acts as the Enter key.
        dialog.RangeTextFieldRef.OnSubmit.Invoke(range);
        Frames(2);
        if (pages != null)
        {
            // Pages are 0-based in the result but 1-based on screen, so page index 1 shows as "2 /
            // 3".
            Assert.AreEqual($"{pages[0] + 1} / 3", dialog.PageTextFieldRef.Text, "the preview shows the range's first page");
            dialog._Buttons[1].onClick.Invoke();
            Assert.AreEqual(pages, Wait(task).Pages);
            // No DPI toggle is touched, so 96 is the default.
            Assert.AreEqual(96, Wait(task).Dpi);
            return;
        }

        var error = UnityEngine.Object.FindObjectsOfType<DialogManager>().Single(d => d.name.StartsWith("PDFImportError"));
        // The refused cases are a reversed range, page 0, a page past the last of three, and a
        // comma list.
        Assert.AreEqual("The page range is not valid.", error._Labels[1].text);
        error._Buttons[0].onClick.Invoke();
        Frames(2);
        Assert.AreEqual("1-1", dialog.RangeTextFieldRef.Text, "the range goes back to its default");
        // The first button cancels the dialog, so the task ends with OperationCanceledException
        // rather than a result.
        dialog._Buttons[0].onClick.Invoke();
        Frames(2);
        Assert.Throws<OperationCanceledException>(() => Wait(task));
    }

    // Importing a PDF into an image element: the page shown ("n" or "n/m" typed in the page field) is the one taken.
    [TestCase("2", 266)]
    [TestCase("3 / 3", 400)]
    public void ImageInspectorImportsTheShownPdfPage(string page, int width)
    {
        Open(WriteDocument("PdfImage.bf", ElementImage.Default(ImageType.SingleImage, true)));
        var inspector = Select<SingleImageInspector>(0);
        StandaloneFileBrowser.QueueAnswer(Pdf(100, 200, 300));
        Click(inspector, "importButton");
        var dialog = PdfDialog();

        // With no DPI chosen, the page is rendered at 96 dpi: page 2 is 200 × 96 / 72 = 266.7,
        // truncated to 266, and page 3 is 400.
        dialog.PageTextFieldRef.OnSubmit.Invoke(page);
        dialog._Buttons[1].onClick.Invoke();

        // The sprite is null until the import finishes, hence the null-conditional.
        Until(() => Image(0).Content.ImageSprite?.rect.width == width, "the page was not imported");
    }

    [Test]
    public void PageNumberBeyondTheDocumentIsRefused()
    {
        var task = AppDialog.ShowPDFImportDialogAsync(new PDFDocument(Pdf(100, 200)), PDFDialogManager.Mode.Resolution);
        var dialog = PdfDialog();
        // The document has only two pages, so "3" is refused and the field goes back to "1 / 2".
        dialog.PageTextFieldRef.OnSubmit.Invoke("3");
        Frames(2);
        var error = UnityEngine.Object.FindObjectsOfType<DialogManager>().Single(d => d.name.StartsWith("PDFImportError"));
        Assert.AreEqual("There is no page 3 in this PDF.", error._Labels[1].text);
        error._Buttons[0].onClick.Invoke();
        Frames(2);
        Assert.AreEqual("1 / 2", dialog.PageTextFieldRef.Text);

        dialog.OnPressedRightArrow();
        dialog.OnPressedRightArrow();
        dialog._Buttons[1].onClick.Invoke();
        // Two presses from page 1 end on page 2 (index 1), so the second press does not move past
        // the last page.
        Assert.AreEqual(new[] { 1 }, Wait(task).Pages);
    }

    [TestCase("missing", "The PDF file could not be opened.")]
    [TestCase("damaged", "The PDF file is damaged or not a PDF.")]
    public void PdfErrorsAreToldByKind(string kind, string message)
    {
        // The "missing" path is never written. The damaged file begins like a PDF but holds
        // nothing else.
        var path = kind == "missing" ? TempPath("gone.pdf") : Write("damaged.pdf", Encoding.ASCII.GetBytes("%PDF-1.4\nnot a pdf"));
        var settings = new PDFImportSettings(new PDFDocument(path), new[] { 0 }, PDFLoader.DefaultDpi);

        // Wait rethrows the loader's exception, whose message names the kind of failure.
        var error = Assert.Throws<Exception>(() => Wait(PDFLoader.LoadPagesAsync(settings)));

        Assert.AreEqual(message, error.Message);
    }

    // ---- video ----

    [Test]
    public void DroppedVideoReadsItsFileAndMakesAThumbnail()
    {
        Open(WriteDocument("Video.bf", ElementText.Default()));
        var mp4 = Mp4(2.5, 64, 48);

        Drop(2, mp4);

        var video = Image(1).Content;
        Assert.AreEqual(ImageType.Video, video.Type);
        Assert.AreEqual(mp4, video.VideoAbsolutePath);
        // 2.5 s from the MP4 header comes back as 2500 ms.
        Assert.AreEqual(2500, video.VideoDurationMilisec);
        Assert.AreEqual(new FileInfo(mp4).Length, video.VideoFileByteLength);
        Assert.AreEqual(BreakFast.IO.File.ImageFormat.JPG, BreakFast.IO.File.GetImageFormat(video.VideoThumbnailBytes));
        Assert.AreEqual(new Rect(0, 0, 64, 48), video.VideoThumbnailSprite.rect);
        // The 64×48 video is wider than tall, so loading it directly must report it as expanded.
        Assert.IsTrue(Wait(BreakFast.IO.File.LoadVideoAsync(mp4)).IsExpand, "a wide video's ratio is lost");
    }

    [Test]
    public void MissingVideoFileIsFlaggedOnThePageAndInStatistics()
    {
        var mp4 = Mp4(1, 32, 32);
        var content = ElementImage.Default(ImageType.Video).Content;
        content.VideoAbsolutePath = mp4;
        var path = WriteDocument("Missing.bf", new ElementImage(content));
        // The document is saved while the file exists and opened after it is deleted, so the error
        // comes from opening, not from importing.
        File.Delete(mp4);
        Open(path);
        EventSystem.current.SetSelectedGameObject(Main.PageViewRef.GetItemComponent(0).gameObject);
        Frames(2);

        Assert.AreEqual(DocumentErrorType.VideoFileNotFound, Main.PageViewRef.SelectedItem.PageRef.Error);
        Assert.IsTrue(Main.PageViewRef.GetItemComponent(0).ErrorImageRef.gameObject.activeSelf, "the page shows no warning");
        Assert.IsTrue(Main.StatisticsInspectorControllerRef.VideoNotFoundRtfRef.gameObject.activeSelf, "the statistics show no warning");
    }

    [Test]
    public void VideoInspectorImportsPlaysSeeksAndMakesAPosterFrame()
    {
        Open(WriteDocument("VideoInspector.bf", ElementImage.Default(ImageType.Video)));
        var inspector = Select<VideoInspector>(0);
        var mp4 = Mp4(2.5, 64, 48);

        StandaloneFileBrowser.QueueAnswer(mp4);
        Click(inspector, "importVideoButton");
        Until(() => Image(0).Content.VideoAbsolutePath == mp4, "the video was not imported");
        Assert.AreEqual(2500, Image(0).Content.VideoDurationMilisec);
        Assert.AreEqual("movie.mp4", Field<TMPro.TextMeshProUGUI>(inspector, "fileNameText").text);
        var player = Field<MediaPlayer>(inspector, "videoPlayer");
        Assert.AreEqual(mp4, player.MediaPath.Path);

        Click(inspector, "playButton");
        // The first click starts playback, and the test waits until time has passed; the second
        // click pauses it.
        Until(() => player.Control.GetCurrentTime() > 0.2, "the video does not play");
        Click(inspector, "playButton");
        Assert.IsFalse(player.Control.IsPlaying());
        Field<Slider>(inspector, "slider").value = 0.8f;
        // The slider is a fraction of the duration: 0.8 × 2.5 s = 2.0 s, shown as "00:02".
        Assert.AreEqual(2.0, player.Control.GetCurrentTime(), 1e-6);
        Assert.AreEqual("00:02", Field<TMPro.TextMeshProUGUI>(inspector, "timecodeText").text);

        var thumbnail = Image(0).Content.VideoThumbnailBytes;
        Click(inspector, "generatePosterFrameButton");
        // The byte arrays are compared by reference, so any newly assigned array counts as a new
        // poster frame.
        Until(() => Image(0).Content.VideoThumbnailBytes != thumbnail, "no poster frame was made");
        // The poster frame is stored as PNG even though the thumbnail made on import was JPEG.
        Assert.AreEqual(BreakFast.IO.File.ImageFormat.PNG, BreakFast.IO.File.GetImageFormat(Image(0).Content.VideoThumbnailBytes));
        Assert.AreEqual(new Rect(0, 0, 64, 48), Image(0).Content.VideoThumbnailSprite.rect);
    }

    // ---- web video ----

    [TestCase("https://www.youtube.com/watch?v=abcdefghijk&t=10", true, false, "abcdefghijk")]
    [TestCase("https://youtu.be/abcdefghijk", true, false, "abcdefghijk")]
    [TestCase("https://youtube.com/embed/abcdefghijk", true, false, null)]
    [TestCase("https://vimeo.com/76979871", false, true, null)]
    [TestCase("https://example.com/video.mp4", false, false, null)]
    public void WebVideoUrlRules(string url, bool youtube, bool vimeo, string id)
    {
        // IsValidVideoUrl is expected to hold exactly when the URL is YouTube or Vimeo.
        Assert.AreEqual((youtube, vimeo, youtube || vimeo), (url.IsYoutubeUrl(), url.IsVimeoUrl(), url.IsValidVideoUrl()));
        if (id != null)
            Assert.AreEqual(id, url.ParseUrlToYoutubeVideoId());
    }

    [Test]
    public void WebVideoUrlDownloadsItsPosterFrame()
    {
        using (var server = new Server("img.youtube.com"))
        {
            // Only the smaller poster is served, so the first request gets a 404 and the download
            // must fall back.
            server.Files["/vi/abcdefghijk/hqdefault.jpg"] = JpegBytes(48, 36, 1);
            Open(WriteDocument("WebVideo.bf", ElementImage.Default(ImageType.WebVideo)));
            var inspector = Select<WebVideoInspector>(0);
            var url = Field<InspectorTextArea>(inspector, "urlTextArea");

            url.text = "https://youtu.be/abcdefghijk";
            // Losing focus is what submits the URL to the inspector; setting the text alone starts
            // nothing.
            url.OnFocusChanged(false);

            Until(() => Image(0).Content.VideoId == "abcdefghijk", "no poster frame was downloaded");
            // The order shows the full-resolution poster is asked for first and the smaller one
            // only after it fails.
            Assert.AreEqual(new[] { "/vi/abcdefghijk/maxresdefault.jpg", "/vi/abcdefghijk/hqdefault.jpg" }, server.Asked);
            Assert.AreEqual("https://youtu.be/abcdefghijk", Image(0).Content.VideoUrl);
            Assert.AreEqual(WebVideoService.YouTube, Image(0).Content.VideoService);
            // The JPEG from the server is stored as PNG.
            Assert.AreEqual(BreakFast.IO.File.ImageFormat.PNG, BreakFast.IO.File.GetImageFormat(Image(0).Content.VideoThumbnailBytes));
            Assert.AreEqual(new Rect(0, 0, 48, 36), Image(0).Content.VideoThumbnailSprite.rect);
            Assert.IsFalse(Field<RectTransform>(inspector, "thumbnailErrorTransform").gameObject.activeSelf);
        }
    }

    [Test]
    public void VimeoPosterFrameComesThroughOEmbed()
    {
        using (var server = new Server("vimeo.com", "i.vimeocdn.com"))
        {
            // The oEmbed reply gives both the ID and a thumbnail URL on a second mapped host,
            // which is then downloaded.
            server.Files["/api/oembed.json"] = Encoding.UTF8.GetBytes("{\"video_id\":76979871,\"thumbnail_url\":\"https://i.vimeocdn.com/video/1.jpg\"}");
            server.Files["/video/1.jpg"] = JpegBytes(40, 30, 1);

            var response = Wait(WebVideoHelper.GetVideoServiceResponse("https://vimeo.com/76979871"));

            Assert.AreEqual((WebVideoService.Vimeo, "76979871"), (response.Service, response.VideoId));
            Assert.AreEqual(BreakFast.IO.File.ImageFormat.PNG, BreakFast.IO.File.GetImageFormat(response.ThumbnailBytes));
        }
    }

    // The inspector tells why no poster frame came: nothing at the URL, not a video URL, no connection.
    [TestCase("https://www.youtube.com/watch?v=nothinghere", true, "The video could not be found at this URL.")]
    [TestCase("https://www.youtube.com/watch?list=abc", true, "This URL is not a YouTube or Vimeo video.")]
    [TestCase("https://www.youtube.com/watch?v=abcdefghijk", false, "Could not connect. Check your network connection.")]
    public void WebVideoErrorsAreShownByKind(string videoUrl, bool serverUp, string message)
    {
        using (var server = new Server("img.youtube.com"))
        {
            // Disposing early leaves the host mapped to a port where nothing listens, which
            // produces the connection error. "nothinghere" gets a 404 because no file is
            // registered for it, and a list URL has no v parameter.
            if (!serverUp)
                server.Dispose();
            Open(WriteDocument("WebVideoError.bf", ElementImage.Default(ImageType.WebVideo)));
            var inspector = Select<WebVideoInspector>(0);
            var url = Field<InspectorTextArea>(inspector, "urlTextArea");

            url.text = videoUrl;
            url.OnFocusChanged(false);

            var text = Field<TMPro.TextMeshProUGUI>(inspector, "thumbnailErrorMessageText");
            Until(() => !string.IsNullOrEmpty(text.text), "no error is shown");
            Assert.AreEqual(message, text.text);
            Assert.IsTrue(Field<RectTransform>(inspector, "thumbnailErrorTransform").gameObject.activeSelf);
            // No thumbnail is stored when the lookup fails.
            Assert.AreEqual(0, Image(0).Content.VideoThumbnailBytes.Length);
        }
    }

    [Test]
    public void WebVideoInspectorPosterFromFileExportAndOpenPage()
    {
        var content = ElementImage.Default(ImageType.WebVideo).Content;
        content.VideoUrl = "https://www.youtube.com/watch?v=abcdefghijk";
        Open(WriteDocument("WebVideoActions.bf", new ElementImage(content)));
        var inspector = Select<WebVideoInspector>(0);
        var png = Png(60, 20);

        StandaloneFileBrowser.QueueAnswer(png);
        Click(inspector, "importPosterFrameButton");
        Until(() => Image(0).Content.VideoThumbnailBytes.SequenceEqual(File.ReadAllBytes(png)), "the poster frame was not imported");
        // The 60×20 poster is wider than tall, so the element is expanded.
        Assert.IsTrue(Image(0).IsExpand);

        var saved = TempPath("poster.png");
        StandaloneFileBrowser.QueueAnswer(saved);
        Click(inspector, "exportPosterFrameButton");
        Until(() => File.Exists(saved), "nothing was saved");
        Assert.AreEqual(File.ReadAllBytes(png), File.ReadAllBytes(saved));
        Assert.AreEqual("New Slide_WebVideo_1.png", StandaloneFileBrowser.OpenedDialogs.Last().DefaultName);

        Click(inspector, "openPageButton");
        // Opening the page passes the video URL itself.
        Assert.AreEqual(content.VideoUrl, Application.OpenedUrls.Last());
    }

    // ---- the media picker ----

    static MediaSelectorDialog Picker()
    {
        MediaSelectorDialog picker = null;
        Until(() => (picker = UnityEngine.Object.FindObjectOfType<MediaSelectorDialog>()) != null, "no media picker");
        Frames(2);
        return picker;
    }

    static MediaSelectorGridItem[] Items(MediaSelectorDialog picker) =>
        picker.GetComponentsInChildren<MediaSelectorGridItem>().Where(i => i.name.EndsWith("(Clone)")).ToArray();

    [Test]
    public void PickerGivesTheCoverAnImageOfTheDocument()
    {
        var image = ElementImage.Default(ImageType.SingleImage).Content;
        image.ImageBytes = File.ReadAllBytes(Png(30, 30));
        Open(WriteDocument("Picker.bf", new ElementImage(image)));
        EventSystem.current.SetSelectedGameObject(Main.PageViewRef.GetItemComponent(0).gameObject);
        Frames(2);

        Main.CoverImageInspectorControllerRef.transform.Find("MediaSelector").GetComponent<Button>().onClick.Invoke();
        var picker = Picker();
        var items = Items(picker);
        Assert.AreEqual(3, items.Length, "the notebook's cover, the page's cover and the image");
        // Item 2 is the page's image; turning its toggle on picks it, with no separate confirm
        // button.
        items[2].GetComponent<Toggle>().isOn = true;

        Until(() => Main.PageViewRef.SelectedItem.PageRef.Content.coverImageData.SequenceEqual(image.ImageBytes), "the cover did not change");
        // The picker closes itself; Unity's overloaded null check becomes true once the dialog
        // object is destroyed.
        Until(() => picker == null, "the picker is still open");
    }

    [Test]
    public void PickerListsPresetsAndPagesTheWebList()
    {
        var media = Enumerable.Range(1, 20).Select(i => $"{{\"Path\":\"https://assets.example/img/{i}.png\",\"Thumbnail\":\"\"}}");
        using (var server = new Server("assets.example"))
        {
            server.Files["/breakfast/editor_assets/MediaSelector.json"] = Encoding.UTF8.GetBytes("{\"Media\":[" + string.Join(",", media) + "]}");
            for (int i = 1; i <= 20; i++)
                server.Files[$"/img/{i}.png"] = Halves(10 + i, 10).EncodeToPNG();
            Open(WriteDocument("WebPicker.bf", ElementText.Default()));
            var task = AppDialog.ShowMediaSelectorDialogAsync(MediaSelectorDialog.MediaType.Image);
            var picker = Picker();
            var tabs = Field<Toggle[]>(picker, "tabToggle");
            var pager = Field<MediaSelectorPager>(picker, "MediaSelectorPager");
            try
            {
                // Tab 2 shows four presets with images.
                tabs[2].isOn = true;
                Until(() => Items(picker).Count(i => Field<Image>(i, "Image").sprite != null) == 4, "the presets are not shown");

                tabs[3].isOn = true;
                // The web list holds 20 entries and shows 16 per page, so the second page holds 4.
                Until(() => Items(picker).Count(i => Field<Image>(i, "Image").sprite != null) == 16, "the first page of the web list is not shown");
                Field<Button>(pager, "NextButton").onClick.Invoke();
                Until(() => Items(picker).Length == 4 && Items(picker).All(i => Field<Image>(i, "Image").sprite != null), "the second page is not shown");
                // On page 2, item 2 is entry 16 + 3 = 19, and its image is 10 + 19 = 29 pixels
                // wide.
                Assert.AreEqual(new Rect(0, 0, 29, 10), Field<Image>(Items(picker)[2], "Image").sprite.rect, "the 19th image");

                Items(picker)[2].GetComponent<Toggle>().isOn = true;
                var result = Wait(task);
                Assert.IsTrue(result.IsSelected);
                Assert.AreEqual(server.Files["/img/19.png"], result.ImageByte);
                // The page and tab last shown are returned and are also kept on AppDialog for the
                // next opening.
                Assert.AreEqual((2, 3), (result.LatestPage, result.LatestTab));
                Assert.AreEqual((2, 3), (AppDialog.MediaSelectorPage, AppDialog.MediaSelectorTab), "the picker opens where it was left");

                Until(() => picker == null, "the picker is still open");
                // The page is reset so the sound picker opens on the web list's first page of 16.
                AppDialog.MediaSelectorPage = 1;
                var soundTask = AppDialog.ShowMediaSelectorDialogAsync(MediaSelectorDialog.MediaType.Sound);
                picker = Picker();
                Until(() => Items(picker).Count(i => Field<Image>(i, "Image").sprite != null) == 16, "the sound picker does not show the web list");
                Field<Button>(picker, "CloseButton").onClick.Invoke();
                Assert.IsFalse(Wait(soundTask).IsSelected);
            }
            finally
            {
                // The remembered page and tab are static on AppDialog, so they are reset even when
                // an assertion fails, and later tests open the picker at its defaults.
                AppDialog.MediaSelectorPage = 1;
                AppDialog.MediaSelectorTab = 1;
            }
        }
    }

    // ---- compression for upload ----

    [Test]
    public void CompressionShrinksThePageImagesForUpload()
    {
        var big = ElementImage.Default(ImageType.SingleImage).Content;
        big.ImageBytes = File.ReadAllBytes(Png(480, 40));
        var small = ElementImage.Default(ImageType.SingleImage).Content;
        small.ImageBytes = File.ReadAllBytes(Png(100, 50));
        var text = ElementText.Default().Content;
        text.Common.BackgroundImageBytes = Halves(40, 300).EncodeToJPG(90);
        var video = ElementImage.Default(ImageType.Video).Content;
        video.VideoThumbnailBytes = new byte[] { 1, 2, 3 };
        Open(WriteDocument("Upload.bf", new ElementImage(big), new ElementImage(small), new ElementText(text), new ElementImage(video)));
        var elements = Editor.CurrentEditorContext.CurrentPresentation.Elements;

        // Separators sit at even indices, so the four media elements come back at 1, 3, 5 and 7.
        var compressed = Wait(new ElementCompression(elements).CompressAsync(default, 240)).ToArray();

        Assert.AreEqual(elements.Select(e => e.GetElementType()), compressed.Select(e => e.GetElementType()));
        Texture2D Decoded(byte[] bytes) => BreakFast.IO.File.LoadImageAsTexture2D(bytes);
        var bigOut = ((ElementImage)compressed[1]).Content.ImageBytes;
        // With a limit of 240, the 480×40 PNG is halved to 240×20 and stays PNG.
        Assert.AreEqual((BreakFast.IO.File.ImageFormat.PNG, 240, 20), (BreakFast.IO.File.GetImageFormat(bigOut), Decoded(bigOut).width, Decoded(bigOut).height));
        // The 100×50 image is already within the limit, so its bytes are passed through unchanged.
        Assert.AreEqual(small.ImageBytes, ((ElementImage)compressed[3]).Content.ImageBytes);
        var background = compressed[5].CommonContent.BackgroundImageBytes;
        // The 40×300 JPEG background is scaled by 240/300 = 0.8 to 32×240 and stays JPEG.
        Assert.AreEqual((BreakFast.IO.File.ImageFormat.JPG, 32, 240), (BreakFast.IO.File.GetImageFormat(background), Decoded(background).width, Decoded(background).height));
        // Thumbnail bytes that are not an image are carried over unchanged, not refused.
        Assert.AreEqual(new byte[] { 1, 2, 3 }, ((ElementImage)compressed[7]).Content.VideoThumbnailBytes);
        // Compression returns new elements; the open page's own image bytes must stay at full
        // size.
        Assert.AreEqual(big.ImageBytes, ((ElementImage)elements[1]).Content.ImageBytes, "the page keeps its own images");
    }
}

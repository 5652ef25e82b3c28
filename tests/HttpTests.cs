// The local HTTP and WebSocket server (HttpServer and its controllers) as a browser uses it, and the menu items
// that open the browser on it.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BreakFast;
using NUnit.Framework;
using UnityEngine;
using static TestKit;

public class HttpTests
{
    [TearDown]
    public void Close() => CloseAll();

    /// <summary>
    /// One blank 16×12 PNG, encoded once for every test.
    /// </summary>
    static readonly byte[] Png = new Texture2D(16, 12).EncodeToPNG();

    // A video file as small as its header reader takes: moov/mvhd (2 s), then 16 bytes of data 124..139.
    static byte[] Mp4()
    {
        var bytes = new byte[140];
        void Box(int at, int size, string type) { BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(at), size); Encoding.ASCII.GetBytes(type).CopyTo(bytes, at + 4); }
        // moov is bytes 0..115, and mvhd inside it is bytes 8..115.
        Box(0, 116, "moov");
        Box(8, 108, "mvhd");
        // Offset 28 is mvhd's timescale (1000) and offset 32 its duration (2000): 2000 / 1000 = 2
        // s.
        BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(28), 1000);
        BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(32), 2000);
        // mdat is bytes 116..139: an 8-byte header, then data at 124..139.
        Box(116, 24, "mdat");
        // Each data byte equals its own offset, so a range's bytes show where they were read from.
        for (int i = 124; i < 140; i++)
            bytes[i] = (byte)i;
        return bytes;
    }

    static ElementImage Video(string path)
        => new ElementImage(new ElementImage.ContentType { Common = Element.CommonDefault(), Type = ImageType.Video, VideoAbsolutePath = path, VideoThumbnailBytes = Png });

    // A text over a background image (or a video with that image as its poster frame); the guid is made when it loads.
    static Element TextOver(ImageType kind = ImageType.SingleImage, string videoPath = null)
    {
        var common = Element.CommonDefault();
        common.BackgroundImageBytes = Png;
        common.BackgroundContentType = kind;
        common.VideoAbsolutePath = videoPath;
        return ElementText.Default().SetCommonContent(common);
    }

    // The open page's elements that are not separators, as the server counts them.
    static List<Element> Shown() => Editor.CurrentEditorContext.CurrentPresentation.Elements.Where(e => !e.IsSeparator).ToList();

    static HttpResponseMessage Send(HttpMethod method, string path, string range = null, string body = null)
    {
        // A full URL is sent as it is, so a test can reach the server through another address.
        // Other paths go through Url.
        var request = new HttpRequestMessage(method, path.StartsWith("http") ? path : Url(path));
        if (range != null)
            request.Headers.Add("Range", range);
        if (body != null)
            request.Content = new StringContent(body);
        return Await(Http.SendAsync(request));
    }

    static string Text(HttpResponseMessage response) => Await(response.Content.ReadAsStringAsync());

    static byte[] Bytes(HttpResponseMessage response) => Await(response.Content.ReadAsByteArrayAsync());

    static void Wait(Task task)
    {
        Until(() => task.IsCompleted, "no answer");
        // GetResult rethrows a failed task's exception here instead of leaving it unobserved.
        task.GetAwaiter().GetResult();
    }

    // A browser's WebSocket on the server: what it sends, and what it is sent.
    sealed class Socket : IDisposable
    {
        readonly ClientWebSocket client = new ClientWebSocket();
        readonly List<string> received = new List<string>();

        public Socket()
        {
            Wait(client.ConnectAsync(new Uri($"ws://127.0.0.1:{HttpServer.Instance.websocketPort}/"), CancellationToken.None));
            // The receive loop runs off the main thread, so received is locked by both sides. Each
            // ReceiveAsync result is one entry, so only messages sent in one frame of up to 4096
            // bytes match whole.
            Task.Run(async () =>
            {
                var buffer = new byte[4096];
                while (client.State == WebSocketState.Open)
                {
                    var result = await client.ReceiveAsync(buffer, CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close)
                        break;
                    lock (received)
                        received.Add(Encoding.UTF8.GetString(buffer, 0, result.Count));
                }
            });
        }

        public void Send(string json) => Wait(client.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Text, true, CancellationToken.None));

        public void Expect(string message)
        {
            Until(() => { lock (received) return received.Contains(message); }, "no " + message);
        }

        public void Forget()
        {
            // Three frames let messages already due arrive before the clear. Expect then matches
            // only what comes after.
            Frames(3);
            lock (received)
                received.Clear();
        }

        public void Dispose()
        {
            // Sending the close lets the receive loop see Close and end before the client is
            // disposed.
            Wait(client.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", CancellationToken.None));
            client.Dispose();
        }
    }

    [Test]
    public void StatusWelcomeAndConfigAnswer()
    {
        Assert.AreEqual("Ready", Get("/status"));
        StringAssert.Contains("Welcome to Breakfast", Get("/welcome"));
        var config = JsonUtility.FromJson<HttpConfigController.Config>(Get("/config"));
        Assert.AreEqual(HttpServer.Instance.httpPort, config.httpPort);
        Assert.AreEqual(HttpServer.Instance.websocketPort, config.websocketPort);
    }

    [Test]
    public void RequestThroughAnotherLocalAddressIsRefused()
    {
        var response = Send(HttpMethod.Get, $"http://127.0.0.2:{HttpServer.Instance.httpPort}/status");
        Assert.AreEqual(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.AreEqual("BAD Request", Text(response));
    }

    [Test]
    public void UnknownPathIsABadRequest()
    {
        // The server answers every refused request with 500, not 400 or 404.
        Assert.AreEqual(HttpStatusCode.InternalServerError, Send(HttpMethod.Get, "/nothing").StatusCode);
    }

    [Test]
    public void LaunchOpensOnlyTheBfPathsItIsSent()
    {
        var notes = TempPath("notes.txt");
        System.IO.File.WriteAllText(notes, "not a document");
        var path = WriteDocument("Launch.bf", ElementText.Default());
        var loading = new List<string>();
        // Each document load logs this line, so the list counts what the launch opened.
        Application.LogCallback log = (message, stack, type) => { if (message.Contains("Start LoadingAsync")) loading.Add(message); };
        Application.logMessageReceived += log;
        try
        {
            // The paths go in a JSON array sent as the form field "json". notes.txt is listed
            // first and must not load.
            var json = "{\"path\":[\"" + notes + "\",\"" + path + "\"]}";
            var response = Await(Http.PostAsync(Url("/launch"), new FormUrlEncodedContent(new Dictionary<string, string> { ["json"] = json })));
            Assert.AreEqual("Request OK", Text(response));
            Until(() => Main.CurrentDocumentContext?.FilePath == path, "the document did not open");
        }
        finally
        {
            Application.logMessageReceived -= log;
        }
        CollectionAssert.AreEqual(new[] { "[MainController.OpenFromAsync] Start LoadingAsync: " + path }, loading);
    }

    [Test]
    public void LicensesPageIsServed()
    {
        var page = Get("/licenses/");
        StringAssert.Contains("Newtonsoft.Json", page);
        Assert.AreEqual(page, Get("/licenses/index.html"));
        // A missing file under /licenses/ is a 500 like any other refusal.
        Assert.AreEqual(HttpStatusCode.InternalServerError, Send(HttpMethod.Get, "/licenses/missing.html").StatusCode);
    }

    [Test]
    public void PreviewJsonIsTheSelectedPageOrAnEmptyOne()
    {
        Open(WriteDocument("Json.bf", ElementText.Default(), ElementImage.LoadAsStandardImageFromBytes(Png)));
        var page = JsonUtility.FromJson<PageJson>(Get("/preview/json"));
        var selected = Main.PageViewRef.SelectedItem.PageRef.Content;
        Assert.AreEqual(selected.guid, page.DocumentId);
        Assert.AreEqual(selected.title, page.PageTitle);
        Assert.AreEqual(Main.NotebookViewRef.SelectedItem.NotebookRef.Content.title, page.NotebookTitle);
        CollectionAssert.AreEqual(Editor.CurrentEditorContext.CurrentPresentation.Elements.Select(e => (int)e.GetElementType()), page.Elements.Select(e => e.Type));

        // With no page selected, the JSON has an empty DocumentId and no elements.
        Main.PageViewRef.Deselect(Main.PageViewRef.SelectedIndex);
        var empty = JsonUtility.FromJson<PageJson>(Get("/preview/json"));
        Assert.AreEqual("", empty.DocumentId);
        Assert.AreEqual(0, empty.Elements.Length);
    }

    [Test]
    public void PreviewJsonCarriesTitlesWithQuotes()
    {
        Open(WriteDocument("Json.bf", ElementText.Default()));
        // The quotes must come out escaped. Newtonsoft parses strictly, so unescaped quotes make
        // the parse throw.
        Main.NotebookViewRef.GetItemComponent(0).TextAreaRef.OnTextEditDone.Invoke("Book \"one\"");
        Main.PageViewRef.GetItemComponent(0).TextAreaRef.OnTextEditDone.Invoke("Say \"hi\"");

        var page = Newtonsoft.Json.Linq.JObject.Parse(Get("/preview/json"));

        Assert.AreEqual(("Book \"one\"", "Say \"hi\""), ((string)page["NotebookTitle"], (string)page["PageTitle"]));
    }

    [Serializable]
    class PageJson
    {
        public string DocumentId;
        public string NotebookTitle;
        public string PageTitle;
        public ElementJson[] Elements;
    }

    [Serializable]
    class ElementJson
    {
        public int Type;
    }

    [Test]
    public void PreviewImageAnswersTheImageThumbnailOrBackgroundOfItsGuid()
    {
        Open(WriteDocument("Images.bf", ElementImage.LoadAsStandardImageFromBytes(Png), Video(TempPath("clip.mp4")), TextOver()));
        var shown = Shown();
        var image = (ElementImage)shown[0];
        var video = (ElementImage)shown[1];

        CollectionAssert.AreEqual(image.Content.ImageBytes, Bytes(Send(HttpMethod.Get, $"/preview/img/{image.Content.ImageGuid}.png")));
        // A video answers with its thumbnail under a .jpg name. The extra "x" folder in the path
        // does not matter.
        CollectionAssert.AreEqual(video.Content.VideoThumbnailBytes, Bytes(Send(HttpMethod.Get, $"/preview/img/x/{video.Content.ImageGuid}.jpg")));
        // The guid is sent upper-cased, so the lookup ignores case.
        CollectionAssert.AreEqual(Png, Bytes(Send(HttpMethod.Get, $"/preview/img/{shown[2].CommonContent.BackgroundImageGuid.ToUpper()}.png")));
    }

    [TestCase("/preview/img/{0}.gif")]
    [TestCase("/preview/img/00000000000000000000000000000000.png")]
    [TestCase("/preview/movie/{0}.webm")]
    public void PreviewMediaRefusesOtherKindsAndUnknownGuids(string path)
    {
        Open(WriteDocument("Refused.bf", ElementImage.LoadAsStandardImageFromBytes(Png)));
        var guid = ((ElementImage)Shown()[0]).Content.ImageGuid;
        Assert.AreEqual(HttpStatusCode.InternalServerError, Send(HttpMethod.Get, string.Format(path, guid)).StatusCode);
    }

    [Test]
    public void PreviewMovieStreamsTheVideoAndItsRanges()
    {
        var file = TempPath("clip.mp4");
        System.IO.File.WriteAllBytes(file, Mp4());
        Open(WriteDocument("Movie.bf", Video(file)));
        var guid = ((ElementImage)Shown()[0]).Content.ImageGuid;

        var whole = Send(HttpMethod.Get, $"/preview/movie/{guid}.mp4");
        Assert.AreEqual(HttpStatusCode.OK, whole.StatusCode);
        CollectionAssert.AreEqual(Mp4(), Bytes(whole));

        // The range is bytes 124..127 inclusive: 4 bytes of the 140. No extension is needed on the
        // path.
        var part = Send(HttpMethod.Get, $"/preview/movie/{guid}", "bytes=124-127");
        Assert.AreEqual(HttpStatusCode.PartialContent, part.StatusCode);
        Assert.AreEqual("bytes 124-127/140", part.Content.Headers.ContentRange.ToString());
        CollectionAssert.AreEqual(new byte[] { 124, 125, 126, 127 }, Bytes(part));

        // An open-ended range runs to the end: bytes 138 and 139.
        var tail = Send(HttpMethod.Get, $"/preview/movie/{guid}.mp4", "bytes=138-");
        CollectionAssert.AreEqual(new byte[] { 138, 139 }, Bytes(tail));
    }

    [Test]
    public void PreviewMovieOfAMissingFileIsABadRequest()
    {
        Open(WriteDocument("Gone.bf", Video(TempPath("gone.mp4"))));
        var guid = ((ElementImage)Shown()[0]).Content.ImageGuid;

        Assert.AreEqual(HttpStatusCode.InternalServerError, Send(HttpMethod.Get, $"/preview/movie/{guid}.mp4").StatusCode);
        // A missing file is refused with or without a range.
        Assert.AreEqual(HttpStatusCode.InternalServerError, Send(HttpMethod.Get, $"/preview/movie/{guid}", "bytes=0-3").StatusCode);
    }

    [Test]
    public void PreviewMovieStreamsATextBackgroundVideo()
    {
        var file = TempPath("background.mp4");
        System.IO.File.WriteAllBytes(file, Mp4());
        Open(WriteDocument("Background.bf", TextOver(ImageType.Video, file)));
        // A text over a video has its background guid serve the video file, not the poster image.
        var guid = Shown()[0].CommonContent.BackgroundImageGuid;

        var part = Send(HttpMethod.Get, $"/preview/movie/{guid}.mp4", "bytes=0-3");
        Assert.AreEqual(HttpStatusCode.PartialContent, part.StatusCode);
        CollectionAssert.AreEqual(Mp4().Take(4), Bytes(part));
    }

    [Test]
    public void PreviewServesTheViewer()
    {
        var viewer = Get("/preview/");
        StringAssert.Contains("/preview/json", viewer);
        // The speaker notes path serves the same viewer page.
        Assert.AreEqual(viewer, Get("/preview/speaker-notes/"));
        Assert.AreEqual(viewer, Get("/preview/index.html"));
        Assert.AreEqual(HttpStatusCode.InternalServerError, Send(HttpMethod.Get, "/preview/missing.js").StatusCode);
    }

    [TestCase("full")]
    [TestCase("page")]
    public void PrintFillsThePrintTemplate(string mode)
    {
        Open(WriteDocument("Print.bf", ElementImage.LoadAsStandardImageFromBytes(Png)));

        var html = Get($"/print/{mode}/");
        // The title is page | folder | Breakfast, from the new document's default names.
        StringAssert.Contains("<title>New Slide | New Folder | Breakfast</title>", html);
        StringAssert.Contains("var printData = {\"mode\":\"" + mode + "\"};", html);
        StringAssert.Contains("\"ImageBytesBase64\":\"" + Convert.ToBase64String(Png) + "\"", html);
        // Every template placeholder must be filled.
        Assert.IsFalse(html.Contains("{{"), "a placeholder is left");
    }

    // A client finds the open document's id in /config.
    static string PresentationPath(int n) => $"/presentation/{JsonUtility.FromJson<HttpConfigController.Config>(Get("/config")).documentId}/New%20Folder/New%20Slide/{n}";

    [Test]
    public void PresentationAnswersTheNthElementAndSetsItsPresenterTextUndoably()
    {
        Open(WriteDocument("Presentation.bf", ElementText.Default(), ElementImage.LoadAsStandardImageFromBytes(Png)));
        var image = (ElementImage)Shown()[1];
        Assert.AreEqual(JsonUtility.ToJson(image), Get(PresentationPath(1)));

        var response = Send(HttpMethod.Post, PresentationPath(1), body: "{\"presenterText\":\"Say hello\"}");
        Assert.AreEqual("Element updated successfully.", Text(response));
        Assert.AreEqual("Say hello", Shown()[1].CommonContent.PresenterText);

        Editor.CurrentEditorContext.Undo();
        // One undo takes the POST back, so the POST made a single commit.
        Assert.AreEqual("", Shown()[1].CommonContent.PresenterText);
    }

    [TestCase("/presentation/nobody/New%20Folder/New%20Slide/0", "Document not found.")]
    [TestCase("{0}/Other/New%20Slide/0", "Notebook not found.")]
    [TestCase("{0}/New%20Folder/Other/0", "Page not found.")]
    public void PresentationAnswersErrorsWith500(string path, string message)
    {
        Open(WriteDocument("Errors.bf", ElementText.Default()));
        // Format fills {0} with the document's path. The first case has no {0} and is left
        // unchanged.
        var response = Send(HttpMethod.Get, string.Format(path, "/presentation/" + Main.CurrentDocumentContext.Id));
        Assert.AreEqual(HttpStatusCode.InternalServerError, response.StatusCode);
        Assert.AreEqual("Error processing request: " + message, Text(response));
    }

    [Test]
    public void PresentationIgnoresAnEmptyPresenterText()
    {
        Open(WriteDocument("Empty.bf", ElementText.Default()));
        var before = Editor.CurrentEditorContext.CurrentPresentation;
        Assert.AreEqual("Presenter text is empty.", Text(Send(HttpMethod.Post, PresentationPath(0), body: "{\"presenterText\":\"\"}")));
        // The same presentation object means nothing was committed.
        Assert.AreSame(before, Editor.CurrentEditorContext.CurrentPresentation);
    }

    [Test]
    public void WebSocketSaysReloadAfterAnEdit()
    {
        Open(WriteDocument("Reload.bf", ElementText.Default()));
        using var socket = new Socket();
        // Messages caused by opening are cleared first, so only the edit's reload counts.
        socket.Forget();
        Main.OnThemeSelected(ThemeType.FlatYellow);
        socket.Expect("{\"message\":\"reload\"}");
    }

    [Test]
    public void WebSocketSaysFocusWhenTheSelectionMoves()
    {
        Open(WriteDocument("Focus.bf", ElementText.Default(), ElementText.Default()));
        using var socket = new Socket();
        // Components include the separators: sep, element, sep, element, sep. Index 1 is the first
        // element and index 3 the second.
        Editor.SelectComponent(Editor.CurrentEditorContext.Components[1]);
        socket.Forget();
        Editor.SelectComponent(Editor.CurrentEditorContext.Components[3]);
        // element_id counts elements from 1, so Components[3] is "2".
        socket.Expect("{\"message\":\"focus\",\"element_id\":\"2\"}");
    }

    [Test]
    public void WebSocketAnswersRequestCurrentElementIdWithFocus()
    {
        Open(WriteDocument("Request.bf", ElementText.Default(), ElementText.Default(), ElementText.Default()));
        using var socket = new Socket();
        // Components[5] is the third element, so element_id "3".
        Editor.SelectComponent(Editor.CurrentEditorContext.Components[5]);
        socket.Forget();
        socket.Send("{\"message\":\"requestCurrentElementId\"}");
        socket.Expect("{\"message\":\"focus\",\"element_id\":\"3\"}");
    }

    [Test]
    public void WebSocketUpdatePresenterTextEditsTheSelectedPageUndoably()
    {
        Open(WriteDocument("Notes.bf", ElementText.Default(), ElementText.Default()));
        var guid = Main.PageViewRef.SelectedItem.PageRef.Content.guid;
        using var socket = new Socket();

        // A guid that is not the selected page's is ignored. The messages are handled in order, so
        // once "Kept" is set, "Lost" has already been dropped.
        socket.Send("{\"message\":\"updatePresenterText\",\"guid\":\"other\",\"elementCursor\":1,\"presenterText\":\"Lost\"}");
        // elementCursor counts from 0: 1 is the second element, Shown()[1].
        socket.Send("{\"message\":\"updatePresenterText\",\"guid\":\"" + guid + "\",\"elementCursor\":1,\"presenterText\":\"Kept\"}");
        Until(() => Shown()[1].CommonContent.PresenterText == "Kept", "the presenter text was not set");
        Assert.AreEqual("", Shown()[0].CommonContent.PresenterText);

        Editor.CurrentEditorContext.Undo();
        Assert.AreEqual("", Shown()[1].CommonContent.PresenterText);
    }

    [Test]
    public void ViewMenuPlayAndPrintOpenTheBrowser()
    {
        Open(WriteDocument("Menu.bf", ElementText.Default()));
        var menu = UnityEngine.Object.FindObjectOfType<MenuBarCreator>();
        var port = HttpServer.Instance.httpPort;

        menu.RunMenu.OnClick();
        Assert.AreEqual($"http://127.0.0.1:{port}/preview/", Application.OpenedUrls.Last());
        menu.PrintMenu.ChildMenu.Items[0].OnClick();
        Assert.AreEqual($"http://127.0.0.1:{port}/print/full/", Application.OpenedUrls.Last());
        menu.PrintMenu.ChildMenu.Items[1].OnClick();
        Assert.AreEqual($"http://127.0.0.1:{port}/print/page/", Application.OpenedUrls.Last());
        // The opened URL is served by the running server.
        Assert.AreEqual(HttpStatusCode.OK, Send(HttpMethod.Get, new Uri(Application.OpenedUrls.Last()).PathAndQuery).StatusCode);
    }
}

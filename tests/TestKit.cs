// What the tests share: the running program (started once per run by EngineSetUp), frames, HTTP to its
// server, and documents written with the program's own serializer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using BreakFast;
using BreakFast.IO;
using NanoPlist;
using NUnit.Framework;
using UnityEngine;

public static class TestKit
{
    /// <summary>
    /// One client is shared by every test in the run.
    /// </summary>
    public static readonly HttpClient Http = new HttpClient();

    public static MainController Main => UnityEngine.Object.FindObjectOfType<MainController>();

    public static BreakFastEditor Editor => Main.BreakFastEditorRef;

    public static void Frames(int count = 1) => EngineLoop.RunFrames(count);

    // Runs frames until the condition holds; fails the test when it does not within the time.
    public static void Until(Func<bool> condition, string what, double seconds = 20)
    {
        Assert.IsTrue(EngineLoop.RunUntil(condition, seconds), what);
    }

    // Waits for a task while the program runs its frames (its answers come from the main thread).
    public static T Await<T>(Task<T> task)
    {
        // Result is read only once the task has completed, so the main thread never blocks. A
        // failed request throws from Result.
        Until(() => task.IsCompleted, "no answer");
        return task.Result;
    }

    public static string Url(string path) => $"http://127.0.0.1:{HttpServer.Instance.httpPort}{path}";

    public static string Get(string path) => Await(Http.GetStringAsync(Url(path)));

    public static string TempPath(string name)
    {
        // Each call makes its own folder, named by 32 hex digits, so two tests can use the same
        // file name.
        var dir = Path.Combine(EngineSetUp.DataDir, "files", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return Path.Combine(dir, name);
    }

    // A document of one page holding the given elements, written as the program saves.
    public static string WriteDocument(string name, params Element[] elements)
    {
        var document = new Document();
        var context = document.Notebooks[0].Content.pages[0].Content.EditorContextRef;
        // The page keeps its own elements, and each given element is followed by a separator. Two
        // given elements add four.
        var all = context.CurrentPresentation.Elements.Concat(elements.SelectMany(e => new Element[] { e, new ElementSeparator() })).ToList();
        context.CurrentPresentation = new Presentation(new Presentation.ContentType { Theme = ThemeType.FlatYellow, Elements = all.AsReadOnly() });
        var path = TempPath(name);
        System.IO.File.WriteAllBytes(path, Plist.WriteObjectBinary(DocumentSerialization.PackDocument(document)));
        return path;
    }

    // Opens a document as the program does and waits until it is the current one with its page shown.
    public static DocumentContext Open(string path)
    {
        Main.OpenFrom(path);
        // The null-conditional check covers the moment while opening when there is no current
        // document.
        Until(() => Main.CurrentDocumentContext?.FilePath == path, "the document did not open");
        // These frames let the page views be built before the caller uses them.
        Frames(3);
        return Main.CurrentDocumentContext;
    }

    // Closes every open document without asking, so the next test starts from the home screen.
    public static void CloseAll()
    {
        // ToList copies the tabs, since ForceClose changes the collection during the loop.
        foreach (var tab in Main.DocumentController.DocumentComponents.ToList())
            Main.DocumentController.ForceClose(tab.Context);
        Frames(3);
    }
}

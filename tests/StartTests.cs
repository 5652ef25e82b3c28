using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using BreakFast;
using BreakFast.IO;
using NanoPlist;
using NUnit.Framework;
using UnityEngine;

public class StartTests
{
    static readonly HttpClient client = new HttpClient();

    static string Url(string path) => $"http://127.0.0.1:{HttpServer.Instance.httpPort}{path}";

    static T Await<T>(System.Threading.Tasks.Task<T> task)
    {
        Assert.IsTrue(EngineLoop.RunUntil(() => task.IsCompleted, 20), "no answer");
        return task.Result;
    }

    [Test]
    public void ProgramIsUp()
    {
        Assert.AreEqual("Ready", Await(client.GetStringAsync(Url("/status"))));
    }

    [Test]
    public void LaunchedDocumentBecomesCurrentWithItsPageShown()
    {
        var document = new Document();
        var context = document.Notebooks[0].Content.pages[0].Content.EditorContextRef;
        var elements = context.CurrentPresentation.Elements.Concat(new Element[] { ElementText.Default(), new ElementSeparator() }).ToList();
        var page = new Presentation(new Presentation.ContentType { Theme = ThemeType.FlatYellow, Elements = elements.AsReadOnly() });
        document.Notebooks[0].Content.pages[0].Content.EditorContextRef.CurrentPresentation = page;
        var path = Path.Combine(EngineSetUp.DataDir, "Launched.bf");
        System.IO.File.WriteAllBytes(path, Plist.WriteObjectBinary(DocumentSerialization.PackDocument(document)));

        var body = new FormUrlEncodedContent(new Dictionary<string, string> { ["json"] = "{\"path\":[\"" + path + "\"]}" });
        Assert.AreEqual("Request OK", Await(Await(client.PostAsync(Url("/launch"), body)).Content.ReadAsStringAsync()));

        var main = Object.FindObjectOfType<MainController>();
        Assert.IsTrue(EngineLoop.RunUntil(() => main.CurrentDocumentContext?.FilePath == path, 20), "the document did not open");
        Assert.IsTrue(EngineLoop.RunUntil(() => main.BreakFastEditorRef.ContentRef.GetComponentsInChildren<ElementCompornent>().Length == elements.Count, 20),
            "the page's elements have no views");
    }
}

/*
 * Checks that the running program's local HTTP server reports it is ready, and that a document
 * path posted to its launch endpoint opens that document, makes it current and gives the elements
 * of its selected page their views.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using BreakFast;
using NUnit.Framework;
using static TestKit;

public class StartTests
{
    [TearDown]
    public void Close() => CloseAll();

    [Test]
    public void ProgramIsUp()
    {
        Assert.AreEqual("Ready", Get("/status"));
    }

    [Test]
    public void LaunchedDocumentBecomesCurrentWithItsPageShown()
    {
        var path = WriteDocument("Launched.bf", ElementText.Default());

        // The launch request is a form whose json field holds an object with a path array, here of
        // one file.
        var body = new FormUrlEncodedContent(new Dictionary<string, string> { ["json"] = "{\"path\":[\"" + path + "\"]}" });
        Assert.AreEqual("Request OK", Await(Await(Http.PostAsync(Url("/launch"), body)).Content.ReadAsStringAsync()));

        Until(() => Main.CurrentDocumentContext?.FilePath == path, "the document did not open");
        Until(() => Main.PageViewRef.SelectedItem != null, "no page is selected");
        var shown = Main.PageViewRef.SelectedItem.PageRef.Content.EditorContextRef.CurrentPresentation.Elements.Count;
        Until(() => Editor.ContentRef.GetComponentsInChildren<ElementCompornent>().Length == shown, "the page's elements have no views");
    }
}

/*
 * Serves the /presentation/ endpoint: GET returns one presentation element as JSON, and POST
 * replaces that element's presenter text. Both resolve the URL path, laid out as document ID,
 * escaped notebook title, escaped page title and element index. FindEditorContext turns that path
 * into an editor context, and Find then picks an element from it, counting only non-separator
 * elements. Any thrown exception, including lookup and parse failures, ends in a 500 response
 * carrying the exception message.
 */
using System;
using System.Net;
using BreakFast;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;

public class HttpPresentationController : HttpBaseController
{
    /// <summary>
    /// Resolves the editor context first, then takes the element at the fourth segment's index
    /// among non-separator elements, so "doc/nb/pg/2" yields the third non-separator element. An
    /// index past the end throws from ElementAt instead of returning null.
    /// </summary>
    private Element Find(string path)
    {
        var editorContext = FindEditorContext(path);
        if (editorContext == null)
        {
            throw new Exception("Editor context not found.");
        }
        var segments = path.Split('/');
        if (segments.Length < 4)
        {
            throw new Exception("Invalid path format.");
        }
        // A non-numeric segment throws FormatException here, which the request handler turns into
        // a 500.
        var elementId = int.Parse(segments[3]);
        // Find the element by its ID.
        return editorContext.CurrentPresentation.Elements.Where(e => !e.IsSeparator).ElementAt(elementId);
    }

    /// <summary>
    /// Walks document components, then notebooks, then pages, taking the first exact ID or title
    /// match at each level and throwing a distinct message when a level has no match. Titles are
    /// percent-decoded because they arrive escaped in the URL path.
    /// </summary>
    private EditorContext FindEditorContext(string path)
    {
        var segments = path.Split('/');
        if (segments.Length < 4)
        {
            throw new Exception("Invalid path format.");
        }
        var documentID = segments[0];
        var notebookTitle = Uri.UnescapeDataString(segments[1]);
        var pageTitle = Uri.UnescapeDataString(segments[2]);
        // The parsed value is discarded, but parsing here makes a malformed element segment throw
        // before any lookup is done.
        int.Parse(segments[3]);
        var component = MainController
            .DocumentController
            .DocumentComponents
            .FirstOrDefault(d => d.Context.Id == documentID);
        if (component == null)
        {
            throw new Exception("Document not found.");
        }
        var notebook = component
            .Context
            .CurrentDocument
            .Notebooks.FirstOrDefault(n => n.Content.title == notebookTitle);
        if (notebook == null)
        {
            throw new Exception("Notebook not found.");
        }
        var page = notebook
            .Content
            .pages
            .FirstOrDefault(p => p.Content.title == pageTitle);
        if (page == null)
        {
            throw new Exception("Page not found.");
        }
        // Find the editor context by its path.
        return page.Content.EditorContextRef;
    }

    public override async UniTaskVoid ProcessRequestAsync(HttpListenerContext context)
    {
        // Removing the prefix leaves a path such as "doc/nb/pg/0", which both lookup methods split
        // on '/'.
        var url = context.Request.Url.AbsolutePath.Replace("/presentation/", "");
        var method = context.Request.HttpMethod.ToUpper();

        try
        {
            if (method == "GET")
            {
                var element = Find(url);
                if (element == null)
                {
                    HttpServerHelper.ResponseString(context, "Element not found.");
                    return;
                }
                // Convert the element to JSON and respond.
                var jsonResponse = JsonUtility.ToJson(element);
                HttpServerHelper.ResponseString(context, jsonResponse);
            }
            else if (method == "POST")
            {
                var documentID = url.Split('/')[0];
                var editorContext = FindEditorContext(url);
                if (editorContext == null)
                {
                    HttpServerHelper.ResponseString(context, "Editor context not found.");
                    return;
                }

                // The body is read as a JSON object, and a missing presenterText key throws
                // KeyNotFoundException, which ends in the 500 response below.
                var json = System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, object>>(context.Request.InputStream);
                UnityEngine.Debug.Log(json.Select(kv => $"{kv.Key}: {kv.Value}").Aggregate((a, b) => $"{a}, {b}"));
                var presenterText = json["presenterText"].ToString();
                UnityEngine.Debug.Log("Presenter text: " + presenterText);

                if (string.IsNullOrEmpty(presenterText))
                {
                    HttpServerHelper.ResponseString(context, "Presenter text is empty.");
                    return;
                }

                // Request the target element.                
                var targetElement = Find(url);
                if (targetElement == null)
                {
                    HttpServerHelper.ResponseString(context, "Target element not found.");
                    return;
                }

                // The common content is changed and passed through SetCommonContent, which returns
                // the replacement element handed to Edit.
                var common = targetElement.CommonContent;
                common.PresenterText = presenterText;
                var after = targetElement.SetCommonContent(common);

                // Edit needs the position in the full element list, separators included, and this
                // can differ from the URL index, which skipped them.
                var targetIndex = editorContext.CurrentPresentation.Elements.ReferenceIndexOf(targetElement);

                editorContext.Edit(targetIndex, after);

                // The editor's element references are refreshed after the edit so they point at
                // the replaced element.
                MainController.BreakFastEditorRef.UpdateElementRefs();
                HttpServerHelper.ResponseString(context, "Element updated successfully.");
            }
            else
            {
                throw new Exception($"Unsupported HTTP method: {method}");
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            HttpServerHelper.ResponseString(context, $"Error processing request: {e.Message}", 500);

        }
    }

}

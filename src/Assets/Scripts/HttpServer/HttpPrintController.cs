/*
 * Builds a printable HTML page for the currently selected page from the Export/Print text
 * resource. The handler moves to the main thread and serializes the page's presentation, with
 * images embedded, into the template's JSON placeholder. It then fills in the title and a
 * print-mode object. Errors, including no selected page or notebook, log the exception and send a
 * bad request.
 */
using System;
using System.Net;
using UnityEngine;
using UnityEngine.Networking;
using System.Text.RegularExpressions;
using BreakFast;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;

public class HttpPrintController : HttpBaseController
{
    /// <summary>
    /// The synchronous entry point does nothing; this controller handles requests only through
    /// ProcessRequestAsync.
    /// </summary>
    public override void ProcessRequest(HttpListenerContext context)
    {
    }

    public async override UniTaskVoid ProcessRequestAsync(HttpListenerContext context)
    {
        try
        {
            if (System.Text.RegularExpressions.Regex.IsMatch(context.Request.Url.AbsoluteUri.ToLower(), @"/print/"))
            {
                // Resources.Load and the scene views are Unity APIs that must be used on the main
                // thread.
                await Cysharp.Threading.Tasks.UniTask.SwitchToMainThread();
                var notebookView = MainController.NotebookViewRef;
                var pageView = MainController.PageViewRef;
                var selectedPageElem = pageView.SelectedItem.PageRef;
                var selectedPage = selectedPageElem.Content;
                var template = (TextAsset)Resources.Load("Export/Print");

                //プリントに利用するため、JSONを作成する。
                var template_string = template.text;
                var currentDocumentId = MainController.CurrentDocumentContext.Id;
                var notebook = notebookView.SelectedItem.NotebookRef;

                var currentBreakFastTheme = selectedPageElem.Content.EditorContextRef.CurrentPresentation.Theme;
                var presentation = selectedPageElem.Content.EditorContextRef.CurrentPresentation;
                var page = selectedPageElem;
                // Unlike the preview JSON, the first argument here is the document ID rather than
                // the page GUID.
                var jsonSerializer = new JsonSerializer(
                    currentDocumentId,
                    currentBreakFastTheme,
                    notebook.Content.title,
                    page.Content.title,
                    page.Content.screenMode,
                    page.Content.screenWidth,
                    presentation.Elements
                );
                template_string = template_string.Replace("{{JSON_DATA}}", jsonSerializer.Serialize(JsonSerializationOptions.EmbedImage));

                var printData = new Dictionary<string, object>();
                // Only the exact local paths /print/full/ and /print/page/ set a mode, and any
                // other /print/ path leaves printData empty, which serializes as {}.
                switch (context.Request.Url.LocalPath)
                {
                    case "/print/full/":
                        printData["mode"] = "full";
                        break;
                    case "/print/page/":
                        printData["mode"] = "page";
                        break;
                }

                // The title joins page and notebook titles, for example "Intro | Chapter 1 |
                // Breakfast".
                var replaced = template_string
                    .Replace("{{TITLE}}", selectedPage.title + " | " + notebook.Content.title + " | Breakfast")
                    .Replace("{{PRINT_DATA}}", System.Text.Json.JsonSerializer.Serialize(printData));
                HttpServerHelper.ResponseString(context, replaced);
            }
            else
            {
                Debug.LogError("[HttpPrintController] ResponseBadRequest");
                HttpServerHelper.ResponseBadRequest(context);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
            HttpServerHelper.ResponseBadRequest(context);
        }
    }
}

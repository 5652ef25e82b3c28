/*
 * Handles a launch request by opening the document paths it carries. The body is read and answered
 * with 200 at once, and parsing and opening are posted to the main thread. Errors there are logged
 * and never reach the client.
 */
using System.IO;
using System.Net;
using UnityEngine;
using System;
using System.Linq;

public class HttpLaunchController : HttpBaseController
{
    [System.Serializable]
    class Path
    {
        public string[] path;
    }

    public override void ProcessRequest(HttpListenerContext context)
    {

        var reader = new StreamReader(context.Request.InputStream);
        var text = reader.ReadToEnd();
        HttpServerHelper.ResponseString(context, "Request OK", 200);
        MainThread.Post(_ => {
            try
            {
                // Prefixing a dummy URL lets the query decoder split the form-encoded body. A json
                // field such as {"path":["a.bf","b.txt"]} opens only a.bf, because paths that do
                // not end in .bf are dropped.
                var query = HttpServerHelper.DecodeQueryParameters(new Uri("http://localhost/?" + text));
                foreach (var pair in query)
                {
                    Debug.Log(pair.Key + " / " + pair.Value);
                    if (pair.Key == "json")
                    {
                        var result = JsonUtility.FromJson<Path>(Uri.UnescapeDataString(pair.Value));
                        var documentPaths = result.path.Where(f => f.EndsWith(".bf")).ToList();
                        
                        MainController.OpenFrom(documentPaths, false);
                    }

                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }, null);
    }

    /// <summary>
    /// Overridden to run the synchronous handler, so the base class's forwarding never applies.
    /// </summary>
    public override Cysharp.Threading.Tasks.UniTaskVoid ProcessRequestAsync(HttpListenerContext context)
    {
        ProcessRequest(context);
        return default;
    }
}

/*
 * Serves license files from StreamingAssets for URLs that contain /licenses/, and answers any
 * other URL with a bad request.
 */
using System.Net;
using System.Text.RegularExpressions;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class HttpLicensesController : HttpBaseController
{
    public override void ProcessRequest(HttpListenerContext context)
    {
        ProcessRequestAsync(context);
    }

    public override async UniTaskVoid ProcessRequestAsync(HttpListenerContext context)
    {
        // The whole URL is lowercased, so matching ignores case. Only the folder segment is
        // restored to /Licenses/ and the rest stays lowercase: .../LICENSES/Foo.txt becomes
        // .../Licenses/foo.txt.
        var path = context.Request.Url.AbsoluteUri.ToLower();
        if(Regex.IsMatch(path, "/licenses/")){
            HttpServerHelper.ResponseStreamingAssets(context, path.Replace("/licenses/", "/Licenses/"));
        }
        else
        {
            Debug.LogError("[HttpLicensesController] ResponseBadRequest");
            HttpServerHelper.ResponseBadRequest(context);
        }
    }
}

/*
 * Answers every request with status 200 and the HTML text "Ready".
 */
using UnityEngine;

public class HttpStatusController : HttpBaseController
{
    public override void ProcessRequest(System.Net.HttpListenerContext context)
    {
        HttpServerHelper.ResponseString(context, "Ready");
    }
}

/*
 * Answers every request with a fixed yellow welcome page as HTML, with status 200.
 */
using UnityEngine;

public class HttpWelcomeController : HttpBaseController
{
    public override void ProcessRequest(System.Net.HttpListenerContext context)
    {
        HttpServerHelper.ResponseString(context, "<!DOCTYPE html><html lang='ja'><head><meta charset='utf-8'><title>breakfast</title><style>body{background-color:#FDDA45;}</style></head><body><h1>Welcome to Breakfast !!</h1></body></html>");
    }
}

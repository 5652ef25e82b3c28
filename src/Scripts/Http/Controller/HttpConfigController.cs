/*
 * Answers a request with JSON holding the server's HTTP and WebSocket ports and the open
 * document's id.
 */
using System.Net;
using Cysharp.Threading.Tasks;
using UnityEngine;

public class HttpConfigController : HttpBaseController
{
    [System.Serializable]
    public class Config
    {
        public int httpPort;
        public int websocketPort;
        public string documentId;
    }

    public override void ProcessRequest(HttpListenerContext context)
    {
        ProcessRequestAsync(context);
    }

    public override async UniTaskVoid ProcessRequestAsync(HttpListenerContext context)
    {
        // documentId is null when no document context is current.
        var json = JsonUtility.ToJson(new Config { httpPort = HttpServer.Instance.httpPort, websocketPort = HttpServer.Instance.websocketPort, documentId = MainController.CurrentDocumentContext?.Id });
        HttpServerHelper.ResponseString(context, json, 200);
    }
}

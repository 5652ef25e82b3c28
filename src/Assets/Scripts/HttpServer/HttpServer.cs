/*
 * Hosts the local HTTP listener and WebSocket server used by the preview, print and presentation
 * endpoints. Awake stores the singleton and the MainController, then starts both servers. The HTTP
 * loop accepts requests, checks that they target the loopback host on the configured port, and
 * hands each one to every route whose Path pattern matches RawUrl by creating the controller type
 * named in that route. Ports persist in PlayerPrefs; if startup fails, a random port from 10000 to
 * 54999 is saved and startup is retried. The WebSocket side passes cursor and presenter-text
 * messages into the editor and broadcasts reload and focus messages.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Text.RegularExpressions;
using UnityEngine;
using System.IO;
using UnityEngine.Networking;
using BreakFast;
using UnityEngine.Video;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using WebSocketSharp.Server;
using WebSocketSharp;

public class HttpServer : MonoBehaviour
{
    public const string kHttpServerPort = "HttpServerPort";
    public const string kWebSocketServerPort = "WebSocketServerPort";

    public static HttpServer Instance; // Singleton.
    public string ipAddress = "127.0.0.1";
    public int httpPort = 50000;
    public int websocketPort = 50001;
    HttpListener httpListener;
    WebSocketServer webSocketServer;
    public HttpRooter[] Rooter;
    SynchronizationContext _mainThread;
    static MainController _refMainController;

    private void Awake()
    {
        Instance = this;
        _refMainController = GameObject.Find("/MainController").GetComponent<MainController>();
        // The start methods are not awaited, and StartWebServer returns at its first pending
        // accept, so _mainThread is normally captured before any request reaches a controller.
        StartWebServer();
        StartWebSocketServer();
        _mainThread = SynchronizationContext.Current;
    }

    public async Task StartWebSocketServer()
    {
        try
        {
            // A stored port takes precedence over the inspector value; otherwise the current value
            // is stored so later runs reuse it.
            if (PlayerPrefs.HasKey(kWebSocketServerPort))
            {
                websocketPort = PlayerPrefs.GetInt(kWebSocketServerPort);
            }
            else
            {
                PlayerPrefs.SetInt(kWebSocketServerPort, websocketPort);
            }

            Debug.Log($"[WebSocket] Open websocket server: {websocketPort}");

            // The WebSocket server binds to the loopback address only, without TLS.
            webSocketServer = new WebSocketServer(IPAddress.Loopback, websocketPort, false);

            webSocketServer.AddWebSocketService<Echo>("/");
            webSocketServer.Start();
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
            await UniTask.Delay(200);
            // Random.Range with integers excludes the upper bound, so the new port lies between
            // 10000 and 54999.
            websocketPort = UnityEngine.Random.Range(10000, 55000);
            webSocketServer = null;
            PlayerPrefs.SetInt(kWebSocketServerPort, websocketPort);
            StartWebSocketServer();
        }
    }

    public void StopWebSocketServer()
    {
        webSocketServer.Stop();
        webSocketServer = null;
    }

    public class Echo : WebSocketBehavior
    {
        public Echo()
        {
            IgnoreExtensions = true;
            OriginValidator = IsLocalOrigin;
        }

        private static bool IsLocalOrigin(string origin)
        {
            if (string.IsNullOrEmpty(origin))
            {
                return true;
            }
            return Uri.TryCreate(origin, UriKind.Absolute, out var uri) && uri.IsLoopback;
        }


        protected override void OnMessage(MessageEventArgs e)
        {
            // Each message is first parsed only for its message field and reparsed into the fuller
            // type when needed. Unrecognized messages are ignored.
            var message = JsonUtility.FromJson<ClientMessage>(e.Data).message;
            switch (message)
            {
                case "requestCurrentElementId":
                    // The editor call is deferred through a UniTask yield, so it runs from Unity's
                    // player loop rather than directly inside the socket callback.
                    Algorithm.RunAfterUniTaskYield(() =>
                    {
                        GameObject.Find("BreakFastEditor").GetComponent<BreakFastEditor>().SetPreviewCursor();
                    });
                    break;
                case "updatePresenterText":
                    var responsePresenterText = JsonUtility.FromJson<ClientMessagePresenterText>(e.Data);
                    EditPresenterText(responsePresenterText.guid, responsePresenterText.presenterText, responsePresenterText.elementCursor).Forget();
                    break;
            }
        }

        [Serializable]
        class ClientMessage
        {
            public string message = string.Empty;
        }

        [Serializable]
        class ClientMessagePresenterText
        {
            public string message = string.Empty;
            public string guid = string.Empty;
            public int elementCursor;
            public string presenterText = string.Empty;
        }
    }

    /// <summary>
    /// Applies presenter text from a client only when the page selected in the editor has the given
    /// GUID. The cursor indexes non-separator elements, and the edit is applied at that element's
    /// position in the full list. An out-of-range cursor makes the list indexer throw, which is
    /// logged.
    /// </summary>
    static async UniTaskVoid EditPresenterText(string guid, string presenterText, int elementCursor)
    {
        try
        {
            // The yield moves the rest of the work onto Unity's player loop before any scene
            // objects are read.
            await UniTask.Yield();
            var breakFastEditor = _refMainController.BreakFastEditorRef;
            var pageView = _refMainController.PageViewRef;
            var page = pageView.SelectedItem.PageRef;
            if (page.Content.guid != guid) //This Page not selected
            {
                Debug.LogError($"[HttpServer.Echo] Page with guid {guid} not found in current context.");
                return;
            }
            var editorContext = page.Content.EditorContextRef;
            var currentPresentation = editorContext.CurrentPresentation;

            var targetElement = currentPresentation
                .Elements
                .Where(e => !e.IsSeparator)
                .ToList()[elementCursor];

            var common = targetElement.CommonContent;
            common.PresenterText = presenterText;
            var after = targetElement.SetCommonContent(common);

            var targetIndex = currentPresentation.Elements.ReferenceIndexOf(targetElement);

            editorContext.Edit(targetIndex, after, true);

            breakFastEditor.UpdateElementRefs();
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }

    }

    public async UniTask StartWebServer()
    {
        try
        {

            if (PlayerPrefs.HasKey(kHttpServerPort))
            {
                httpPort = PlayerPrefs.GetInt(kHttpServerPort);
            }
            else
            {
                PlayerPrefs.SetInt(kHttpServerPort, httpPort);
            }

            Debug.Log($"[HttpServer] Open http server: {httpPort}");
            httpListener = new HttpListener();
            httpListener.Prefixes.Add($"http://*:{httpPort}/");
            httpListener.Start();

            // The accept loop runs until the listener is stopped; stopping it makes the pending
            // accept throw into the outer catch.
            while (httpListener.IsListening)
            {
                HttpListenerContext context = await httpListener.GetContextAsync();

                var isFoundPath = false;

                try
                {


                    if (!context.Request.UserHostAddress.Equals($"{ipAddress}:{httpPort}") || !context.Request.Url.IsLoopback)
                    {
                        throw new System.Security.SecurityException("Access Denied Host:" + context.Request.UserHostAddress);
                    }

                    // Every route is tested, so each matching route with a resolvable type starts
                    // its own controller on the same request.
                    foreach (var rooter in Rooter)
                    {
                        if (System.Text.RegularExpressions.Regex.IsMatch(context.Request.RawUrl, rooter.Path))
                        {
                            // Type.GetType receives the bare type name from the route, for example
                            // "HttpPreviewController", which must resolve from this assembly.
                            Type t = Type.GetType(rooter.Neme);
                            if (t != null)
                            {
                                isFoundPath = true;
                                var controller = (HttpBaseController)Activator.CreateInstance(t);
                                controller.Initialize(_refMainController, _mainThread);
                                // The call is not awaited: the controller runs on its own while
                                // the loop returns to accept the next request.
                                controller.ProcessRequestAsync(context);
                            }
                        }
                    }

                    if (!isFoundPath)
                    {
                        HttpServerHelper.ResponseBadRequest(context);
                        Debug.LogError("[HttpServer] Not Found Path:" + context.Request.RawUrl);
                    }

                }
                catch (Exception ex)
                {
                    Debug.LogError(ex.ToString());

                    HttpServerHelper.ResponseBadRequest(context);
                }
            }
        }
        catch (Exception ex)
        {
            // Once StopWebServer has cleared the listener, the failed accept is treated as
            // shutdown and no restart is tried.
            if (httpListener == null)
            {
                return;
            }
            Debug.LogException(ex);
            await UniTask.Delay(200);
            httpPort = UnityEngine.Random.Range(10000, 55000);
            httpListener = null;
            PlayerPrefs.SetInt(kHttpServerPort, httpPort);
            StartWebServer();
        }
    }

    public void StopWebServer()
    {
        httpListener.Stop();
        httpListener = null;
    }

    void OnDestroy()
    {
        StopWebSocketServer();
        StopWebServer();
    }

    public void BroadcastReload()
    {
        webSocketServer.WebSocketServices["/"].Sessions.Broadcast("{\"message\":\"reload\"}");
    }

    public void BroadcastFocus(int elementId)
    {
        // The ID is sent as a JSON string, for example {"message":"focus","element_id":"3"}.
        var text = "{\"message\":\"focus\",\"element_id\":\"" + elementId.ToString() + "\"}";
        webSocketServer.WebSocketServices["/"].Sessions.Broadcast(text);
    }

    public void ShowExternalBrowser()
    {
        Application.OpenURL($"http://127.0.0.1:{httpPort}/preview/");
    }

    public void ShowExternalPrintBrowser(string mode)
    {
        Application.OpenURL($"http://127.0.0.1:{httpPort}/print/{mode}/");
    }
}

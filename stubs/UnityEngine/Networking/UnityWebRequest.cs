// Stand-in for UnityEngine.Networking.UnityWebRequest and UnityWebRequestAsyncOperation: real HTTP over one
// shared HttpClient (the URL first goes through HostMap.Resolve), file:// URLs read from disk. The request
// runs on the thread pool; its result is filled in and the operation marked done on the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }

        internal void Finish() => SetDone();
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";

        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError,
            DataProcessingError
        }

        // What the background part found; applied on the main thread.
        sealed class Outcome
        {
            public Result Result;
            public string Error;
            public long ResponseCode;
            public Dictionary<string, string> Headers;
            public byte[] Body;
        }

        static readonly HttpClient s_Client = new HttpClient(new SocketsHttpHandler { UseCookies = false })
        {
            Timeout = System.Threading.Timeout.InfiniteTimeSpan
        };

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_ResponseHeaders;
        UnityWebRequestAsyncOperation m_Operation;
        CancellationTokenSource m_Cancel;
        readonly object m_Lock = new object();

        public UnityWebRequest(string url)
        {
            this.url = url;
        }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url;
            this.method = method;
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public string url { get; set; }

        public string method { get; set; } = kHttpVerbGET;

        // Seconds; 0 means no limit.
        public int timeout { get; set; }

        public UploadHandler uploadHandler { get; set; }

        public DownloadHandler downloadHandler { get; set; }

        public bool isDone { get; private set; }

        public Result result { get; private set; } = Result.InProgress;

        public string error { get; private set; }

        public long responseCode { get; private set; }

        /// <summary>
        /// This is set only once the request completes, from the whole body read in one go, so it
        /// stays 0 while the download runs; Unity's count grows as data arrives.
        /// </summary>
        public ulong downloadedBytes { get; private set; }

        public bool isNetworkError => result == Result.ConnectionError;

        public bool isHttpError => result == Result.ProtocolError;

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        public static UnityWebRequest Get(Uri uri)
        {
            return new UnityWebRequest(uri.AbsoluteUri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        }

        /// <summary>
        /// Neither the name nor the value is checked in this stub; Unity throws an
        /// ArgumentException for a null or empty name or a null value.
        /// </summary>
        public void SetRequestHeader(string name, string value)
        {
            if (m_Operation != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot modify headers");
            m_RequestHeaders[name] = value;
        }

        public string GetResponseHeader(string name)
        {
            if (m_ResponseHeaders != null && m_ResponseHeaders.TryGetValue(name, out var value))
                return value;
            return null;
        }

        public Dictionary<string, string> GetResponseHeaders() => m_ResponseHeaders;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Operation != null)
                throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Cancel = new CancellationTokenSource();
            if (timeout > 0)
                m_Cancel.CancelAfter(TimeSpan.FromSeconds(timeout));

            var context = EngineLoop.Context;
            var target = HostMap.Resolve(url);
            var verb = string.IsNullOrEmpty(method) ? kHttpVerbGET : method;
            var headers = new Dictionary<string, string>(m_RequestHeaders, StringComparer.OrdinalIgnoreCase);
            var body = uploadHandler?.data;
            var contentType = uploadHandler?.contentType;
            var token = m_Cancel.Token;

            Task.Run(async () =>
            {
                var outcome = await Run(target, verb, headers, body, contentType, token).ConfigureAwait(false);
                if (context != null)
                    context.Post(_ => Complete(outcome), null);
                else
                    Complete(outcome);
            });
            return m_Operation;
        }

        static async Task<Outcome> Run(string target, string verb, Dictionary<string, string> headers, byte[] body,
            string contentType, CancellationToken token)
        {
            if (Uri.TryCreate(target, UriKind.Absolute, out var uri) && uri.IsFile)
                return ReadFile(uri.LocalPath);
            if (uri == null || (uri.Scheme != "http" && uri.Scheme != "https"))
            {
                if (!Uri.TryCreate("http://" + target, UriKind.Absolute, out uri))
                    return new Outcome { Result = Result.ConnectionError, Error = "Cannot resolve destination host" };
            }

            try
            {
                using (var message = new HttpRequestMessage(new HttpMethod(verb), uri))
                {
                    if (body != null)
                    {
                        message.Content = new ByteArrayContent(body);
                        headers.TryGetValue("Content-Type", out var headerType);
                        message.Content.Headers.TryAddWithoutValidation("Content-Type",
                            headerType ?? contentType ?? "application/octet-stream");
                    }
                    foreach (var pair in headers)
                    {
                        if (string.Equals(pair.Key, "Content-Type", StringComparison.OrdinalIgnoreCase))
                            continue;
                        if (!message.Headers.TryAddWithoutValidation(pair.Key, pair.Value))
                            message.Content?.Headers.TryAddWithoutValidation(pair.Key, pair.Value);
                    }

                    using (var response = await s_Client.SendAsync(message, token).ConfigureAwait(false))
                    {
                        var bytes = await response.Content.ReadAsByteArrayAsync(token).ConfigureAwait(false);
                        var responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var h in response.Headers.Concat(response.Content.Headers))
                            responseHeaders[h.Key] = string.Join(", ", h.Value);
                        int code = (int)response.StatusCode;
                        var outcome = new Outcome
                        {
                            ResponseCode = code,
                            Headers = responseHeaders,
                            Body = bytes,
                            Result = Result.Success
                        };
                        if (code >= 400)
                        {
                            outcome.Result = Result.ProtocolError;
                            outcome.Error = $"HTTP/{response.Version.Major}.{response.Version.Minor} {code} {response.ReasonPhrase}";
                        }
                        return outcome;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                return new Outcome { Result = Result.ConnectionError, Error = "Request timeout" };
            }
            catch (HttpRequestException e)
            {
                var socket = e.InnerException as SocketException;
                bool unresolved = socket != null && (socket.SocketErrorCode == SocketError.HostNotFound ||
                                                     socket.SocketErrorCode == SocketError.NoData ||
                                                     socket.SocketErrorCode == SocketError.TryAgain);
                return new Outcome
                {
                    Result = Result.ConnectionError,
                    Error = unresolved ? "Cannot resolve destination host" : "Cannot connect to destination host"
                };
            }
            catch (Exception e)
            {
                return new Outcome { Result = Result.ConnectionError, Error = e.Message };
            }
        }

        static Outcome ReadFile(string path)
        {
            try
            {
                var bytes = File.ReadAllBytes(path);
                return new Outcome { Result = Result.Success, ResponseCode = 200, Body = bytes };
            }
            catch (Exception)
            {
                return new Outcome { Result = Result.ConnectionError, Error = "Cannot connect to destination host" };
            }
        }

        // On the main thread: fills in the result, lets the download handler take the body, marks done.
        void Complete(Outcome outcome)
        {
            lock (m_Lock)
            {
                if (isDone) return;
                responseCode = outcome.ResponseCode;
                m_ResponseHeaders = outcome.Headers;
                downloadedBytes = (ulong)(outcome.Body?.Length ?? 0);
                result = outcome.Result;
                error = outcome.Error;
                if (outcome.Body != null && downloadHandler != null)
                {
                    var failure = downloadHandler.Receive(outcome.Body, result == Result.Success);
                    if (failure != null && result == Result.Success)
                    {
                        result = Result.DataProcessingError;
                        error = failure;
                    }
                }
                isDone = true;
            }
            m_Operation.Finish();
        }

        public void Abort()
        {
            if (m_Operation == null || isDone) return;
            m_Cancel?.Cancel();
            Complete(new Outcome { Result = Result.ConnectionError, Error = "Request aborted" });
        }

        public void Dispose()
        {
            Abort();
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }
    }
}

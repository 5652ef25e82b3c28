// Stand-in for UniTask's UnityWebRequest support (Cysharp.Threading.Tasks): `await request.SendWebRequest()`
// (and `.WithCancellation(token)`) gives the UnityWebRequest, or throws UnityWebRequestException when the
// request ended in a connection, protocol or data processing error. Cancelling aborts the request.
using System;
using System.Threading;
using UnityEngine.Networking;

namespace Cysharp.Threading.Tasks
{
    public class UnityWebRequestException : Exception
    {
        string m_Message;

        public UnityWebRequestException(UnityWebRequest unityWebRequest)
        {
            UnityWebRequest = unityWebRequest;
            Result = unityWebRequest.result;
            Error = unityWebRequest.error;
            ResponseCode = unityWebRequest.responseCode;
            if (unityWebRequest.downloadHandler is DownloadHandlerBuffer buffer)
                Text = buffer.text;
        }

        public UnityWebRequest UnityWebRequest { get; }

        public UnityWebRequest.Result Result { get; }

        public string Error { get; }

        public string Text { get; }

        public long ResponseCode { get; }

        public override string Message
        {
            get
            {
                if (m_Message == null)
                    m_Message = string.IsNullOrWhiteSpace(Text) ? Error : Error + Environment.NewLine + Text;
                return m_Message;
            }
        }
    }

    public static partial class UnityAsyncExtensions
    {
        public static UniTask<UnityWebRequest>.Awaiter GetAwaiter(this UnityWebRequestAsyncOperation asyncOperation)
        {
            return Await(asyncOperation, default).GetAwaiter();
        }

        public static UniTask<UnityWebRequest> WithCancellation(this UnityWebRequestAsyncOperation asyncOperation, CancellationToken cancellationToken)
        {
            return Await(asyncOperation, cancellationToken);
        }

        static bool IsError(UnityWebRequest request)
        {
            var result = request.result;
            return result == UnityWebRequest.Result.ConnectionError ||
                   result == UnityWebRequest.Result.ProtocolError ||
                   result == UnityWebRequest.Result.DataProcessingError;
        }

        static UniTask<UnityWebRequest> Await(UnityWebRequestAsyncOperation asyncOperation, CancellationToken cancellationToken)
        {
            var source = new UniTaskCompletionSource<UnityWebRequest>();
            var request = asyncOperation.webRequest;
            if (cancellationToken.IsCancellationRequested)
            {
                source.TrySetCanceled(cancellationToken);
                return source.Task;
            }
            CancellationTokenRegistration registration = default;
            if (cancellationToken.CanBeCanceled)
            {
                registration = cancellationToken.Register(() =>
                {
                    source.TrySetCanceled(cancellationToken);
                    request.Abort();
                });
            }
            asyncOperation.completed += _ =>
            {
                registration.Dispose();
                if (IsError(request))
                    source.TrySetException(new UnityWebRequestException(request));
                else
                    source.TrySetResult(request);
            };
            return source.Task;
        }
    }
}

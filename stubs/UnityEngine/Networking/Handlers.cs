// Stand-in for UnityEngine.Networking's upload and download handlers (DownloadHandler, DownloadHandlerBuffer,
// DownloadHandlerTexture, UploadHandler, UploadHandlerRaw) and UnityWebRequestTexture. A texture download is
// decoded with Texture2D.LoadImage on the main thread when the request completes.
using System;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        byte[] m_Data;

        public byte[] data => GetData();

        public string text => GetText();

        protected virtual byte[] GetData() => m_Data;

        protected virtual string GetText()
        {
            var bytes = GetData();
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        // Takes the received body; returns an error text when the data cannot be processed.
        internal string Receive(byte[] body, bool success)
        {
            m_Data = body;
            return Process(body, success);
        }

        internal virtual string Process(byte[] body, bool success) => null;

        public virtual void Dispose()
        {
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;

        public DownloadHandlerTexture()
        {
        }

        /// <summary>
        /// The readable argument is ignored in this stub; in Unity it sets whether the downloaded
        /// texture stays readable by scripts.
        /// </summary>
        public DownloadHandlerTexture(bool readable)
        {
        }

        public Texture2D texture => m_Texture;

        internal override string Process(byte[] body, bool success)
        {
            if (!success) return null;
            var tex = new Texture2D(2, 2);
            if (!tex.LoadImage(body))
            {
                Object.DestroyImmediate(tex);
                return "Failed to decode texture";
            }
            m_Texture = tex;
            return null;
        }

        public static Texture2D GetContent(UnityWebRequest www)
        {
            if (!(www.downloadHandler is DownloadHandlerTexture handler))
                throw new InvalidOperationException("The UnityWebRequest has no DownloadHandlerTexture");
            return handler.texture;
        }
    }

    public class UploadHandler : IDisposable
    {
        protected byte[] m_Data;

        public byte[] data => m_Data;

        public string contentType { get; set; }

        public virtual void Dispose()
        {
        }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data)
        {
            m_Data = data;
        }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => GetTexture(uri, false);

        public static UnityWebRequest GetTexture(Uri uri) => GetTexture(uri.AbsoluteUri, false);

        public static UnityWebRequest GetTexture(Uri uri, bool nonReadable) => GetTexture(uri.AbsoluteUri, nonReadable);

        public static UnityWebRequest GetTexture(string uri, bool nonReadable)
        {
            return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null);
        }
    }
}

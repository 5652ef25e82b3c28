/*
 * Writes responses for an embedded HttpListener server: fixed text or HTML, PNG bytes, MP4 files
 * sent whole or by byte range, and files under StreamingAssets. Each responder sets the status,
 * headers and Content-Length, writes the body and then closes the response, so a context is
 * finished after one call. File bodies are streamed in chunks of 1,000,000 bytes, and a missing
 * file falls back to ResponseBadRequest. DecodeQueryParameters is an extension on Uri for reading
 * query strings.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using UnityEngine;
using Cysharp.Threading.Tasks;


public static class HttpServerHelper
{
    public static void ResponseBadRequest(HttpListenerContext context)
    {
        var res = context.Response;
        byte[] buffer = System.Text.Encoding.UTF8.GetBytes("BAD Request");

        // Every error reply uses this fixed plain body with status 500, and turning KeepAlive off
        // closes the connection after it.
        res.StatusCode = 500;
        res.KeepAlive = false;
        res.ContentLength64 = buffer.Length;
        res.AddHeader("Cache-Control", "no-cache");
        res.AddHeader("Access-Control-Allow-Origin", "*");
        res.OutputStream.Write(buffer, 0, buffer.Length);
        res.Close();
    }

    public static void ResponseString(HttpListenerContext context, string text, int statusCode = 200)
    {
        var res = context.Response;
        var buffer = System.Text.Encoding.UTF8.GetBytes(text);

        res.StatusCode = statusCode;
        res.KeepAlive = false;
        res.ContentLength64 = buffer.Length;
        res.ContentType = "text/html";
        res.AddHeader("Cache-Control", "no-cache");
        res.AddHeader("Access-Control-Allow-Origin", "*");

        res.OutputStream.Write(buffer, 0, buffer.Length);
        res.Close();
    }

    public static void ResponseImage(HttpListenerContext context, byte[] data)
    {
        var res = context.Response;
        res.StatusCode = 200;
        res.KeepAlive = false;
        res.ContentType = "image/png";
        res.AddHeader("Cache-Control", "max-age=3600;");
        // Expires is set one day ahead, in the "R" (RFC 1123) format.
        res.AddHeader("Expires", DateTime.Now.AddDays(1d).ToString("R"));
        res.AddHeader("Access-Control-Allow-Origin", "*");
        res.ContentLength64 = data.Length;
        res.OutputStream.Write(data, 0, data.Length);
        res.Close();
    }

    public async static UniTask ResponseMovie(HttpListenerContext context, string path)
    {
        var res = context.Response;
        res.StatusCode = 200;
        res.KeepAlive = false;
        res.ContentType = "video/mp4";
        res.AddHeader("Cache-Control", "max-age=3600;");
        res.AddHeader("Expires", DateTime.Now.AddDays(1d).ToString("R"));
        res.AddHeader("Access-Control-Allow-Origin", "*");
        if (File.Exists(path))
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    // Content-Length has to be set before the first write to OutputStream, because
                    // the headers are sent with that write.
                    res.ContentLength64 = fs.Length;
                    Stream output = res.OutputStream;

                    byte[] buf = new byte[1000000];
                    // Read returns 0 at end of file, which ends the loop.
                    int len = reader.Read(buf, 0, 1000000);
                    while (len > 0)
                    {
                        await output.WriteAsync(buf, 0, len);
                        len = reader.Read(buf, 0, 1000000);
                    }

                    res.Close();
                }
            }
        }
        else
        {
            ResponseBadRequest(context);
        }
    }

    /// <summary>
    /// Serves the byte range named in a Range header with status 206 and a matching Content-Range.
    /// The file size is read first so that an open-ended range can run to the last byte. For a
    /// 1000-byte file, "bytes=100-" gives byteFrom 100, byteTo 999, length 900 and the header
    /// "bytes 100-999/1000".
    /// </summary>
    public async static UniTaskVoid ResponseMovieRangeRequest(HttpListenerContext context, string path, string range)
    {
        //リクエスト全体のサイズ取得
        long fileSize = 0;
        // fileSize stays 0 when the file is missing, and the reply then goes to ResponseBadRequest
        // below.
        if (File.Exists(path))
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fileSize = fs.Length;
            }
        }

        //Headerのrange内容を取得
        //bytes=0-001などとなっているので絶対値は算出しておく
        string[] bytes = range.Split('=');
        bytes = bytes[1].Split('-');
        long byteFrom = long.Parse(bytes[0]);
        long byteTo = 0;
        if (bytes[1] == "")
        {
            byteTo = fileSize - 1;
        }
        else
        {
            byteTo = long.Parse(bytes[1]);
        }

        //実際に取得するバイト数を算出しておく
        long length = byteTo - byteFrom + 1;
        //stringでContent-Rangeを作成しておく
        string contentRange = string.Format("bytes {0}-{1}/{2}", byteFrom, byteTo, fileSize);

        var res = context.Response;
        res.StatusCode = 206;
        res.KeepAlive = false;
        res.ContentType = "video/mp4";
        res.AddHeader("Accept-Ranges", "bytes");
        res.AddHeader("Content-Range", contentRange);
        res.AddHeader("Cache-Control", "max-age=3600;");
        res.AddHeader("Expires", DateTime.Now.AddDays(1d).ToString("R"));
        res.AddHeader("Access-Control-Allow-Origin", "*");
        if (File.Exists(path))
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    res.ContentLength64 = length;
                    Stream output = res.OutputStream;

                    byte[] buf = new byte[1000000];
                    try
                    {
                        fs.Seek(byteFrom, SeekOrigin.Begin);

                        long remaining = length;
                        // Each read asks for no more than the bytes still owed, so the loop stops
                        // once remaining reaches 0 rather than at end of file; "bytes=0-1" reads
                        // exactly 2 bytes.
                        int len = reader.Read(buf, 0, (int)Math.Min(buf.Length, remaining));
                        while (len > 0)
                        {
                            await output.WriteAsync(buf, 0, len);
                            // Flushing after each chunk sends that piece to the client before the
                            // next read.
                            output.Flush();
                            remaining -= len;
                            len = reader.Read(buf, 0, (int)Math.Min(buf.Length, remaining));
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ex.GetType() != typeof(System.IO.IOException))  // ブラウザの仕様上Abortedが出るのでIOExceptionは無視する
                            Debug.LogError(ex);
                    }

                    res.Close();
                    // The reader and the stream are closed here and again by the using blocks, and
                    // disposing a stream twice is allowed.
                    reader.Close();
                    fs.Close();
                }
            }
        }
        else
        {
            ResponseBadRequest(context);
        }
    }

    /// <summary>
    /// Splits the query on '&amp;' or ';' and each pair on '=', then groups repeated keys. A value
    /// that contains '=' is joined back together, a bare key maps to "", and repeated keys have
    /// their values joined by commas: "?a=1&amp;b=x=y&amp;a=2&amp;f" gives a="1,2", b="x=y" and
    /// f="". Throws on a null uri.
    /// </summary>
    public static Dictionary<string, string> DecodeQueryParameters(this Uri uri)
    {
        if (uri == null)
            throw new ArgumentNullException("uri");

        if (uri.Query.Length == 0)
            return new Dictionary<string, string>();

        return uri.Query.TrimStart('?')
                        .Split(new[] { '&', ';' }, StringSplitOptions.RemoveEmptyEntries)
                        .Select(parameter => parameter.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries))
                        .GroupBy(parts => parts[0],
                                 parts => parts.Length > 2 ? string.Join("=", parts, 1, parts.Length - 1) :
                                          parts.Length > 1 ? parts[1] : "")
                        .ToDictionary(grouping => grouping.Key,
                                      grouping => string.Join(",", grouping));
    }
    /// <summary>
    /// Maps a request URL onto a file under StreamingAssets and streams that file back. The method
    /// is async void, so callers cannot await it.
    /// </summary>
    public static async void ResponseStreamingAssets(HttpListenerContext context, string urlString)
    {
        var res = context.Response;
        res.StatusCode = 200;
        res.KeepAlive = false;
        res.AddHeader("Cache-Control", "no-cache");
        res.AddHeader("Access-Control-Allow-Origin", "*");
        res.ContentType = "text/html";

        var url = new Uri(urlString);
        // Strips "../" and "./" and rewrites "preview/" to "Viewer/", so "/preview/app.js" maps to
        // StreamingAssets + "/Viewer/app.js".
        string filePath = url.AbsolutePath.Replace("../", "").Replace("./", "").Replace("preview/", "Viewer/");
        string absFilePath = Application.streamingAssetsPath + filePath;

        // A path ending in "/" serves that folder's index.html.
        if (absFilePath.Substring(absFilePath.Length - 1) == "/")
        {
            absFilePath = absFilePath + "index.html";
            res.ContentType = "text/html";
        }

        // The content type comes from the first pattern that matches the request path, checked in
        // this order; if none matches, it stays text/html.
        if (Regex.IsMatch(url.AbsolutePath, ".(jpg|jpeg)$"))
        {
            res.ContentType = "image/jpeg";
        }
        else if (Regex.IsMatch(url.AbsolutePath, ".png$"))
        {
            res.ContentType = "image/png";
        }
        else if (Regex.IsMatch(url.AbsolutePath, ".svg"))
        {
            res.ContentType = "image/svg+xml";
        }
        else if (Regex.IsMatch(url.AbsolutePath, ".ico"))
        {
            res.ContentType = "image/x-icon";
        }
        else if (Regex.IsMatch(url.AbsolutePath, ".js$"))
        {
            res.ContentType = "application/javascript";
        }
        else if(Regex.IsMatch(url.AbsolutePath, ".json"))
        {
            res.ContentType = "application/json";
        }

        // Both the full-path check and the existence check must pass before the file is opened.
        if (IsInsideStreamingAssets(absFilePath) && File.Exists(absFilePath))
        {
            using (FileStream fs = new FileStream(absFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (BinaryReader reader = new BinaryReader(fs))
                {
                    res.ContentLength64 = fs.Length;
                    Stream output = res.OutputStream;

                    byte[] buf = new byte[1000000];
                    int len = reader.Read(buf, 0, 1000000);
                    while (len > 0)
                    {
                        await output.WriteAsync(buf, 0, len);
                        len = reader.Read(buf, 0, 1000000);
                    }

                    res.Close();
                }
            }
        }
        else
        {
            ResponseBadRequest(context);
            Debug.LogError("[HttpServerHelper::ResponseStreamingAssets] Not Found " + absFilePath);
        }
    }

    /// <summary>
    /// Resolves both paths to absolute form and requires the file path to start with the
    /// StreamingAssets folder plus a trailing separator, which rejects a sibling folder whose name
    /// only begins the same way. Any error while resolving a path counts as outside.
    /// </summary>
    private static bool IsInsideStreamingAssets(string path)
    {
        try
        {
            string basePath = Path.GetFullPath(Application.streamingAssetsPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.Ordinal);
        }
        catch (Exception)
        {
            return false;
        }
    }
}

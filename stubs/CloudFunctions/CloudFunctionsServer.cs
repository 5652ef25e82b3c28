// Stand-in for the vendor's cloud functions, a server that cannot be had: the HTTP functions the editor
// calls under CloudConfig.Urls.Functions (editor-getUploadAccountInfo, editor-getDocumentExists,
// shortlink-create) and the Storage trigger that writes the Firestore profile document of each uploaded
// page. A local HTTP server (HttpListener) over the local cloud folder of the Firebase stand-in
// (Firebase.LocalCloud.Root, BREAKFAST_CLOUD_DIR):
//   shortlinks.json  the short links made: {"<code>": "<long URL>"}
//   storage/<bucket>/<uid>/<document id>/...   the uploads (the Storage stand-in writes them): the account's
//                    usage, and document.json's metadata (title, date, password) for the trigger's part
// Each call is a POST of JSON with "Authorization: Bearer <ID token>" (the Firebase stand-in's token):
// 401 without a valid one. Before it answers, a call writes profiles/<uid>/storage/<document id> (title,
// date, password) for the caller's uploads whose document is missing or out of date: the trigger's work.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Firebase;
using Firebase.Firestore;
using Firebase.Storage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace CloudFunctions
{
    public sealed class CloudFunctionsServer : IDisposable
    {
        // The player starts the server at the loopback URL this names (for example http://127.0.0.1:50080/).
        public const string Variable = "BREAKFAST_CLOUD_FUNCTIONS";

        const string k_DocumentFile = "document.json";
        const string k_MetadataSuffix = ".metadata.json";

        // plan_id: max_upload, max_upload_bytes, max_upload_file_bytes
        static readonly long[][] s_PlanLimits =
        {
            new long[] { 10, 500L << 20, 100L << 20 },
            new long[] { 100, 5L << 30, 1L << 30 },
            new long[] { 1000, 50L << 30, 5L << 30 },
            new long[] { 1000, 50L << 30, 5L << 30 },
        };

        static readonly object s_Lock = new object();

        // The plan of each account is the vendor's billing record: every account is Free here, unless a test
        // gives it another with SetPlan.
        static readonly Dictionary<string, JObject> s_Plans = new Dictionary<string, JObject>();

        // Stand-in only, for tests: {"plan_id": n} and optionally max_upload, max_upload_bytes,
        // max_upload_file_bytes and teams; null gives the account back its Free plan.
        public static void SetPlan(string uid, string plan)
        {
            lock (s_Plans)
            {
                if (plan == null) s_Plans.Remove(uid);
                else s_Plans[uid] = JObject.Parse(plan);
            }
        }

        readonly HttpListener m_Listener = new HttpListener();

        public CloudFunctionsServer(string baseUrl)
        {
            BaseUrl = baseUrl.TrimEnd('/') + "/";
            m_Listener.Prefixes.Add(BaseUrl);
            m_Listener.Start();
            Task.Run(ListenAsync);
        }

        public string BaseUrl { get; }

        // Starts the server when the setting names an address, and points the functions' host at it.
        public static CloudFunctionsServer StartFromSetting(string functionsHost)
        {
            string url = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(url))
                return null;
            var server = new CloudFunctionsServer(url);
            HostMap.Set(functionsHost, server.BaseUrl);
            Debug.Log("[CloudFunctions] " + functionsHost + " is answered at " + server.BaseUrl + " from " + LocalCloud.Root);
            return server;
        }

        public void Dispose()
        {
            m_Listener.Close();
        }

        async Task ListenAsync()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await m_Listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        static void Answer(HttpListenerContext context)
        {
            int status = 200;
            JObject answer;
            try
            {
                string name = context.Request.Url.AbsolutePath.TrimEnd('/');
                name = name.Substring(name.LastIndexOf('/') + 1);
                string uid = UserOf(context.Request.Headers["Authorization"]);
                string text;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    text = reader.ReadToEnd();
                JObject body = text.Length == 0 ? new JObject() : JObject.Parse(text);
                if (context.Request.HttpMethod != "POST")
                    (status, answer) = (405, Error("Use POST."));
                else if (name != "editor-getUploadAccountInfo" && name != "editor-getDocumentExists" && name != "shortlink-create")
                    (status, answer) = (404, Error("No function " + name + "."));
                else if (uid == null)
                    (status, answer) = (401, new JObject { ["result"] = false, ["error"] = "The ID token is missing, malformed or expired." });
                else
                {
                    lock (s_Lock)
                    {
                        WriteProfiles(uid);
                        if (name == "editor-getUploadAccountInfo")
                            answer = new JObject { ["result"] = true, ["data"] = Account(uid) };
                        else if (name == "editor-getDocumentExists")
                            answer = DocumentExists(uid, (string)body["document_name"]);
                        else
                            (status, answer) = ShortLink((string)body["longUrl"]);
                    }
                }
            }
            catch (JsonException e)
            {
                (status, answer) = (400, Error(e.Message));
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                (status, answer) = (500, Error(e.Message));
            }

            byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        static JObject Error(string message) => new JObject { ["error"] = message };

        // The uid of a well-formed, unexpired ID token, else null.
        static string UserOf(string authorization)
        {
            if (authorization == null || !authorization.StartsWith("Bearer ", StringComparison.Ordinal))
                return null;
            string[] parts = authorization.Substring(7).Trim().Split('.');
            if (parts.Length != 3)
                return null;
            try
            {
                string payload = parts[1].Replace('-', '+').Replace('_', '/');
                payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
                JObject claims = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
                string uid = (string)claims["user_id"] ?? (string)claims["sub"];
                long expires = (long?)claims["exp"] ?? 0;
                return string.IsNullOrEmpty(uid) || expires <= DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? null : uid;
            }
            catch (Exception e) when (e is FormatException || e is JsonException || e is ArgumentException)
            {
                return null;
            }
        }

        static string UserFolder(string uid) => Path.Combine(LocalCloud.StorageFolder, FirebaseStorage.DefaultBucket, uid);

        // The metadata of each uploaded page of the account (its document.json), by document ID.
        static Dictionary<string, JObject> Uploads(string uid)
        {
            var uploads = new Dictionary<string, JObject>();
            string folder = UserFolder(uid);
            if (!Directory.Exists(folder))
                return uploads;
            foreach (string document in Directory.GetDirectories(folder))
            {
                string metadata = Path.Combine(document, k_DocumentFile + k_MetadataSuffix);
                if (File.Exists(metadata) && File.Exists(Path.Combine(document, k_DocumentFile)))
                    uploads[Path.GetFileName(document)] = JObject.Parse(File.ReadAllText(metadata));
            }
            return uploads;
        }

        static string Custom(JObject metadata, string key) => (string)metadata["metadata"]?[key] ?? "";

        // The upload's date: the "date" its uploader set (UTC, yyyy/MM/dd HH:mm:ss), else when it was stored.
        static DateTime UploadDate(JObject metadata)
        {
            if (DateTime.TryParseExact(Custom(metadata, "date"), "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out DateTime date))
                return date;
            return DateTime.Parse((string)metadata["updated"], CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal);
        }

        // The Storage trigger's part: the profile document of each upload, as its document.json's metadata says.
        static void WriteProfiles(string uid)
        {
            CollectionReference profile = FirebaseFirestore.DefaultInstance.Collection("profiles/" + uid + "/storage");
            foreach (KeyValuePair<string, JObject> upload in Uploads(uid))
            {
                var fields = new Dictionary<string, object>
                {
                    ["title"] = Custom(upload.Value, "title"),
                    ["date"] = Timestamp.FromDateTime(UploadDate(upload.Value)),
                    ["password"] = Custom(upload.Value, "password"),
                };
                DocumentReference document = profile.Document(upload.Key);
                Dictionary<string, object> stored = document.GetSnapshotAsync().Result.ToDictionary();
                if (stored == null || fields.Any(f => !stored.TryGetValue(f.Key, out object value) || !Equals(value, f.Value)))
                    document.SetAsync(fields).Wait();
            }
        }

        static JObject Account(string uid)
        {
            JObject plan;
            lock (s_Plans)
                plan = s_Plans.TryGetValue(uid, out var set) ? set : new JObject();
            int planId = Math.Clamp((int?)plan["plan_id"] ?? 0, 0, s_PlanLimits.Length - 1);
            string folder = UserFolder(uid);
            long usedBytes = !Directory.Exists(folder) ? 0 : Directory.GetFiles(folder, "*", SearchOption.AllDirectories)
                .Where(f => !f.EndsWith(k_MetadataSuffix, StringComparison.Ordinal) && !f.EndsWith(".tmp", StringComparison.Ordinal))
                .Sum(f => new FileInfo(f).Length);
            return new JObject
            {
                ["plan_id"] = planId,
                ["uploaded"] = Uploads(uid).Count,
                ["max_upload"] = plan["max_upload"] ?? s_PlanLimits[planId][0],
                ["uploaded_bytes"] = usedBytes,
                ["max_upload_bytes"] = plan["max_upload_bytes"] ?? s_PlanLimits[planId][1],
                ["max_upload_file_bytes"] = plan["max_upload_file_bytes"] ?? s_PlanLimits[planId][2],
                ["teams"] = plan["teams"] ?? new JArray(),
            };
        }

        // The newest upload of the account with this title.
        static JObject DocumentExists(string uid, string title)
        {
            if (string.IsNullOrEmpty(title))
                return new JObject { ["result"] = false };
            KeyValuePair<string, JObject> found = Uploads(uid).Where(u => Custom(u.Value, "title") == title)
                .OrderBy(u => UploadDate(u.Value)).LastOrDefault();
            return new JObject
            {
                ["result"] = true,
                ["data"] = new JObject
                {
                    ["is_exists"] = found.Key != null,
                    ["document_id"] = found.Key ?? "",
                    ["upload_date"] = found.Key == null ? "" : Custom(found.Value, "date"),
                },
            };
        }

        // A short link on the long URL's site: the same code again for a URL shortened before.
        static (int, JObject) ShortLink(string longUrl)
        {
            if (!Uri.TryCreate(longUrl, UriKind.Absolute, out Uri uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                return (400, Error("longUrl must be an http or https URL."));
            JObject links = ReadJson("shortlinks.json");
            string code = links.Properties().FirstOrDefault(p => (string)p.Value == longUrl)?.Name;
            if (code == null)
            {
                const string letters = "abcdefghijkmnpqrstuvwxyzABCDEFGHJKLMNPQRSTUVWXYZ23456789";
                var random = new System.Random();
                do
                    code = new string(Enumerable.Range(0, 8).Select(_ => letters[random.Next(letters.Length)]).ToArray());
                while (links[code] != null);
                links[code] = longUrl;
                LocalCloud.WriteAllBytesAtomic(Path.Combine(LocalCloud.Root, "shortlinks.json"), Encoding.UTF8.GetBytes(links.ToString()));
            }
            return (200, new JObject { ["shortUrl"] = uri.GetLeftPart(UriPartial.Authority) + "/s/" + code });
        }

        static JObject ReadJson(string name)
        {
            string path = Path.Combine(LocalCloud.Root, name);
            return File.Exists(path) ? LocalCloud.ReadJson(path) : new JObject();
        }
    }
}

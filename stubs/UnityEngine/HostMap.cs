// Stand-in-only: the setting that points the fixed remote hosts the code names (update feed, web video
// thumbnails, cloud) at this machine. BREAKFAST_HOST_MAP holds "host=http://127.0.0.1:port" pairs
// separated by ';' or ','; a URL whose host is listed is sent to that address instead, keeping its
// path and query. The code's URLs stay as they are.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class HostMap
    {
        public const string Variable = "BREAKFAST_HOST_MAP";

        static readonly Dictionary<string, Uri> s_Extra = new Dictionary<string, Uri>(StringComparer.OrdinalIgnoreCase);

        // Maps a host for this process, on top of the environment variable (tests use this).
        public static void Set(string host, string baseUrl)
        {
            lock (s_Extra)
            {
                if (baseUrl == null) s_Extra.Remove(host);
                else s_Extra[host] = new Uri(baseUrl);
            }
        }

        static Uri Lookup(string host)
        {
            lock (s_Extra)
            {
                if (s_Extra.TryGetValue(host, out var extra)) return extra;
            }
            var setting = Environment.GetEnvironmentVariable(Variable);
            if (string.IsNullOrEmpty(setting)) return null;
            foreach (var pair in setting.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && string.Equals(pair.Substring(0, eq).Trim(), host, StringComparison.OrdinalIgnoreCase))
                    return new Uri(pair.Substring(eq + 1).Trim());
            }
            return null;
        }

        public static string Resolve(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || (uri.Scheme != "http" && uri.Scheme != "https"))
                return url;
            var target = Lookup(uri.Host);
            if (target == null) return url;
            var builder = new UriBuilder(uri)
            {
                Scheme = target.Scheme,
                Host = target.Host,
                Port = target.Port,
                Path = target.AbsolutePath.TrimEnd('/') + uri.AbsolutePath
            };
            return builder.Uri.ToString();
        }
    }
}

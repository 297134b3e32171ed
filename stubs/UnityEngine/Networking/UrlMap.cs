// Stand-in only (plays a hosts file): rewrites request URLs by prefix from the env var UNITY_URL_MAP,
// "https://api.example.com=http://127.0.0.1:5080/example;...", read at each request.
using System;

namespace UnityEngine.Networking
{
    internal static class UrlMap
    {
        internal static string Rewrite(string url)
        {
            string map = Environment.GetEnvironmentVariable("UNITY_URL_MAP");
            if (string.IsNullOrEmpty(map) || url == null) return url;
            foreach (string entry in map.Split(';', StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = entry.IndexOf('=');
                if (eq <= 0) continue;
                string from = entry.Substring(0, eq).Trim();
                if (url.StartsWith(from, StringComparison.OrdinalIgnoreCase)) return entry.Substring(eq + 1).Trim() + url.Substring(from.Length);
            }
            return url;
        }
    }
}

// Stand-in of the Dropbox API (part 006; `https://api.dropboxapi.com` and `https://content.dropboxapi.com` reach it through
// UNITY_URL_MAP): access tokens from a refresh token, files kept under <data>/dropbox, 401 on a missing or stale token.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StubServer
{
    static class DropboxApi
    {
        /// <summary>Entries per list_folder page: small, so that a folder of a few files takes the continue path too.</summary>
        const int PageSize = 10;
        const int TokenSeconds = 4 * 60 * 60;

        public static void Map(WebApplication app, string dataDir)
        {
            string root = Path.GetFullPath(Path.Combine(dataDir, "dropbox"));
            Directory.CreateDirectory(root);
            var secrets = new Dictionary<string, string>();  // app key -> app secret (an app is known from its first refresh)
            var tokens = new Dictionary<string, DateTime>(); // live access token -> expiry (UTC)
            var cursors = new Dictionary<string, Queue<object>>();
            object sync = new object();

            app.MapPost("/oauth2/token", async ctx =>
            {
                var form = await StubServer.Form(ctx);
                string[] client = Basic(ctx.Request.Headers.Authorization.ToString());
                Task reply;
                lock (sync)
                {
                    // Credentials are read only from a Basic header, so a request without one
                    // answers 401. Dropbox also takes client_id and client_secret as form fields.
                    // An app key seen for the first time is accepted with whatever secret it
                    // brings, and any non-empty refresh token is accepted, where Dropbox checks
                    // both.
                    if (client == null || secrets.TryGetValue(client[0], out string secret) && secret != client[1])
                        reply = Error(ctx, 401, new { error = "invalid_client", error_description = "Invalid client_id or client_secret" });
                    else if (form("grant_type") != "refresh_token" || form("refresh_token").Length == 0)
                        reply = Error(ctx, 400, new { error = "invalid_grant", error_description = "refresh token is malformed" });
                    else
                    {
                        secrets[client[0]] = client[1];
                        string token = "sl." + Guid.NewGuid().ToString("N");
                        tokens[token] = DateTime.UtcNow.AddSeconds(TokenSeconds);
                        reply = StubServer.Json(ctx, new { access_token = token, token_type = "bearer", expires_in = TokenSeconds });
                    }
                }
                await reply;
            });

            // The host's part: every access token handed out so far goes stale (as when Dropbox revokes them).
            app.MapPost("/dropbox/expire_tokens", ctx =>
            {
                lock (sync)
                {
                    int live = tokens.Count(t => t.Value > DateTime.UtcNow);
                    tokens.Clear();
                    return StubServer.Json(ctx, new { expired = live });
                }
            });

            Files(app, "/2/files/upload", tokens, sync, async ctx =>
            {
                using var body = new MemoryStream();
                await ctx.Request.Body.CopyToAsync(body);
                return () => Upload(ctx, root, body.ToArray());
            });
            Files(app, "/2/files/download", tokens, sync, ctx => Task.FromResult<Func<Task>>(() =>
            {
                string local = Local(root, Arg(ctx).GetProperty("path").GetString());
                if (local == null || !File.Exists(local)) return Conflict(ctx, Directory.Exists(local ?? "") ? "path/not_file/" : "path/not_found/");
                ctx.Response.Headers["Dropbox-API-Result"] = JsonSerializer.Serialize(Meta(root, local));
                ctx.Response.ContentType = "application/octet-stream";
                return ctx.Response.Body.WriteAsync(File.ReadAllBytes(local)).AsTask();
            }));
            Files(app, "/2/files/create_folder_v2", tokens, sync, async ctx =>
            {
                JsonElement arg = await JsonBody(ctx);
                return () =>
                {
                    string local = Local(root, arg.GetProperty("path").GetString());
                    if (local == null) return Conflict(ctx, "path/malformed_path/");
                    if (File.Exists(local) || Directory.Exists(local))
                    {
                        if (!Flag(arg, "autorename")) return Conflict(ctx, "path/conflict/folder/");
                        local = FreeName(local);
                    }
                    Directory.CreateDirectory(local);
                    return StubServer.Json(ctx, new { metadata = Meta(root, local) });
                };
            });
            Files(app, "/2/files/delete_v2", tokens, sync, async ctx =>
            {
                JsonElement arg = await JsonBody(ctx);
                return () =>
                {
                    string local = Local(root, arg.GetProperty("path").GetString());
                    if (local == null || local == root || !File.Exists(local) && !Directory.Exists(local)) return Conflict(ctx, "path_lookup/not_found/");
                    var meta = Meta(root, local);
                    if (File.Exists(local)) File.Delete(local); else Directory.Delete(local, true);
                    return StubServer.Json(ctx, new { metadata = meta });
                };
            });
            Files(app, "/2/files/list_folder", tokens, sync, async ctx =>
            {
                JsonElement arg = await JsonBody(ctx);
                return () =>
                {
                    string local = Local(root, arg.GetProperty("path").GetString());
                    if (local == null || !Directory.Exists(local)) return Conflict(ctx, File.Exists(local ?? "") ? "path/not_folder/" : "path/not_found/");
                    var option = Flag(arg, "recursive") ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                    var entries = Directory.GetFileSystemEntries(local, "*", option).OrderBy(p => p, StringComparer.Ordinal).Select(p => Meta(root, p));
                    return Page(ctx, cursors, Guid.NewGuid().ToString("N"), new Queue<object>(entries));
                };
            });
            Files(app, "/2/files/list_folder/continue", tokens, sync, async ctx =>
            {
                JsonElement arg = await JsonBody(ctx);
                string cursor = arg.GetProperty("cursor").GetString();
                return () => cursors.Remove(cursor, out var rest) ? Page(ctx, cursors, cursor, rest) : Conflict(ctx, "reset/");
            });
        }

        /// <summary>Maps a files endpoint: a stale or missing Bearer token answers 401; otherwise `read` takes in the
        /// request and hands back the answer, which runs under the store's lock.</summary>
        static void Files(WebApplication app, string path, Dictionary<string, DateTime> tokens, object sync, Func<HttpContext, Task<Func<Task>>> read)
        {
            // GET is mapped as well as POST, whereas Dropbox's API endpoints take POST only.
            app.MapMethods(path, new[] { "GET", "POST" }, async ctx =>
            {
                string auth = ctx.Request.Headers.Authorization.ToString();
                bool live;
                lock (sync) live = auth.StartsWith("Bearer ") && tokens.TryGetValue(auth.Substring(7), out DateTime expiry) && expiry > DateTime.UtcNow;
                if (!live)
                {
                    // An unknown token gets expired_access_token here too, where Dropbox reports
                    // invalid_access_token.
                    await Error(ctx, 401, new { error_summary = "expired_access_token/", error = new Dictionary<string, string> { [".tag"] = "expired_access_token" } });
                    return;
                }
                Func<Task> answer = await read(ctx);
                Task reply;
                lock (sync) reply = answer();
                await reply;
            });
        }

        static Task Upload(HttpContext ctx, string root, byte[] data)
        {
            JsonElement arg = Arg(ctx);
            string local = Local(root, arg.GetProperty("path").GetString());
            if (local == null || local == root) return Conflict(ctx, "path/malformed_path/");
            bool overwrite = arg.TryGetProperty("mode", out JsonElement mode) && mode.GetString() == "overwrite";
            bool taken = Directory.Exists(local) || File.Exists(local) && !overwrite && !File.ReadAllBytes(local).AsSpan().SequenceEqual(data);
            if (taken)
            {
                if (!Flag(arg, "autorename")) return Conflict(ctx, "path/conflict/file/");
                local = FreeName(local);
            }
            for (string dir = Path.GetDirectoryName(local); dir.Length > root.Length; dir = Path.GetDirectoryName(dir))
                if (File.Exists(dir)) return Conflict(ctx, "path/conflict/file_ancestor/");
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            File.WriteAllBytes(local, data);
            return StubServer.Json(ctx, Meta(root, local));
        }

        static Task Page(HttpContext ctx, Dictionary<string, Queue<object>> cursors, string cursor, Queue<object> rest)
        {
            var entries = new List<object>();
            while (entries.Count < PageSize && rest.Count > 0) entries.Add(rest.Dequeue());
            if (rest.Count > 0) cursors[cursor] = rest;
            // The last page has an empty cursor and its queue is dropped. Dropbox always returns a
            // cursor, which list_folder/continue can use later to fetch new changes.
            return StubServer.Json(ctx, new { entries, has_more = rest.Count > 0, cursor = rest.Count > 0 ? cursor : "" });
        }

        /// <summary>The entry as Dropbox describes it (".tag", name, path_display, path_lower, size of files).</summary>
        static Dictionary<string, object> Meta(string root, string local)
        {
            string display = "/" + Path.GetRelativePath(root, local).Replace('\\', '/');
            // The metadata has fewer fields than Dropbox gives: no id, and for files no rev,
            // client_modified, server_modified or content_hash.
            var meta = new Dictionary<string, object>
            {
                [".tag"] = Directory.Exists(local) ? "folder" : "file", ["name"] = Path.GetFileName(local),
                ["path_display"] = display, ["path_lower"] = display.ToLowerInvariant()
            };
            if (File.Exists(local)) meta["size"] = new FileInfo(local).Length;
            return meta;
        }

        /// <summary>The file of a Dropbox path ("" and "/" are the root); null for a path leaving the root.</summary>
        static string Local(string root, string path)
        {
            // Lookups follow the host file system's case rules, where Dropbox matches paths
            // case-insensitively.
            string full = Path.GetFullPath(Path.Combine(root, (path ?? "").TrimStart('/')));
            return full == root || full.StartsWith(root + Path.DirectorySeparatorChar) ? full.TrimEnd(Path.DirectorySeparatorChar) : null;
        }

        /// <summary>"name (1).ext", "name (2).ext"...: the first that is free, as Dropbox's autorename does.</summary>
        static string FreeName(string local)
        {
            string dir = Path.GetDirectoryName(local), stem = Path.GetFileNameWithoutExtension(local), ext = Path.GetExtension(local);
            for (int n = 1; ; n++)
            {
                string candidate = Path.Combine(dir, $"{stem} ({n}){ext}");
                if (!File.Exists(candidate) && !Directory.Exists(candidate)) return candidate;
            }
        }

        static string[] Basic(string header)
        {
            if (!header.StartsWith("Basic ")) return null;
            try
            {
                string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(':', 2);
                return pair.Length == 2 && pair[0].Length > 0 && pair[1].Length > 0 ? pair : null;
            }
            catch (FormatException) { return null; }
        }

        static JsonElement Arg(HttpContext ctx) => JsonDocument.Parse(ctx.Request.Headers["Dropbox-API-Arg"].ToString()).RootElement;

        static async Task<JsonElement> JsonBody(HttpContext ctx) => (await JsonDocument.ParseAsync(ctx.Request.Body)).RootElement;

        static bool Flag(JsonElement arg, string name) => arg.TryGetProperty(name, out JsonElement v) && v.ValueKind == JsonValueKind.True;

        static Task Conflict(HttpContext ctx, string summary) =>
            Error(ctx, 409, new { error_summary = summary, error = new Dictionary<string, string> { [".tag"] = summary.Split('/')[0] } });

        static Task Error(HttpContext ctx, int status, object body)
        {
            ctx.Response.StatusCode = status;
            return StubServer.Json(ctx, body);
        }
    }
}

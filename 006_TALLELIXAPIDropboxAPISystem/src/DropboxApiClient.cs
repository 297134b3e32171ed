/*
 * Wraps Dropbox HTTP endpoints as Unity coroutines that report results through success and error
 * callbacks instead of return values. A short-lived bearer token is fetched from a stored refresh
 * token plus the app key and secret, then cached with an expiry time that each file operation
 * checks first. Each operation runs the same loop: it ensures a token, builds the request with the
 * path escaped into hand-built JSON, and sends it. If the response looks like a rejected token, it
 * refreshes once and rebuilds the request. Paths pass through DropboxPath.Normalize before use,
 * and folder listings are paged by cursor and flattened into ListEntry objects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace TALLELIX.API.DropboxAPISystem
{
    public class DropboxApiClient
    {
        /// <summary>
        /// Only Overwrite is sent as "overwrite"; every other value goes out as "add".
        /// </summary>
        public enum UploadMode { Add, Overwrite }

        /// <summary>
        /// Supplies the app key, secret and refresh token; it may be null, which RefreshAccessToken
        /// reports through onError instead of throwing.
        /// </summary>
        private readonly SO_DropboxCredentials _credentials;
        /// <summary>
        /// Bearer token shared by every operation on this instance; it stays null until the first
        /// successful refresh and is replaced on each later one.
        /// </summary>
        private string _accessToken;
        /// <summary>
        /// Set only together with _accessToken, from expires_in at refresh time; HasValidToken
        /// compares against it.
        /// </summary>
        private DateTime _accessTokenExpiryUtc;

        /// <summary>
        /// RPC endpoints under this host take their arguments as a JSON request body (create,
        /// delete, list).
        /// </summary>
        private const string ApiBase = "https://api.dropboxapi.com/2";
        /// <summary>
        /// Content endpoints carry their arguments in the Dropbox-API-Arg header and the file bytes
        /// in the body.
        /// </summary>
        private const string ContentBase = "https://content.dropboxapi.com/2";

        // Refresh 60s vorher ablaufen lassen
        private const float RefreshEarlySeconds = 60f;

        /// <summary>
        /// Only stores the reference; no request is made until one of the coroutines is run.
        /// </summary>
        public DropboxApiClient(SO_DropboxCredentials credentials)
        {
            _credentials = credentials;
        }

        // ---------- Public API ----------

        public IEnumerator EnsureAccessToken(Action onSuccess, Action<string> onError)
        {
            // A cached token is reused without a request while it is more than RefreshEarlySeconds
            // from expiry; otherwise the refresh's callbacks are the ones that fire.
            if (HasValidToken())
            {
                onSuccess?.Invoke();
                yield break;
            }

            // Unity runs a yielded IEnumerator as a nested coroutine, so EnsureAccessToken ends
            // only after the refresh has finished.
            yield return RefreshAccessToken(onSuccess, onError);
        }

        /// <summary>
        /// Exchanges the refresh token for a new access token at the OAuth token endpoint, with a
        /// form body and the app key and secret as HTTP Basic credentials; on any failure the
        /// cached token and expiry keep their old values.
        /// </summary>
        public IEnumerator RefreshAccessToken(Action onSuccess, Action<string> onError)
        {
            if (_credentials == null)
            {
                onError?.Invoke("[TALLELIX/Dropbox] Missing DropboxCredentialsSO.");
                yield break;
            }

            string appKey = _credentials.AppKey;
            string appSecret = _credentials.AppSecret;
            string refreshToken = _credentials.RefreshToken;

            // All three values are required, and a whitespace-only value counts as missing.
            if (string.IsNullOrWhiteSpace(appKey) || string.IsNullOrWhiteSpace(appSecret) || string.IsNullOrWhiteSpace(refreshToken))
            {
                onError?.Invoke("[TALLELIX/Dropbox] Missing AppKey/AppSecret/RefreshToken.");
                yield break;
            }

            WWWForm form = new WWWForm();
            form.AddField("grant_type", "refresh_token");
            form.AddField("refresh_token", refreshToken);

            using (UnityWebRequest www = UnityWebRequest.Post("https://api.dropboxapi.com/oauth2/token", form))
            {
                // The key and secret are joined with a colon, UTF-8 encoded and Base64 encoded,
                // e.g. key "abc" and secret "xyz" give "abc:xyz" and then "YWJjOnh5eg==".
                string basic = Convert.ToBase64String(Encoding.UTF8.GetBytes($"{appKey}:{appSecret}"));
                www.SetRequestHeader("Authorization", $"Basic {basic}");

                yield return www.SendWebRequest();

                // Transport errors and non-success HTTP statuses both end here; the response body
                // is not added to this message.
                if (www.result != UnityWebRequest.Result.Success)
                {
                    onError?.Invoke($"[TALLELIX/Dropbox] OAuth refresh failed: {www.error}");
                    yield break;
                }

                try
                {
                    // JsonUtility fills only fields whose names match the JSON keys, so other keys
                    // in the response are ignored and a missing access_token leaves the field
                    // empty.
                    AccessTokenResponse tok = JsonUtility.FromJson<AccessTokenResponse>(www.downloadHandler.text);
                    if (tok == null || string.IsNullOrWhiteSpace(tok.access_token))
                    {
                        onError?.Invoke("[TALLELIX/Dropbox] OAuth refresh parse failed.");
                        yield break;
                    }

                    _accessToken = tok.access_token;
                    // When expires_in is zero or absent, 14400 seconds is used; with the 60-second
                    // margin, such a token counts as valid for 14340 seconds.
                    int ttl = tok.expires_in > 0 ? tok.expires_in : 4 * 60 * 60; // fallback 4h
                    _accessTokenExpiryUtc = DateTime.UtcNow.AddSeconds(ttl);
                    // Because onSuccess runs inside the try, an exception thrown by the caller's
                    // callback is caught and reported through onError as a parse exception.
                    onSuccess?.Invoke();
                }
                catch (Exception e)
                {
                    onError?.Invoke($"[TALLELIX/Dropbox] OAuth refresh parse exception: {e.Message}");
                }
            }
        }

        /// <summary>
        /// Upload a file (max ~150 MB per single call on Dropbox).
        /// Pass a full Dropbox path (e.g. "/Projects/Company/YourGame/Assets/Versions/v1.0.0.unity3d").
        /// </summary>
        public IEnumerator UploadBytes(string dropboxFullPath, byte[] data, UploadMode mode, bool autorename, bool mute, Action<float> progressCb, Action<string> onSuccessDropboxPath, Action<string> onError)
        {
            // Null and zero-length data are rejected before any token or network work.
            if (data == null || data.Length == 0)
            {
                onError?.Invoke("[TALLELIX/Dropbox] UploadBytes: data is empty.");
                yield break;
            }

            string normalizedPath = DropboxPath.Normalize(dropboxFullPath);
            // Allows at most one refresh-and-resend per call, so a token that is rejected again
            // ends in the error path instead of looping.
            bool retried = false;

            while (true)
            {
                // onError is passed through so that a refresh failure reaches the caller; that
                // caller then also gets the no-token message below.
                yield return EnsureAccessToken(null, onError);
                if (!HasValidToken())
                {
                    onError?.Invoke("[TALLELIX/Dropbox] UploadBytes: no valid access token.");
                    yield break;
                }

                // Hand-built JSON for the Dropbox-API-Arg header; backslash, quote and non-ASCII
                // characters are escaped, so the path must not contain control characters.
                string argJson = "{" +
                    "\"path\":\"" + Escape(normalizedPath) + "\"," +
                    "\"mode\":\"" + (mode == UploadMode.Overwrite ? "overwrite" : "add") + "\"," +
                    "\"autorename\":" + (autorename ? "true" : "false") + "," +
                    "\"mute\":" + (mute ? "true" : "false") + "," +
                    "\"strict_conflict\":false" +
                    "}";

                // Built by hand instead of with UnityWebRequest.Post, so the raw bytes are sent as
                // the body with the octet-stream content type.
                using (UnityWebRequest www = new UnityWebRequest($"{ContentBase}/files/upload", "POST"))
                {
                    www.uploadHandler = new UploadHandlerRaw(data);
                    www.downloadHandler = new DownloadHandlerBuffer();
                    www.SetRequestHeader("Authorization", $"Bearer {_accessToken}");
                    www.SetRequestHeader("Content-Type", "application/octet-stream");
                    www.SetRequestHeader("Dropbox-API-Arg", argJson);

                    // The operation is kept instead of yielded directly, so upload progress can be
                    // polled once per frame.
                    UnityWebRequestAsyncOperation op = www.SendWebRequest();

                    while (!op.isDone)
                    {
                        // Reports uploadProgress in the range 0 to 1 while the request is in
                        // flight; on failure the final 1 is never reported.
                        progressCb?.Invoke(www.uploadProgress);
                        yield return null;
                    }

                    // Checked before the general failure test: continue disposes this request
                    // through the using block, and the loop then rebuilds it with the refreshed
                    // token in the header.
                    if (IsTokenInvalid(www) && !retried)
                    {
                        retried = true;
                        yield return RefreshAccessToken(null, onError);
                        continue;
                    }

                    if (www.result != UnityWebRequest.Result.Success)
                    {
                        // Unlike the other operations, this message carries the HTTP status, the
                        // normalized path and the response body when there is one.
                        string body = www.downloadHandler != null ? www.downloadHandler.text : string.Empty;
                        string bodySuffix = string.IsNullOrWhiteSpace(body) ? "" : $" | {body}";
                        onError?.Invoke($"[TALLELIX/Dropbox] UploadBytes error: {www.error} (HTTP {www.responseCode}, path: {normalizedPath}){bodySuffix}");
                        yield break;
                    }

                    progressCb?.Invoke(1f);
                    onSuccessDropboxPath?.Invoke(normalizedPath);
                }

                // Reached only after a successful upload, and leaves the retry loop.
                yield break;
            }
        }

        /// <summary>
        /// The whole file is buffered in memory and handed to onSuccess as a single byte array.
        /// </summary>
        public IEnumerator DownloadBytes(string dropboxFullPath, Action<byte[]> onSuccess, Action<string> onError)
        {
            string normalizedPath = DropboxPath.Normalize(dropboxFullPath);
            bool retried = false;

            while (true)
            {
                yield return EnsureAccessToken(null, onError);
                if (!HasValidToken())
                {
                    onError?.Invoke("[TALLELIX/Dropbox] DownloadBytes: no valid access token.");
                    yield break;
                }

                using (UnityWebRequest www = UnityWebRequest.Get($"{ContentBase}/files/download"))
                {
                    www.SetRequestHeader("Authorization", $"Bearer {_accessToken}");
                    // A GET with no body; the doubled braces become literal JSON braces, e.g.
                    // {"path":"/a/b.txt"}.
                    www.SetRequestHeader("Dropbox-API-Arg", $"{{\"path\":\"{Escape(normalizedPath)}\"}}");

                    yield return www.SendWebRequest();

                    if (IsTokenInvalid(www) && !retried)
                    {
                        retried = true;
                        yield return RefreshAccessToken(null, onError);
                        continue;
                    }

                    if (www.result != UnityWebRequest.Result.Success)
                    {
                        onError?.Invoke($"[TALLELIX/Dropbox] DownloadBytes error: {www.error}");
                        yield break;
                    }

                    onSuccess?.Invoke(www.downloadHandler.data);
                }

                yield break;
            }
        }

        /// <summary>
        /// autorename false asks Dropbox not to choose another name on a conflict, so an existing
        /// path makes the request fail instead of creating a renamed folder.
        /// </summary>
        public IEnumerator CreateFolder(string dropboxFolderFullPath, Action<string> onSuccess, Action<string> onError)
        {
            // Normalize turns an empty or blank path into "/".
            string normalizedPath = DropboxPath.Normalize(dropboxFolderFullPath);
            bool retried = false;

            while (true)
            {
                yield return EnsureAccessToken(null, onError);
                if (!HasValidToken())
                {
                    onError?.Invoke("[TALLELIX/Dropbox] CreateFolder: no valid access token.");
                    yield break;
                }

                string json = "{\"path\":\"" + Escape(normalizedPath) + "\",\"autorename\":false}";

                using (UnityWebRequest www = new UnityWebRequest($"{ApiBase}/files/create_folder_v2", "POST"))
                {
                    www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
                    www.downloadHandler = new DownloadHandlerBuffer();
                    www.SetRequestHeader("Authorization", $"Bearer {_accessToken}");
                    www.SetRequestHeader("Content-Type", "application/json");

                    yield return www.SendWebRequest();

                    if (IsTokenInvalid(www) && !retried)
                    {
                        retried = true;
                        yield return RefreshAccessToken(null, onError);
                        continue;
                    }

                    if (www.result != UnityWebRequest.Result.Success)
                    {
                        onError?.Invoke($"[TALLELIX/Dropbox] CreateFolder error: {www.error}");
                        yield break;
                    }

                    // The callback receives the normalized request path, not metadata from the
                    // response.
                    onSuccess?.Invoke(normalizedPath);
                }

                yield break;
            }
        }

        /// <summary>
        /// Works for a file and a folder alike, since both go to the same delete endpoint.
        /// </summary>
        public IEnumerator DeletePath(string dropboxPathOrFolderFullPath, Action<string> onSuccess, Action<string> onError)
        {
            string normalizedPath = DropboxPath.Normalize(dropboxPathOrFolderFullPath);
            bool retried = false;

            while (true)
            {
                yield return EnsureAccessToken(null, onError);
                if (!HasValidToken())
                {
                    onError?.Invoke("[TALLELIX/Dropbox] DeletePath: no valid access token.");
                    yield break;
                }

                string json = "{\"path\":\"" + Escape(normalizedPath) + "\"}";

                using (UnityWebRequest www = new UnityWebRequest($"{ApiBase}/files/delete_v2", "POST"))
                {
                    www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(json));
                    www.downloadHandler = new DownloadHandlerBuffer();
                    www.SetRequestHeader("Authorization", $"Bearer {_accessToken}");
                    www.SetRequestHeader("Content-Type", "application/json");

                    yield return www.SendWebRequest();

                    if (IsTokenInvalid(www) && !retried)
                    {
                        retried = true;
                        yield return RefreshAccessToken(null, onError);
                        continue;
                    }

                    if (www.result != UnityWebRequest.Result.Success)
                    {
                        onError?.Invoke($"[TALLELIX/Dropbox] DeletePath error: {www.error}");
                        yield break;
                    }

                    onSuccess?.Invoke(normalizedPath);
                }

                yield break;
            }
        }

        /// <summary>
        /// The outer loop handles the single token retry, and the inner loop walks through result
        /// pages.
        /// </summary>
        public IEnumerator ListFolder(string dropboxFolderFullPath, bool recursive, Action<List<ListEntry>> onSuccess, Action<string> onError)
        {
            string normalizedPath = DropboxPath.Normalize(dropboxFolderFullPath);
            bool retried = false;

            while (true)
            {
                yield return EnsureAccessToken(null, onError);
                if (!HasValidToken())
                {
                    onError?.Invoke("[TALLELIX/Dropbox] ListFolder: no valid access token.");
                    yield break;
                }

                // These are reset inside the outer loop, so after a token restart the pages
                // already collected are discarded and listing starts again from list_folder.
                List<ListEntry> all = new();
                string cursor = null;
                bool first = true;
                bool restart = false;

                while (true)
                {
                    // A new request is built for each page: the first call sends path and
                    // recursive, and later calls send only the cursor.
                    UnityWebRequest www;

                    if (first)
                    {
                        first = false;
                        string jsonStart = "{\"path\":\"" + Escape(normalizedPath) + "\",\"recursive\":" + (recursive ? "true" : "false") + "}";
                        www = new UnityWebRequest($"{ApiBase}/files/list_folder", "POST");
                        www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(jsonStart));
                    }
                    else
                    {
                        string jsonCont = "{\"cursor\":\"" + Escape(cursor) + "\"}";
                        www = new UnityWebRequest($"{ApiBase}/files/list_folder/continue", "POST");
                        www.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(jsonCont));
                    }

                    www.downloadHandler = new DownloadHandlerBuffer();
                    www.SetRequestHeader("Authorization", $"Bearer {_accessToken}");
                    www.SetRequestHeader("Content-Type", "application/json");

                    yield return www.SendWebRequest();

                    // break leaves the page loop; restart then makes the outer loop fetch a token
                    // and begin again from the first page.
                    if (IsTokenInvalid(www) && !retried)
                    {
                        retried = true;
                        yield return RefreshAccessToken(null, onError);
                        restart = true;
                        break; // zurück zum äußeren while => Request neu bauen
                    }

                    if (www.result != UnityWebRequest.Result.Success)
                    {
                        onError?.Invoke($"[TALLELIX/Dropbox] ListFolder error: {www.error}");
                        yield break;
                    }

                    // ParseListFolder returns null for an empty body, and a null parse or null
                    // entries adds nothing.
                    DropboxListFolderResponse parsed = ParseListFolder(www.downloadHandler.text);
                    if (parsed?.entries != null)
                    {
                        foreach (DropboxEntry e in parsed.entries)
                        {
                            if (e == null) continue;
                            // ParseListFolder renames ".tag" to tag, so is_folder is true only
                            // when that tag is "folder" in any letter case; every other tag gives
                            // false.
                            all.Add(new ListEntry
                            {
                                name = e.name,
                                path_display = e.path_display,
                                path_lower = e.path_lower,
                                size = e.size,
                                is_folder = string.Equals(e.tag, "folder", StringComparison.OrdinalIgnoreCase)
                            });
                        }
                    }

                    // Paging follows the cursor while has_more is set; if has_more is true but the
                    // cursor is empty, paging stops with what has been collected.
                    if (parsed != null && parsed.has_more)
                    {
                        cursor = parsed.cursor;
                        if (!string.IsNullOrEmpty(cursor)) continue;
                    }

                    break;
                }

                // restart is set only by the token branch, and never after a page has failed
                // outright.
                if (restart) continue;

                // An empty folder yields an empty list, not null.
                onSuccess?.Invoke(all);
                yield break;
            }
        }

        // ---------- Intern ----------

        private bool HasValidToken()
        {
            // Example: with an expiry of 12:00:00 UTC, the token counts as valid only before
            // 11:59:00, because at 11:59:00 now plus 60 s is no longer earlier than the expiry.
            if (string.IsNullOrWhiteSpace(_accessToken)) return false;
            // früher erneuern, um knappe Grenzfälle zu vermeiden
            return _accessTokenExpiryUtc > DateTime.UtcNow.AddSeconds(RefreshEarlySeconds);
        }

        private static bool IsTokenInvalid(UnityWebRequest www)
        {
            // 401 oder typischer Dropbox-Body gibt uns einen Refresh
            if (www.responseCode == 401L) return true;
            // The body is searched case-insensitively, so any response whose text contains
            // invalid_access_token triggers a refresh, whatever its status code.
            string body = www.downloadHandler != null ? www.downloadHandler.text : string.Empty;
            if (string.IsNullOrEmpty(body)) return false;
            return body.IndexOf("invalid_access_token", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static string Escape(string s)
        {
            // Null and empty strings are returned unchanged.
            if (string.IsNullOrEmpty(s)) return s;
            // Backslashes are doubled before quotes are escaped, so the backslash added for a
            // quote is not doubled again; for example, a"b becomes a\"b.
            string escaped = s.Replace("\\", "\\\\").Replace("\"", "\\\"");
            // Characters outside printable ASCII are written as \uXXXX so the text is safe in
            // HTTP headers as well as JSON bodies.
            StringBuilder sb = new StringBuilder(escaped.Length);
            foreach (char c in escaped)
            {
                if (c > 0x7E) sb.Append("\\u").Append(((int)c).ToString("x4"));
                else sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Field names match the token response keys, because JsonUtility maps by exact field name.
        /// </summary>
        [Serializable] private class AccessTokenResponse { public string access_token; public int expires_in; }

        /// <summary>
        /// Result type handed to ListFolder callers; size keeps its default of 0 when an entry has
        /// no size key, as folder entries usually do.
        /// </summary>
        [Serializable]
        public class ListEntry
        {
            public string name;
            public string path_display;
            public string path_lower;
            public long size;
            public bool is_folder;
        }

        /// <summary>
        /// Shape shared by the list_folder and list_folder/continue responses.
        /// </summary>
        [Serializable]
        private class DropboxListFolderResponse
        {
            public DropboxEntry[] entries;
            public bool has_more;
            public string cursor;
        }

        [Serializable]
        private class DropboxEntry
        {
            public string tag;
            public string name;
            public string path_display;
            public string path_lower;
            public long size;
        }

        // JsonUtility kann kein Feld ".tag" abbilden; daher Umbenennung in "tag"
        private static DropboxListFolderResponse ParseListFolder(string json)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // The rename works on the raw text before parsing, so each quoted ".tag" key in the
            // nested entries becomes "tag".
            string fixedJson = json.Replace("\".tag\"", "\"tag\"");
            return JsonUtility.FromJson<DropboxListFolderResponse>(fixedJson);
        }
    }
}

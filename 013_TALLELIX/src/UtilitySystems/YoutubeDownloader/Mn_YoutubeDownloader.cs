/*
 * Downloads a YouTube video's audio or video into a local folder as a Unity component, driven
 * either by Inspector settings or by the public DownloadVideo overloads. A call checks the URL and
 * folder, then starts a coroutine that extracts the video ID. It then either walks a fixed chain
 * of providers (three Invidious instances, then two conversion services) or calls one chosen
 * provider, which may be a configurable custom endpoint. Each provider path turns its JSON reply
 * into one media URL, fetches the bytes and writes them under a sanitized file name. The private
 * _downloadStarted flag is reset at the start of each run and set just before the file fetch, and
 * it is what stops later providers in the chain. Results leave only through the OnDownloadSuccess
 * and OnDownloadError UnityEvents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TALLELIX.UtilitySystems.FolderPathSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Text;

namespace TALLELIX.UtilitySystems.YoutubeDownloader
{
    /// <summary>
    /// All settings live in serialized fields, so the runtime setters and the parameterised
    /// DownloadVideo overload overwrite the Inspector values for every later call as well, not just
    /// the current one.
    /// </summary>
    public class Mn_YoutubeDownloader : MonoBehaviour
    {
        #region Definition
        /*---YOUTUBE VIDEO---*/
        [Header("YouTube Video")]
        [Tooltip("The YouTube video URL to download (e.g., https://www.youtube.com/watch?v=...)")]
        [SerializeField] private string youtubeUrl = "";

        /*---DOWNLOAD SETTINGS---*/
        [Tooltip("Output format: MP3 (audio) or MP4 (video)")]
        [SerializeField] private DownloadFormat downloadFormat = DownloadFormat.MP3;
        /// <summary>
        /// Read again by SaveFile, which substitutes Application.persistentDataPath when it is
        /// empty, although DownloadVideo refuses to start while it is empty.
        /// </summary>
        [Header("Download Settings")]
        [Tooltip("The folder where the downloaded file will be saved")]
        [SerializeField] [FolderPath] private string downloadFolder = "";

        /*---EVENTS---*/
        [Header("Events")]
        [SerializeField] private UnityEvent<string> OnDownloadSuccess;
        /// <summary>
        /// Receives each message passed to Fail. In AutoDetect mode it can fire for a provider
        /// whose reply parsed badly while later providers are still being tried, because Fail does
        /// not touch _downloadStarted.
        /// </summary>
        [SerializeField] private UnityEvent<string> OnDownloadError;

        /*---DEBUG---*/
        [Header("Debug")]
        [SerializeField] private bool debugMode = false;

        /*---API CONFIGURATION---*/
        // API Providers for YouTube to MP3/MP4 conversion
        private const string YT2MP3_API_URL_PRIMARY = "https://www.yt2mp3.cloud/apis/fetch.php";
        /// <summary>
        /// Tried after the primary in AutoDetect mode; both services are called with the same url
        /// and format query and are parsed as Yt2Mp3Response.
        /// </summary>
        private const string YT2MP3_API_URL_SECONDARY = "https://www.yt2mp3converter.net/apis/fetch.php";
        // Multiple Invidious instances for direct stream access
        private const string INVIDIOUS_INSTANCE_1 = "https://inv.nadeko.net";
        /// <summary>
        /// The three instances are tried in declaration order by TryAllApisInOrder, each queried at
        /// its /api/v1/videos/{id} path.
        /// </summary>
        private const string INVIDIOUS_INSTANCE_2 = "https://yewtu.be";
        private const string INVIDIOUS_INSTANCE_3 = "https://invidious.nerdvpn.de";
        
        [Header("API Provider")]
        [Tooltip("Select which API provider to use. Invidious extracts direct links, others convert to MP3/MP4. Use Custom to set your own endpoint.")]
        [SerializeField] private ApiProvider apiProvider = ApiProvider.AutoDetect;
        /// <summary>
        /// Only read when apiProvider is Custom; with PathParam the literal placeholders {VIDEO_ID}
        /// and {FORMAT} in this string are replaced before the request.
        /// </summary>
        [Tooltip("Custom API endpoint URL (only used if Api Provider is set to Custom). Format: https://your-api.com/endpoint")]
        [SerializeField] private string customApiEndpoint = "";
        /// <summary>
        /// Decides how TryCustomApi builds the request: GET with the escaped URL in the query, GET
        /// with placeholder substitution, or POST with a JSON body.
        /// </summary>
        [Tooltip("Custom API format - how to pass the video URL to your custom API.")]
        [SerializeField] private CustomApiFormat customApiFormat = CustomApiFormat.QueryParam;

        /*-- ENUM --*/
        public enum DownloadFormat
        {
            /// <summary>
            /// Sent to services as "mp3" and used as the default ".mp3" extension; every comparison
            /// in the class tests for MP3 only, so any other value is handled as MP4.
            /// </summary>
            MP3,
            MP4
        }

        public enum ApiProvider
        {
            /// <summary>
            /// Automatically try multiple APIs until one succeeds (recommended)
            /// </summary>
            AutoDetect,
            /// <summary>
            /// YT2MP3.cloud API (primary)
            /// </summary>
            YT2MP3_Cloud,
            /// <summary>
            /// YT2MP3Converter.net API (secondary)
            /// </summary>
            YT2MP3_Converter,
            /// <summary>
            /// Invidious instance #1 (nadeko.net)
            /// </summary>
            Invidious_1,
            /// <summary>
            /// Invidious instance #2 (yewtu.be)
            /// </summary>
            Invidious_2,
            /// <summary>
            /// Invidious instance #3 (nerdvpn.de)
            /// </summary>
            Invidious_3,
            /// <summary>
            /// Custom API endpoint (configure below)
            /// </summary>
            Custom
        }

        public enum CustomApiFormat
        {
            /// <summary>
            /// URL as query parameter: ?url=...
            /// </summary>
            QueryParam,
            /// <summary>
            /// URL as path: /api/url?videoId={VIDEO_ID}
            /// </summary>
            PathParam,
            /// <summary>
            /// POST JSON body with url field
            /// </summary>
            JsonBody
        }
        #endregion

        #region Internal Data Models

        /// <summary>
        /// Reply shape of the conversion services; the code reads only download, which must hold
        /// the URL of the finished file.
        /// </summary>
        [Serializable]
        private class Yt2Mp3Response
        {
            public string title;
            public string duration;
            public string filesize;
            public string download;
        }

        /// <summary>
        /// Tried whenever the raw reply text contains an "error" key; a non-empty value aborts that
        /// provider attempt.
        /// </summary>
        [Serializable]
        private class Yt2Mp3ErrorResponse
        {
            public string error;
        }

        // Invidious API response structure (/api/v1/videos/{videoId})
        [Serializable]
        private class InvidiousResponse
        {
            public string title;
            public string videoId;
            public long lengthSeconds;
            /// <summary>
            /// formatStreams are treated as mixed video-and-audio entries and adaptiveFormats as
            /// entries whose type separates audio from video; JsonUtility fills these by field name
            /// and leaves them null when absent.
            /// </summary>
            public InvidiousFormatStream[] formatStreams;
            public InvidiousAdaptiveFormat[] adaptiveFormats;
        }

        [Serializable]
        private class InvidiousFormatStream
        {
            public int itag;
            public string url;
            public string type;  // e.g. "audio/mp4" or "video/mp4"
            /// <summary>
            /// Text such as "720p"; ParseQualityNumber turns its first digit run into the MP4 sort
            /// key.
            /// </summary>
            public string quality;
            /// <summary>
            /// Zero when the reply omits it, which the MP3 fallback sort treats as not comparable.
            /// </summary>
            public int bitrate;
            public long clen;  // Content length in bytes
        }

        [Serializable]
        private class InvidiousAdaptiveFormat
        {
            public int itag;
            public string url;
            public string type;
            public int bitrate;
            public string init;
            public string index;
            public long clen;  // Content length in bytes
        }
        #endregion

        #region Public API
        /// <summary>
        /// Trigger the download process using the YouTube URL and download folder configured in the Inspector.
        /// Uses the API provider specified in Unity's Inspector. If "Auto Detect" is selected, it will automatically
        /// try multiple APIs until one succeeds or all fail.
        /// </summary>
        public void DownloadVideo()
        {
            // Both checks run before any coroutine starts, so a missing value is reported through
            // OnDownloadError during this call itself.
            if (string.IsNullOrEmpty(youtubeUrl))
            {
                Fail("YouTube URL is not set. Please configure it in the Inspector.");
                return;
            }

            if (string.IsNullOrEmpty(downloadFolder))
            {
                Fail("Download folder is not set. Please select a folder in the Inspector.");
                return;
            }

            // API provider is configured in Unity's Inspector - no method parameter needed
            StartCoroutine(DownloadVideoCoroutine());
        }

        /// <summary>
        /// Download a video by URL and optional output format. If parameters are provided they override the Inspector values.
        /// Format: MP3 = Audio only, MP4 = Video with audio
        /// </summary>
        public void DownloadVideo(string url, string folderPath, DownloadFormat format = DownloadFormat.MP3)
        {
            // Null arguments become empty strings so the checks in DownloadVideo() report them
            // through Fail instead of throwing; the values stay in the fields afterwards.
            youtubeUrl = url ?? "";
            downloadFolder = folderPath ?? "";
            downloadFormat = format;
            DownloadVideo();
        }

        /// <summary>
        /// Convenience methods to change configuration at runtime.
        /// </summary>
        public void SetYoutubeUrl(string url) { youtubeUrl = url ?? ""; }
        public string GetYoutubeUrl() { return youtubeUrl; }

        /// <summary>
        /// Open folder selection dialog using StandaloneFileBrowser if available, otherwise fallback.
        /// </summary>
        public void SelectDownloadFolder()
        {
            // Any exception from the reflection lookup or from the dialog itself, including one
            // wrapped by Invoke, lands in the catch and falls back the same way.
            try
            {
                // Try to find SFB (StandaloneFileBrowser) via reflection
                string selected;
                // False means SFB is absent, has no public static OpenFolderPanel, or the dialog
                // returned no folder.
                if (TryOpenFolderPanelWithSfb(out selected))
                {
                    downloadFolder = selected;
                    Log($"Selected folder (SFB): {downloadFolder}");
                    return;
                }

                // Fallback: use persistentDataPath if no folder is set
                FallbackFolderSelectionRuntime("StandaloneFileBrowser (SFB) not found or failed.");
            }
            catch (Exception ex)
            {
                FallbackFolderSelectionRuntime("Exception opening folder dialog: " + ex.Message);
            }
        }
        #endregion

        #region Download and Conversion Logic

        private IEnumerator DownloadVideoCoroutine()
        {
            // Used here only for the log line; CallConversionApiCoroutine derives the same string
            // again.
            string formatStr = downloadFormat == DownloadFormat.MP3 ? "mp3" : "mp4";
            
            Log($"Starting download for: {youtubeUrl} (Format: {formatStr})");
            // Yielding a nested IEnumerator makes Unity run it to completion inside this
            // coroutine, which keeps every later step strictly sequential.
            yield return CallConversionApiCoroutine();
        }

        private IEnumerator CallConversionApiCoroutine()
        {
            string formatStr = downloadFormat == DownloadFormat.MP3 ? "mp3" : "mp4";
            // A null ID ends the run here before any network call; ExtractVideoId lists the
            // accepted URL shapes.
            string videoId = ExtractVideoId(youtubeUrl);
            
            if (string.IsNullOrEmpty(videoId))
            {
                Fail("Invalid YouTube URL. Could not extract video ID.");
                yield break;
            }

            Log($"Video ID: {videoId}");

            // Route to appropriate API handler based on provider selection
            if (apiProvider == ApiProvider.AutoDetect)
            {
                yield return TryAllApisInOrder(videoId, formatStr);
            }
            else
            {
                yield return TrySpecificApiProvider(videoId, formatStr);
            }
        }

        /// <summary>
        /// Shared by all provider attempts in a run: set true only just before a file fetch begins,
        /// not cleared if that fetch fails, and reset by TryAllApisInOrder and
        /// TrySpecificApiProvider. Two runs started together share this one flag.
        /// </summary>
        private bool _downloadStarted = false; // Flag to prevent multiple downloads

        /// <summary>
        /// Try all available APIs in order until one succeeds
        /// </summary>
        private IEnumerator TryAllApisInOrder(string videoId, string formatStr)
        {
            // Reset first so that a flag left true by a previous run does not make every provider
            // below skip at once.
            _downloadStarted = false;

            // Order matters: fastest/most reliable first
            // 1. Try all Invidious instances (direct stream access, usually fastest)
            string[] invidiousInstances = new string[]
            {
                INVIDIOUS_INSTANCE_1,
                INVIDIOUS_INSTANCE_2,
                INVIDIOUS_INSTANCE_3
            };

            // Each instance is awaited in turn; the check before each one ends the loop once an
            // instance has reached the file fetch, even if that fetch then failed.
            foreach (string instance in invidiousInstances)
            {
                if (_downloadStarted) yield break;
                
                Log($"Trying Invidious: {instance}");
                yield return TryInvidiousApi(instance, videoId, formatStr);
            }

            // 2. If all Invidious failed, try conversion APIs
            if (_downloadStarted) yield break;
            
            LogWarning("All Invidious instances failed, trying conversion APIs...");
            // Rebuilt from the ID so conversion services always get one canonical form; a short
            // link with path abc123 becomes the watch URL with v=abc123.
            string cleanUrl = $"https://www.youtube.com/watch?v={videoId}";
            
            // Try YT2MP3.cloud
            yield return TryConversionApi(YT2MP3_API_URL_PRIMARY, cleanUrl, formatStr);
            
            if (_downloadStarted) yield break;

            // Try YT2MP3Converter.net
            LogWarning("Primary conversion API failed, trying secondary...");
            yield return TryConversionApi(YT2MP3_API_URL_SECONDARY, cleanUrl, formatStr);

            // If all failed, report error
            if (!_downloadStarted)
            {
                // Reached only when no provider got as far as the file fetch; a failed fetch has
                // already reported itself and adds no message here.
                Fail("All API endpoints failed. The services might be unavailable or the video cannot be downloaded.");
            }
        }

        /// <summary>
        /// Try a specific API provider chosen by the user
        /// </summary>
        private IEnumerator TrySpecificApiProvider(string videoId, string formatStr)
        {
            // Reset for the same reason as in TryAllApisInOrder, since the final check below reads
            // it.
            _downloadStarted = false;

            switch (apiProvider)
            {
                case ApiProvider.Invidious_1:
                    yield return TryInvidiousApi(INVIDIOUS_INSTANCE_1, videoId, formatStr);
                    break;
                    
                case ApiProvider.Invidious_2:
                    yield return TryInvidiousApi(INVIDIOUS_INSTANCE_2, videoId, formatStr);
                    break;
                    
                case ApiProvider.Invidious_3:
                    yield return TryInvidiousApi(INVIDIOUS_INSTANCE_3, videoId, formatStr);
                    break;
                    
                case ApiProvider.YT2MP3_Cloud:
                    yield return TryConversionApi(YT2MP3_API_URL_PRIMARY, $"https://www.youtube.com/watch?v={videoId}", formatStr);
                    break;
                    
                case ApiProvider.YT2MP3_Converter:
                    yield return TryConversionApi(YT2MP3_API_URL_SECONDARY, $"https://www.youtube.com/watch?v={videoId}", formatStr);
                    break;
                    
                case ApiProvider.Custom:
                    // Checked here rather than in DownloadVideo, so an empty endpoint only matters
                    // when Custom is selected.
                    if (string.IsNullOrEmpty(customApiEndpoint))
                    {
                        Fail("Custom API endpoint is not set. Please configure it in the Inspector.");
                        yield break;
                    }
                    yield return TryCustomApi(customApiEndpoint, $"https://www.youtube.com/watch?v={videoId}", videoId, formatStr);
                    break;

                // AutoDetect is routed away by CallConversionApiCoroutine, so only values outside
                // the enum reach this branch.
                default:
                    Fail("Invalid API provider selection.");
                    yield break;
            }

            if (!_downloadStarted)
            {
                Fail("The selected API provider failed. Try selecting 'Auto Detect' to try all available APIs.");
            }
        }

        /// <summary>
        /// Try to download using an Invidious instance (direct stream access)
        /// </summary>
        private IEnumerator TryInvidiousApi(string instanceUrl, string videoId, string formatStr)
        {
            // Lets a chain call this after another provider has started its fetch without sending
            // another request.
            if (_downloadStarted) yield break;

            // For instance yewtu.be with ID abc123 gives the path /api/v1/videos/abc123 on that
            // host.
            string apiUrl = $"{instanceUrl}/api/v1/videos/{videoId}";

            Log($"Calling Invidious API: {apiUrl}");

            using (UnityWebRequest www = UnityWebRequest.Get(apiUrl))
            {
                www.SetRequestHeader("Accept", "application/json");
                yield return www.SendWebRequest();

                // Transport and HTTP error statuses end this attempt with a warning only, so the
                // caller simply moves on to the next provider.
                if (www.result != UnityWebRequest.Result.Success)
                {
                    LogWarning($"Invidious API failed: {www.error} (code {www.responseCode})");
                    yield break;
                }

                string responseText = www.downloadHandler.text;
                
                // Check if response is HTML (error page) instead of JSON
                if (string.IsNullOrEmpty(responseText) || responseText.TrimStart().StartsWith("<"))
                {
                    // A reply starting with "<" is an HTML page served with a success status; it
                    // is skipped like a transport failure rather than handed to the JSON parser.
                    LogWarning("Invidious returned invalid response (HTML/empty).");
                    yield break;
                }

                // The parser may call Fail without setting the flag, so in AutoDetect mode the
                // next instance is still tried afterwards.
                yield return ParseInvidiousResponse(responseText, formatStr);
            }
        }

        /// <summary>
        /// Try a custom API endpoint
        /// </summary>
        private IEnumerator TryCustomApi(string apiEndpoint, string cleanUrl, string videoId, string formatStr)
        {
            if (_downloadStarted) yield break;

            string fullUrl = "";
            
            switch (customApiFormat)
            {
                case CustomApiFormat.QueryParam:
                    // The video URL is percent-escaped so its own ? and = do not split this query;
                    // formatStr is "mp3" or "mp4" and needs no escaping.
                    fullUrl = $"{apiEndpoint}?url={Uri.EscapeDataString(cleanUrl)}&format={formatStr}";
                    break;
                case CustomApiFormat.PathParam:
                    // Replace {VIDEO_ID} placeholder in endpoint
                    fullUrl = apiEndpoint.Replace("{VIDEO_ID}", videoId).Replace("{FORMAT}", formatStr);
                    break;
                case CustomApiFormat.JsonBody:
                    fullUrl = apiEndpoint;
                    break;
            }

            Log($"Trying custom API: {fullUrl}");

            // The (url, method) constructor creates a request with no handlers, which is why the
            // JSON branch attaches both an upload and a download handler; UnityWebRequest.Get
            // already has a download buffer.
            using (UnityWebRequest www = customApiFormat == CustomApiFormat.JsonBody
                ? new UnityWebRequest(fullUrl, "POST")
                : UnityWebRequest.Get(fullUrl))
            {
                if (customApiFormat == CustomApiFormat.JsonBody)
                {
                    // Built by interpolation, giving an object with url and format fields whose
                    // values are inserted as they are.
                    string jsonBody = $"{{\"url\":\"{cleanUrl}\",\"format\":\"{formatStr}\"}}";
                    byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonBody);
                    www.uploadHandler = new UploadHandlerRaw(bodyRaw);
                    www.downloadHandler = new DownloadHandlerBuffer();
                    www.SetRequestHeader("Content-Type", "application/json");
                }
                else
                {
                    www.SetRequestHeader("Accept", "application/json");
                }

                yield return www.SendWebRequest();

                if (www.result != UnityWebRequest.Result.Success)
                {
                    LogWarning($"Custom API failed: {www.error} (code {www.responseCode})");
                    yield break;
                }

                string responseText = www.downloadHandler.text;
                
                // Check if it's Invidious format or conversion API format
                if (responseText.Contains("\"formatStreams\"") || responseText.Contains("\"adaptiveFormats\""))
                {
                    // Looks like Invidious format
                    yield return ParseInvidiousResponse(responseText, formatStr);
                }
                else
                {
                    // Assume conversion API format
                    yield return ParseAndDownloadFileCoroutine(responseText);
                }
            }
        }

        /// <summary>
        /// Try a conversion API (YT2MP3 style)
        /// </summary>
        private IEnumerator TryConversionApi(string apiBaseUrl, string cleanUrl, string formatStr)
        {
            if (_downloadStarted) yield break;

            string encodedUrl = Uri.EscapeDataString(cleanUrl);
            // Same layout as the Custom QueryParam format, so either service can be swapped for
            // the other by base URL alone.
            string fullApiUrl = $"{apiBaseUrl}?url={encodedUrl}&format={formatStr}";

            Log($"Trying conversion API: {fullApiUrl}");

            using (UnityWebRequest www = UnityWebRequest.Get(fullApiUrl))
            {
                www.SetRequestHeader("Accept", "application/json, text/plain, */*");

                yield return www.SendWebRequest();

                if (www.result != UnityWebRequest.Result.Success)
                {
                    LogWarning($"Conversion API failed: {www.error} (code {www.responseCode})");
                    yield break;
                }

                string responseText = www.downloadHandler.text;

                // Check for Cloudflare/HTML responses
                if (responseText.TrimStart().StartsWith("<"))
                {
                    // A leading "<" usually means a challenge or error page; the attempt ends with
                    // a warning so the chain can continue.
                    LogWarning("Conversion API returned HTML instead of JSON.");
                    yield break;
                }

                yield return ParseAndDownloadFileCoroutine(responseText);
            }
        }

        private IEnumerator ParseInvidiousResponse(string responseJson, string formatStr)
        {
            InvidiousResponse parsed = null;
            string errorMsg = null;

            try
            {
                // JsonUtility.FromJson throws on malformed JSON, which the catch turns into a
                // Fail; valid JSON of another shape yields an object whose arrays stay null.
                parsed = JsonUtility.FromJson<InvidiousResponse>(responseJson);
                
                // Try manual parsing if JsonUtility failed
                if (parsed != null && IsNullOrEmpty(parsed.formatStreams) && IsNullOrEmpty(parsed.adaptiveFormats))
                {
                    // When the arrays came back empty although the keys appear in the text, regex
                    // extraction fills in only the arrays whose keys are present.
                    if (responseJson.Contains("\"formatStreams\"") || responseJson.Contains("\"adaptiveFormats\""))
                    {
                        LogWarning("JsonUtility parsing may have failed. Attempting manual extraction...");
                        if (responseJson.Contains("\"formatStreams\""))
                        {
                            parsed.formatStreams = ExtractFormatStreamsFromJson(responseJson);
                        }
                        if (responseJson.Contains("\"adaptiveFormats\""))
                        {
                            parsed.adaptiveFormats = ExtractAdaptiveFormatsFromJson(responseJson);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                errorMsg = $"Error parsing Invidious API response: {ex.Message}";
            }

            if (!string.IsNullOrEmpty(errorMsg))
            {
                Fail(errorMsg);
                yield break;
            }

            // Nothing downloadable if both arrays are null or empty; the manual extractors return
            // null rather than an empty array when they find no URL.
            if (parsed == null || (IsNullOrEmpty(parsed.formatStreams) && IsNullOrEmpty(parsed.adaptiveFormats)))
            {
                Fail("No streams found in Invidious response. The video might be unavailable or restricted.");
                yield break;
            }

            // Find best URL based on format
            string downloadUrl = null;

            // For MP3 the first adaptive entry whose type contains "audio" is taken, in the order
            // the reply lists them, with no ranking by bitrate.
            if (formatStr == "mp3")
            {
                // Prefer audio-only streams for MP3
                if (!IsNullOrEmpty(parsed.adaptiveFormats))
                {
                    foreach (var a in parsed.adaptiveFormats)
                    {
                        if (!string.IsNullOrEmpty(a.url) && !string.IsNullOrEmpty(a.type) && a.type.Contains("audio"))
                        {
                            downloadUrl = a.url;
                            break;
                        }
                    }
                }

                // Fallback to lowest bitrate formatStream
                if (string.IsNullOrEmpty(downloadUrl) && !IsNullOrEmpty(parsed.formatStreams))
                {
                    var fs = new List<InvidiousFormatStream>(parsed.formatStreams);
                    // Ascending by bitrate when both sides are positive, e.g. 500 and 200 put the
                    // 200 entry first; a zero on either side compares equal.
                    fs.Sort((a, b) =>
                    {
                        if (a.bitrate > 0 && b.bitrate > 0) return a.bitrate.CompareTo(b.bitrate);
                        return 0;
                    });
                    // formatStreams was checked non-empty, so index 0 exists; its url may still be
                    // empty, which the check below turns into a Fail.
                    downloadUrl = fs[0].url;
                    LogWarning("No audio-only stream found; using lowest bitrate mixed stream (video+audio).");
                }
            }
            else
            {
                // MP4 - get highest quality video+audio
                if (!IsNullOrEmpty(parsed.formatStreams))
                {
                    var fs = new List<InvidiousFormatStream>(parsed.formatStreams);
                    // Descending by the number in quality: "720p" (720) sorts before "360p" (360),
                    // and labels without digits such as "medium" score 0 and sort last.
                    fs.Sort((a, b) => ParseQualityNumber(b.quality).CompareTo(ParseQualityNumber(a.quality)));
                    foreach (var s in fs)
                    {
                        // The first entry in that order with a URL and a type containing "video"
                        // is downloaded.
                        if (!string.IsNullOrEmpty(s.url) && !string.IsNullOrEmpty(s.type) && s.type.Contains("video"))
                        {
                            downloadUrl = s.url;
                            break;
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(downloadUrl))
            {
                Fail("Could not find suitable download URL in Invidious response.");
                yield break;
            }

            // Set before the fetch, so even a failed fetch stops the provider chain; that failure
            // is reported by DownloadFileCoroutine.
            _downloadStarted = true;
            yield return DownloadFileCoroutine(downloadUrl);
        }

        private IEnumerator ParseAndDownloadFileCoroutine(string responseJson)
        {
            Yt2Mp3Response parsedResponse = null;
            string errorMsg = null;

            try
            {
                // Check if response is an error first
                if (responseJson.Contains("\"error\""))
                {
                    var errorResponse = JsonUtility.FromJson<Yt2Mp3ErrorResponse>(responseJson);
                    // An empty or missing error value falls through to the success parse, so a
                    // reply that merely contains the word in quotes is not rejected here.
                    if (!string.IsNullOrEmpty(errorResponse?.error))
                    {
                        errorMsg = $"API returned an error: {errorResponse.error}";
                        // Reported at once; the yield break skips the shared errorMsg check below,
                        // so the message is raised only once.
                        Fail(errorMsg);
                        yield break;
                    }
                }

                // Try to parse as success response
                parsedResponse = JsonUtility.FromJson<Yt2Mp3Response>(responseJson);
            }
            catch (Exception ex)
            {
                errorMsg = $"Error parsing API response: {ex.Message}";
            }

            if (!string.IsNullOrEmpty(errorMsg))
            {
                Fail(errorMsg);
                yield break;
            }

            // A reply that parses but has no download field ends here without setting the flag, so
            // the chain may continue.
            if (parsedResponse == null || string.IsNullOrEmpty(parsedResponse.download))
            {
                Fail("Could not find download URL in the API response.");
                yield break;
            }

            // Same ordering as in ParseInvidiousResponse: the flag is raised before the fetch
            // starts.
            _downloadStarted = true;
            yield return DownloadFileCoroutine(parsedResponse.download);
        }

        private IEnumerator DownloadFileCoroutine(string downloadUrl)
        {
            // Used for the log only; the saved extension is decided in GenerateFileName.
            string actualFormat = downloadFormat == DownloadFormat.MP3 ? "MP3" : "MP4";
            Log($"Downloading {actualFormat} from: {downloadUrl}");

            // The whole file is buffered in memory by the default download handler before anything
            // is written to disk.
            using (UnityWebRequest www = UnityWebRequest.Get(downloadUrl))
            {
                yield return www.SendWebRequest();

                if (www.result != UnityWebRequest.Result.Success)
                {
                    Fail($"File download failed: {www.error}");
                    yield break;
                }

                byte[] fileData = www.downloadHandler.data;
                // A successful request with an empty body is still treated as a failure, and no
                // file is created.
                if (fileData == null || fileData.Length == 0)
                {
                    Fail("Downloaded file data is empty.");
                    yield break;
                }

                // SaveFile reports success or failure through the events itself, so nothing
                // follows it here.
                SaveFile(fileData, downloadUrl);
            }
        }

        #endregion

        #region Helpers

        private void SaveFile(byte[] fileData, string sourceUrl)
        {
            try
            {
                // Ensure target folder exists
                if (string.IsNullOrEmpty(downloadFolder))
                {
                    // Assigned to the field, so later runs keep using this folder.
                    downloadFolder = Application.persistentDataPath;
                }

                if (!Directory.Exists(downloadFolder))
                {
                    // Directory.CreateDirectory also creates any missing parent folders.
                    Directory.CreateDirectory(downloadFolder);
                }

                string fileName = GenerateFileName(sourceUrl);
                string fullPath = Path.Combine(downloadFolder, fileName);

                // The trailing separator keeps a sibling such as "Dl2" from passing a prefix check
                // against "Dl"; a base of "Dl" plus separator accepts "Dl/abc.mp4" but not
                // "Dl2/abc.mp4".
                string baseFull = Path.GetFullPath(downloadFolder);
                if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) && !baseFull.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                {
                    baseFull += Path.DirectorySeparatorChar;
                }
                // A name such as ".." resolves outside the folder and is refused here, since
                // character replacement leaves dots untouched.
                if (!Path.GetFullPath(fullPath).StartsWith(baseFull, StringComparison.Ordinal))
                {
                    Fail($"Error saving file: invalid file name '{fileName}'.");
                    return;
                }

                // File.WriteAllBytes replaces any existing file, so fetching the same video twice
                // with the same extension overwrites the earlier file.
                File.WriteAllBytes(fullPath, fileData);
                Log($"Saved successfully: {fullPath}");
                OnDownloadSuccess?.Invoke(fullPath);
            }
            catch (Exception ex)
            {
                Fail($"Error saving file: {ex.Message}");
            }
        }

        private string GenerateFileName(string sourceUrl)
        {
            // Try to derive a name from the YouTube url or use timestamp
            string videoId = ExtractVideoId(youtubeUrl);
            if (string.IsNullOrEmpty(videoId)) 
            {
                string format = downloadFormat == DownloadFormat.MP3 ? "mp3" : "mp4";
                // Local time to the second, e.g. youtube_mp4_ followed by date and time; two saves
                // in the same second get the same name.
                videoId = $"youtube_{format}_{DateTime.Now:yyyyMMdd_HHmmss}";
            }

            string extension = downloadFormat == DownloadFormat.MP3 ? ".mp3" : ".mp4";

            // Try to detect extension from source URL path
            try
            {
                // AbsolutePath excludes the query, so a path ending in file.webm with a query
                // gives ".webm", which replaces the format default; a path without an extension
                // keeps ".mp3" or ".mp4", and a URL new Uri rejects throws and is ignored.
                string detectedExt = Path.GetExtension(new Uri(sourceUrl).AbsolutePath);
                if (!string.IsNullOrEmpty(detectedExt))
                {
                    extension = detectedExt;
                }
            }
            catch
            {
                // Ignore - use default extension
            }

            // Sanitizes the whole combined name, e.g. "a/b.mp4" becomes "a_b.mp4".
            return ReplaceInvalidFileNameChars(videoId + extension);
        }

        private static string ReplaceInvalidFileNameChars(string name)
        {
            char[] invalid = Path.GetInvalidFileNameChars();
            var sb = new StringBuilder(name.Length);
            foreach (char c in name)
            {
                // Both slashes are tested explicitly because Path.GetInvalidFileNameChars differs
                // by platform; each bad character becomes '_', so the length never changes.
                bool bad = c == '/' || c == '\\' || Array.IndexOf(invalid, c) >= 0;
                sb.Append(bad ? '_' : c);
            }
            return sb.ToString();
        }

        private string ExtractVideoId(string url)
        {
            if (string.IsNullOrEmpty(url)) return null;

            try
            {
                // Try to create a valid URI
                if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                {
                    // YouTube watch?v=ID format
                    if (uri.Host.Contains("youtube.com"))
                    {
                        // Uri.Query keeps the leading '?' and excludes the fragment, so the trim
                        // and split leave plain key=value pairs.
                        string query = uri.Query;
                        if (!string.IsNullOrEmpty(query))
                        {
                            string[] pairs = query.TrimStart('?').Split('&');
                            foreach (string pair in pairs)
                            {
                                // The first pair starting with "v=" wins; a query of v=abc123&t=10
                                // gives "abc123".
                                if (pair.StartsWith("v="))
                                {
                                    string videoId = pair.Substring(2);
                                    // Remove fragment if present
                                    int hashIndex = videoId.IndexOf('#');
                                    if (hashIndex >= 0)
                                        videoId = videoId.Substring(0, hashIndex);
                                    
                                    // An empty value returns null here instead of trying the
                                    // fallback scans below.
                                    return string.IsNullOrEmpty(videoId) ? null : videoId;
                                }
                            }
                        }
                    }
                    // YouTube short URL format
                    else if (uri.Host.Contains("youtu.be"))
                    {
                        // The ID is the path after the slash, e.g. "abc123"; Uri has already split
                        // off the query and fragment, so the cuts below only matter for unusual
                        // input.
                        string path = uri.AbsolutePath.TrimStart('/');
                        if (!string.IsNullOrEmpty(path))
                        {
                            // Remove query string and fragment
                            int queryIndex = path.IndexOf('?');
                            if (queryIndex >= 0)
                                path = path.Substring(0, queryIndex);
                            
                            int hashIndex = path.IndexOf('#');
                            if (hashIndex >= 0)
                                path = path.Substring(0, hashIndex);

                            return string.IsNullOrEmpty(path) ? null : path;
                        }
                    }
                }
                
                // Fallback: simple pattern matching for edge cases
                int vIndex = url.IndexOf("v=");
                // Reached when Uri parsing fails, e.g. a URL without a scheme, or when a matched
                // host held no ID. "youtube.com/watch?v=abc123&t=10" leaves "abc123&t=10", '&'
                // sits at index 6, giving "abc123".
                if (vIndex >= 0)
                {
                    string restString = url.Substring(vIndex + 2);
                    int endIndex = restString.Length;
                    
                    int ampIndex = restString.IndexOf("&");
                    if (ampIndex >= 0 && ampIndex < endIndex)
                        endIndex = ampIndex;
                        
                    int hashIndex = restString.IndexOf("#");
                    if (hashIndex >= 0 && hashIndex < endIndex)
                        endIndex = hashIndex;
                    
                    // Whichever of '&' or '#' comes first ends the ID; an empty remainder gives
                    // null.
                    return endIndex > 0 ? restString.Substring(0, endIndex) : null;
                }
                
                int shortIndex = url.IndexOf("youtu.be/");
                if (shortIndex >= 0)
                {
                    // 9 is the length of "youtu.be/"; "youtu.be/xyz?t=5" leaves "xyz?t=5", cut at
                    // '?' to "xyz".
                    string restString = url.Substring(shortIndex + 9);
                    int endIndex = restString.Length;
                    
                    int queryIndex = restString.IndexOf("?");
                    if (queryIndex >= 0 && queryIndex < endIndex)
                        endIndex = queryIndex;
                        
                    int hashIndex = restString.IndexOf("#");
                    if (hashIndex >= 0 && hashIndex < endIndex)
                        endIndex = hashIndex;
                    
                    return endIndex > 0 ? restString.Substring(0, endIndex) : null;
                }
            }
            catch (Exception ex)
            {
                // Any exception ends extraction with null, which callers treat as an invalid URL
                // or a cue for a timestamp name.
                LogWarning($"Error extracting video ID: {ex.Message}");
            }
            
            return null;
        }

        private int ParseQualityNumber(string quality)
        {
            if (string.IsNullOrEmpty(quality)) return 0;
            // Common formats: "480p", "720p", "medium", "small"
            var match = Regex.Match(quality, @"\d+");
            // Takes the first digit run: "1080p60" gives 1080; a run too long for int fails
            // TryParse and scores 0.
            if (match.Success && int.TryParse(match.Value, out int num)) return num;
            return 0;
        }

        /// <summary>
        /// Manually extract formatStreams array from JSON when JsonUtility fails.
        /// </summary>
        private InvidiousFormatStream[] ExtractFormatStreamsFromJson(string json)
        {
            var list = new List<InvidiousFormatStream>();

            try
            {
                // Look for URL strings in the formatStreams array only
                var urlRegex = new Regex(@"""url""\s*:\s*""([^""]+)""");
                // Only the named array's text is scanned, so URLs elsewhere in the reply are not
                // picked up.
                var matches = urlRegex.Matches(ArrayText(json, "formatStreams"));
                
                foreach (Match match in matches)
                {
                    if (match.Groups.Count > 1)
                    {
                        string url = match.Groups[1].Value;
                        // Values not starting with "http" are skipped, so relative paths never
                        // become download targets.
                        if (!string.IsNullOrEmpty(url) && url.StartsWith("http"))
                        {
                            // Only url is known: type is empty and the numeric fields stay 0, so
                            // the type filters in ParseInvidiousResponse match none of these
                            // entries.
                            list.Add(new InvidiousFormatStream { url = url, type = "" });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWarning($"Error extracting format streams: {ex.Message}");
            }

            // Null instead of an empty array, so ParseInvidiousResponse sees no streams and
            // reports that case.
            return list.Count > 0 ? list.ToArray() : null;
        }

        /// <summary>
        /// Manually extract adaptiveFormats array from JSON when JsonUtility fails.
        /// </summary>
        private InvidiousAdaptiveFormat[] ExtractAdaptiveFormatsFromJson(string json)
        {
            var list = new List<InvidiousAdaptiveFormat>();

            try
            {
                // This is a simplified extraction, from the adaptiveFormats array only
                var urlRegex = new Regex(@"""url""\s*:\s*""([^""]+)""");
                var matches = urlRegex.Matches(ArrayText(json, "adaptiveFormats"));
                
                foreach (Match match in matches)
                {
                    if (match.Groups.Count > 1)
                    {
                        string url = match.Groups[1].Value;
                        if (!string.IsNullOrEmpty(url) && url.StartsWith("http"))
                        {
                            // Same limits as the format-stream entries: an empty type and zero
                            // bitrate, with only the url set.
                            list.Add(new InvidiousAdaptiveFormat { url = url, type = "" });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogWarning($"Error extracting adaptive formats: {ex.Message}");
            }

            return list.Count > 0 ? list.ToArray() : null;
        }

        /// <summary>
        /// The text inside the named JSON array (its entries hold no arrays), or "" when it is missing.
        /// </summary>
        private static string ArrayText(string json, string key)
        {
            // The class [^\]]* stops at the first ']', so the whole array is captured only while
            // its entries contain no nested arrays; for "formatStreams":[{...},{...}] it returns
            // the text of the two objects.
            Match array = Regex.Match(json, $@"""{key}""\s*:\s*\[([^\]]*)\]");
            return array.Success ? array.Groups[1].Value : "";
        }

        #endregion

        #region Folder selection helpers
        /// <summary>
        /// Try to use StandaloneFileBrowser (SFB) via reflection if available in project.
        /// </summary>
        private bool TryOpenFolderPanelWithSfb(out string selectedFolder)
        {
            selectedFolder = null;
            // The assembly-qualified name is tried first; the bare name only resolves when the
            // type sits in the calling assembly or mscorlib, per Type.GetType.
            Type sfbType = Type.GetType("SFB.StandaloneFileBrowser, StandaloneFileBrowser") ?? Type.GetType("SFB.StandaloneFileBrowser");
            if (sfbType == null)
            {
                LogWarning("SFB not found (StandaloneFileBrowser).");
                return false;
            }

            // Looked up by name and binding flags only, so the argument list below must match the
            // method's parameters for Invoke to succeed.
            MethodInfo openMethod = sfbType.GetMethod("OpenFolderPanel", BindingFlags.Public | BindingFlags.Static);
            if (openMethod == null)
            {
                LogWarning("SFB found but OpenFolderPanel method not found.");
                return false;
            }

            string title = "Select Download Folder";
            string defaultPath = !string.IsNullOrEmpty(downloadFolder) 
                ? downloadFolder 
                : Application.dataPath;

            // Passed by position as title, starting directory and a false multiselect flag; a
            // mismatched signature makes Invoke throw, which SelectDownloadFolder catches.
            object[] parameters = new object[] { title, defaultPath, false };
            object result = openMethod.Invoke(null, parameters);
            // A non-array result, no entries, or an empty first path, as when the dialog is
            // cancelled, all return false.
            string[] paths = result as string[];
            if (paths != null && paths.Length > 0 && !string.IsNullOrEmpty(paths[0]))
            {
                selectedFolder = paths[0];
                return true;
            }
            return false;
        }

        private void FallbackFolderSelectionRuntime(string reason)
        {
            // Simple fallback: set to persistentDataPath if no folder is set
            if (string.IsNullOrEmpty(downloadFolder))
            {
                // An existing folder is kept; only an empty setting is replaced.
                downloadFolder = Application.persistentDataPath;
            }

            LogWarning($"{reason} Fallback to: {downloadFolder}");
        }
        #endregion

        #region Logging and Failure Handler

        private void Log(string msg)
        {
            // Silent unless debugMode is on; the component passed as context lets the console
            // select its GameObject.
            if (debugMode) Debug.Log($"[YoutubeDownloader] {msg}", this);
        }

        private void LogWarning(string msg)
        {
            if (debugMode) Debug.LogWarning($"[YoutubeDownloader] {msg}", this);
        }

        private void Fail(string error)
        {
            if (debugMode) Debug.LogError($"[YoutubeDownloader] {error}", this);
            // The event fires whether or not debugMode is on; only the console output is gated.
            OnDownloadError?.Invoke(error);
        }

        /// <summary>
        /// Generic so the null-or-empty check works for both stream array types.
        /// </summary>
        private static bool IsNullOrEmpty<T>(T[] arr)
        {
            return arr == null || arr.Length == 0;
        }
        #endregion
    }
}

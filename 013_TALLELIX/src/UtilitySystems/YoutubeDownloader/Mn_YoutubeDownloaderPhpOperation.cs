using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using TALLELIX.Api.PhpConnectionSystem;
using TALLELIX.UtilitySystems.FolderPathSystem;

namespace TALLELIX.UtilitySystems.YoutubeDownloader
{
    /// <summary>
    /// PHP operation component for downloading YouTube videos through a PHP endpoint.
    /// Integrates with PhpConnectionSystem to handle URL fetching and file downloading.
    /// </summary>
    [DisallowMultipleComponent]
    public class Mn_YoutubeDownloaderPhpOperation : Mn_PhpOperationBase
    {
        #region Inspector Fields

        [Header("YouTube Download Settings")]
        [Tooltip("URL completo del video YouTube da scaricare (es: https://www.youtube.com/watch?v=...)")]
        [SerializeField]
        private string youtubeUrl = "";

        [Tooltip("Formato di download: MP3 (solo audio) o MP4 (video completo)")]
        [SerializeField]
        private Mn_YoutubeDownloader.DownloadFormat downloadFormat = Mn_YoutubeDownloader.DownloadFormat.MP3;

        [Header("Download Folder")]
        [Tooltip("Cartella locale dove salvare il file scaricato")]
        [FolderPath]
        [SerializeField]
        private string downloadFolder = "";

        [Header("Events")]
        [Tooltip("Evento chiamato quando il download è completato con successo. Passa il percorso completo del file salvato.")]
        [SerializeField]
        public UnityEvent<string> OnDownloadSuccess;

        [Tooltip("Evento chiamato in caso di errore durante il download. Passa il messaggio di errore.")]
        [SerializeField]
        public UnityEvent<string> OnDownloadError;

        #endregion

        #region Public API

        /// <summary>
        /// Sets the YouTube video URL to download.
        /// </summary>
        public void SetYoutubeUrl(string url)
        {
            // Null is stored as empty so that later string checks do not need to handle null; an
            // empty URL is rejected when the form is built.
            youtubeUrl = url ?? string.Empty;
        }

        /// <summary>
        /// Gets the current YouTube URL.
        /// </summary>
        public string GetYoutubeUrl()
        {
            return youtubeUrl;
        }

        /// <summary>
        /// Sets the download format (MP3 or MP4).
        /// </summary>
        public void SetDownloadFormat(Mn_YoutubeDownloader.DownloadFormat format)
        {
            downloadFormat = format;
        }

        /// <summary>
        /// Gets the current download format.
        /// </summary>
        public Mn_YoutubeDownloader.DownloadFormat GetDownloadFormat()
        {
            return downloadFormat;
        }

        /// <summary>
        /// Sets the download folder path.
        /// </summary>
        public void SetDownloadFolder(string folder)
        {
            // As with the URL, null becomes empty, and BuildFormData rejects a blank folder before
            // any request is made.
            downloadFolder = folder ?? string.Empty;
        }

        /// <summary>
        /// Gets the current download folder path.
        /// </summary>
        public string GetDownloadFolder()
        {
            return downloadFolder;
        }

        /// <summary>
        /// Starts the YouTube download operation.
        /// </summary>
        [ContextMenu("Download Video via PHP")]
        public void DownloadVideo()
        {
            // Execute drives BuildFormData and ExecuteOperation, so validation errors come from
            // there rather than from this call.
            Execute();
        }

        #endregion

        #region PhpOperationBase Implementation

        /// <summary>
        /// Builds the WWWForm data for YouTube download request.
        /// </summary>
        protected override WWWForm BuildFormData()
        {
            // These exceptions abort the request before anything is sent. Both checks reject
            // whitespace-only values, which the setters let through.
            if (string.IsNullOrWhiteSpace(youtubeUrl))
            {
                throw new Exception("[Mn_YoutubeDownloaderPhpOperation] YouTube URL is empty.");
            }

            if (string.IsNullOrWhiteSpace(downloadFolder))
            {
                throw new Exception("[Mn_YoutubeDownloaderPhpOperation] Download folder is not set.");
            }

            // Normalize YouTube URL to standard format (remove extra parameters like &pp=... or &t=...)
            string normalizedUrl = NormalizeYouTubeUrl(youtubeUrl);
            
            // Convert format enum to string
            string format = downloadFormat == Mn_YoutubeDownloader.DownloadFormat.MP3 ? "mp3" : "mp4";

            // Form-data POST request with url and format parameters
            WWWForm form = new WWWForm();
            form.AddField("url", normalizedUrl);
            form.AddField("format", format);

            if (debugMode)
            {
                Debug.Log($"[YoutubeDownloaderPHP] Building form: url={normalizedUrl}, format={format}", this);
            }

            return form;
        }

        /// <summary>
        /// Executes the YouTube download operation after form data is built and token is validated.
        /// </summary>
        protected override void ExecuteOperation(WWWForm formData)
        {
            SendRequest(formData);
        }

        /// <summary>
        /// Intercepts the raw JSON response to extract download URL and metadata.
        /// </summary>
        protected override void OnRawJsonReceived(string jsonResponse)
        {
            // The base handler runs first, so any status handling it does, such as
            // OnSuccessResponse or OnFailureResponse, happens before this method parses the same
            // JSON.
            base.OnRawJsonReceived(jsonResponse);

            if (debugMode)
            {
                Debug.Log($"[YoutubeDownloaderPHP] Raw JSON received: {jsonResponse}", this);
            }

            try
            {
                // Parse the PHP response
                // Expected: {"status":"success","download":"URL","title":"...","duration":"...","filesize":"..."}
                YoutubeDownloadPhpResponse apiResponse = JsonUtility.FromJson<YoutubeDownloadPhpResponse>(jsonResponse);

                // Every exit from this handler raises exactly one of OnDownloadError or the
                // download coroutine. Listeners get no error event for a request that then goes on
                // downloading.
                if (apiResponse == null)
                {
                    string errorMsg = "Failed to parse PHP response JSON.";
                    if (debugMode)
                    {
                        Debug.LogError($"[YoutubeDownloaderPHP] {errorMsg}. JSON: {jsonResponse}", this);
                    }
                    OnDownloadError?.Invoke(errorMsg);
                    return;
                }

                // Check for error status
                if (!string.IsNullOrEmpty(apiResponse.status) && 
                    !apiResponse.status.Equals("success", StringComparison.OrdinalIgnoreCase))
                {
                    string errorMsg = string.IsNullOrWhiteSpace(apiResponse.message) 
                        ? $"PHP operation failed with status: {apiResponse.status}" 
                        : apiResponse.message;
                    if (debugMode)
                    {
                        Debug.LogError($"[YoutubeDownloaderPHP] {errorMsg}", this);
                    }
                    OnDownloadError?.Invoke(errorMsg);
                    return;
                }

                // Extract download URL
                if (string.IsNullOrWhiteSpace(apiResponse.download))
                {
                    string errorMsg = "PHP response does not contain a download URL.";
                    if (debugMode)
                    {
                        Debug.LogError($"[YoutubeDownloaderPHP] {errorMsg}. Response: {jsonResponse}", this);
                    }
                    OnDownloadError?.Invoke(errorMsg);
                    return;
                }

                if (debugMode)
                {
                    Debug.Log($"[YoutubeDownloaderPHP] Download URL received: {apiResponse.download}", this);
                    if (!string.IsNullOrEmpty(apiResponse.title))
                    {
                        Debug.Log($"[YoutubeDownloaderPHP] Video title: {apiResponse.title}", this);
                    }
                    if (!string.IsNullOrEmpty(apiResponse.duration))
                    {
                        Debug.Log($"[YoutubeDownloaderPHP] Duration: {apiResponse.duration}", this);
                    }
                    if (!string.IsNullOrEmpty(apiResponse.filesize))
                    {
                        Debug.Log($"[YoutubeDownloaderPHP] File size: {apiResponse.filesize}", this);
                    }
                }

                // Start download coroutine
                StartCoroutine(DownloadFileCoroutine(apiResponse.download));
            }
            catch (Exception ex)
            {
                string errorMsg = $"Failed to parse PHP response: {ex.Message}";
                if (debugMode)
                {
                    Debug.LogError($"[YoutubeDownloaderPHP] {errorMsg}. JSON: {jsonResponse}", this);
                }
                OnDownloadError?.Invoke(errorMsg);
            }
        }

        /// <summary>
        /// Handles successful API response (after status is validated).
        /// </summary>
        protected override void OnSuccessResponse(PhpResponse response)
        {
            // Success handling happens in OnRawJsonReceived, where the download link is read. This
            // override adds nothing beyond the base behaviour.
            base.OnSuccessResponse(response);
        }

        /// <summary>
        /// Handles failed API response (after status is validated).
        /// </summary>
        protected override void OnFailureResponse(PhpResponse response)
        {
            base.OnFailureResponse(response);

            // A blank server message is replaced so that OnDownloadError never receives an empty
            // string from this path.
            string errorMessage = string.IsNullOrWhiteSpace(response.message)
                ? "Unknown error occurred during PHP operation."
                : response.message;

            if (debugMode)
            {
                Debug.LogError($"[YoutubeDownloaderPHP] PHP operation failed: {errorMessage}", this);
            }

            OnDownloadError?.Invoke(errorMessage);
        }

        #endregion

        #region Download File

        /// <summary>
        /// Coroutine to download the file from the provided URL (MP3 or MP4).
        /// </summary>
        private IEnumerator DownloadFileCoroutine(string downloadUrl)
        {
            string formatType = downloadFormat == Mn_YoutubeDownloader.DownloadFormat.MP3 ? "MP3" : "MP4";
            
            if (debugMode)
            {
                Debug.Log($"[YoutubeDownloaderPHP] Downloading {formatType} from: {downloadUrl}", this);
            }

            // Download the file directly with a simple GET request
            using (UnityWebRequest www = UnityWebRequest.Get(downloadUrl))
            {
                // The coroutine belongs to this component, so disabling or destroying it stops the
                // download and raises no event at all.
                yield return www.SendWebRequest();

                if (www.result != UnityWebRequest.Result.Success)
                {
                    string errorMsg = $"File download failed: {www.error}";
                    if (debugMode)
                    {
                        Debug.LogError($"[YoutubeDownloaderPHP] {errorMsg}", this);
                    }
                    OnDownloadError?.Invoke(errorMsg);
                    yield break;
                }

                // Get the downloaded file data
                byte[] fileData = www.downloadHandler.data;
                // A successful result can still carry an empty body. That is reported as an error
                // so that a zero-byte file is never saved.
                if (fileData == null || fileData.Length == 0)
                {
                    string errorMsg = "Downloaded file data is empty.";
                    if (debugMode)
                    {
                        Debug.LogError($"[YoutubeDownloaderPHP] {errorMsg}", this);
                    }
                    OnDownloadError?.Invoke(errorMsg);
                    yield break;
                }

                // Save file to downloadFolder, named after the video (the download link names no video)
                SaveFile(fileData, youtubeUrl);
            }
        }

        /// <summary>
        /// Saves the downloaded file data to the specified folder.
        /// </summary>
        private void SaveFile(byte[] fileData, string sourceUrl)
        {
            try
            {
                // Ensure directory exists
                if (!Directory.Exists(downloadFolder))
                {
                    Directory.CreateDirectory(downloadFolder);
                    if (debugMode)
                    {
                        Debug.Log($"[YoutubeDownloaderPHP] Created directory: {downloadFolder}", this);
                    }
                }

                // Generate file name from sourceUrl or use a default name
                string fileName = GenerateFileName(sourceUrl);
                string filePath = Path.Combine(downloadFolder, fileName);

                // Ensure unique filename
                if (File.Exists(filePath))
                {
                    string nameWithoutExt = Path.GetFileNameWithoutExtension(fileName);
                    string extension = Path.GetExtension(fileName);
                    int counter = 1;
                    // Numbered suffixes are tried in order, so if "abc.mp4" and "abc_1.mp4" exist
                    // the file is saved as "abc_2.mp4". The loop stops once counter reaches 1000,
                    // so the last name it tries is "abc_999.mp4".
                    do
                    {
                        fileName = $"{nameWithoutExt}_{counter}{extension}";
                        filePath = Path.Combine(downloadFolder, fileName);
                        counter++;
                    } while (File.Exists(filePath) && counter < 1000);
                }

                // Write file
                File.WriteAllBytes(filePath, fileData);

                if (debugMode)
                {
                    Debug.Log($"[YoutubeDownloaderPHP] File saved successfully: {filePath} ({fileData.Length} bytes)", this);
                }

                // Listeners receive the final path, including any numeric suffix, not the name
                // first generated.
                OnDownloadSuccess?.Invoke(filePath);
            }
            catch (Exception ex)
            {
                string errorMsg = $"Failed to save file: {ex.Message}";
                if (debugMode)
                {
                    Debug.LogError($"[YoutubeDownloaderPHP] {errorMsg}", this);
                }
                OnDownloadError?.Invoke(errorMsg);
            }
        }

        /// <summary>
        /// Generates a filename from the source URL or creates a default name with appropriate extension.
        /// </summary>
        private string GenerateFileName(string sourceUrl)
        {
            // Try to extract video ID from the URL for filename
            string videoId = ExtractVideoId(sourceUrl);
            string timestamp, extension;
            
            // The extracted ID becomes part of a path under downloadFolder. It is used only when
            // IsPlainFileName accepts it; anything else falls back to a timestamp name.
            if (!string.IsNullOrEmpty(videoId) && IsPlainFileName(videoId))
            {
                extension = downloadFormat == Mn_YoutubeDownloader.DownloadFormat.MP3 ? ".mp3" : ".mp4";
                return $"{videoId}{extension}";
            }

            // Fallback to timestamp-based name
            timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            extension = downloadFormat == Mn_YoutubeDownloader.DownloadFormat.MP3 ? ".mp3" : ".mp4";
            return $"youtube_download_{timestamp}{extension}";
        }

        /// <summary>
        /// Returns true if the name is a single file name without directory parts.
        /// </summary>
        private static bool IsPlainFileName(string name)
        {
            // "." and ".." contain no invalid characters, yet combined with the folder they would
            // point at the folder itself or its parent.
            if (name == "." || name == "..")
                return false;
            // GetInvalidFileNameChars differs by platform, so the explicit separator check below
            // still rejects '/', '\\' and ':' on systems where they would otherwise be allowed.
            if (name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return false;
            if (name.IndexOf('/') >= 0 || name.IndexOf('\\') >= 0 || name.IndexOf(':') >= 0)
                return false;
            return true;
        }

        /// <summary>
        /// Normalizes YouTube URL to standard format: https://www.youtube.com/watch?v=VIDEO_ID
        /// Removes extra parameters like &pp=..., &t=..., etc.
        /// </summary>
        private string NormalizeYouTubeUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
                return url;

            string videoId = ExtractVideoId(url);
            if (!string.IsNullOrEmpty(videoId))
            {
                return $"https://www.youtube.com/watch?v={videoId}";
            }

            // If we can't extract video ID, return original URL
            return url;
        }

        /// <summary>
        /// Extracts video ID from various YouTube URL formats.
        /// Supports: youtube.com/watch?v=ID, youtu.be/ID, etc.
        /// </summary>
        private string ExtractVideoId(string url)
        {
            if (string.IsNullOrEmpty(url))
                return null;

            try
            {
                // Try to parse as URI first
                if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
                {
                    // Contains is a substring test, so hosts like "m.youtube.com" and
                    // "music.youtube.com" also match this branch.
                    if (uri.Host.Contains("youtube.com"))
                    {
                        string query = uri.Query;
                        if (!string.IsNullOrEmpty(query))
                        {
                            // uri.Query excludes the fragment, so a "#t=..." after the query is
                            // already gone. The hash check below covers a '#' that ends up inside
                            // the value.
                            string[] parts = query.TrimStart('?').Split('&');
                            foreach (string part in parts)
                            {
                                // Query parts are matched exactly at "v=", so a parameter such as
                                // "xv=" is not taken for the ID here. The string fallback below
                                // has no such restriction.
                                if (part.StartsWith("v="))
                                {
                                    string videoId = part.Substring(2);
                                    // Remove any trailing fragment after ID (like #t=...)
                                    int hashIndex = videoId.IndexOf('#');
                                    if (hashIndex >= 0)
                                        videoId = videoId.Substring(0, hashIndex);
                                    if (!string.IsNullOrEmpty(videoId))
                                        return videoId;
                                }
                            }
                        }
                    }
                    else if (uri.Host.Contains("youtu.be"))
                    {
                        string path = uri.AbsolutePath.TrimStart('/');
                        if (!string.IsNullOrEmpty(path))
                        {
                            // Remove any trailing parameters
                            int questionIndex = path.IndexOf('?');
                            if (questionIndex >= 0)
                                path = path.Substring(0, questionIndex);
                            int hashIndex = path.IndexOf('#');
                            if (hashIndex >= 0)
                                path = path.Substring(0, hashIndex);
                            if (!string.IsNullOrEmpty(path))
                                return path;
                        }
                    }
                }

                // Fallback: simple string parsing
                int vIndex = url.IndexOf("v=");
                if (vIndex >= 0)
                {
                    string videoId = url.Substring(vIndex + 2);
                    int endIndex = videoId.Length;
                    int ampIndex = videoId.IndexOf("&");
                    if (ampIndex >= 0 && ampIndex < endIndex)
                        endIndex = ampIndex;
                    int hashIndex = videoId.IndexOf("#");
                    if (hashIndex >= 0 && hashIndex < endIndex)
                        endIndex = hashIndex;
                    // With "v=" at the very end, or directly followed by '&' or '#', endIndex is 0
                    // and no ID is returned.
                    if (endIndex > 0)
                        return videoId.Substring(0, endIndex);
                }
            }
            catch (Exception ex)
            {
                if (debugMode)
                {
                    Debug.LogWarning($"[YoutubeDownloaderPHP] Error extracting video ID: {ex.Message}", this);
                }
            }

            // A null result tells callers to keep the original URL or to use the timestamp name.
            return null;
        }

        #endregion

        #region Nested Classes

        /// <summary>
        /// Data structure representing the PHP download response.
        /// </summary>
        [Serializable]
        private class YoutubeDownloadPhpResponse : PhpResponse
        {
            public string download;
            public string title;
            public string duration;
            public string filesize;
        }

        #endregion
    }
}

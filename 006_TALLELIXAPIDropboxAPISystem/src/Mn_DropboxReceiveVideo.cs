/*
 * Downloads video files from Dropbox into a local cache folder and, in Play Mode, can hand each
 * one to a VideoPlayer. Each public download method runs ValidateReady, which builds the shared
 * DropboxApiClient lazily and checks the credentials, then starts a coroutine through
 * DropboxCoroutineRunner. Every download writes the bytes to disk and raises
 * onDownloadedLocalPath. Then, depending on videoPlayerSpawnMode, it creates a child VideoPlayer,
 * reconfigures the linked one or does nothing, and raises onVideoPlayerReady when it has a player.
 * The folder request lists the working root and fetches each entry with a video extension in turn.
 * Failures go through Fail, which raises onDownloadError and logs a warning.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;
using TALLELIX.UtilitySystems.FolderPathSystem;

namespace TALLELIX.API.DropboxAPISystem
{
    [DisallowMultipleComponent]
    public class Mn_DropboxReceiveVideo : MonoBehaviour
    {
        /// <summary>
        /// Sets what happens in Play Mode after a file is cached. None only reports the path.
        /// AutoAsChild adds a new child object with its own player for every download. UseLinked
        /// points linkedVideoPlayer at the newest file.
        /// </summary>
        public enum VideoPlayerSpawnMode
        {
            None,
            AutoAsChild,
            UseLinked
        }
        
        [Header("Credentials")]
        [SerializeField] private SO_DropboxCredentials credentials;

        [Header("Working Folder Override")]
        [FolderPath]
        [SerializeField] private string workingFolderOverride = "";
        /// <summary>
        /// The override folder replaces the credentials' default folder only while this is true and
        /// the folder text is non-blank.
        /// </summary>
        [SerializeField] private bool useWorkingFolderOverride = false;

        [Header("Video Player (Play Mode only)")]
        [SerializeField] private VideoPlayerSpawnMode videoPlayerSpawnMode = VideoPlayerSpawnMode.AutoAsChild;
        /// <summary>
        /// Only read in UseLinked mode. If it is null there, a warning is logged directly, without
        /// raising onDownloadError.
        /// </summary>
        [SerializeField] private VideoPlayer linkedVideoPlayer;

        [Header("Events")]
        public StringEvent onDownloadedLocalPath;
        public VideoPlayerEvent onVideoPlayerReady;
        public StringEvent onDownloadError;

        /// <summary>
        /// ValidateReady builds this once credentials exist, before the key check, and later
        /// requests reuse it.
        /// </summary>
        private DropboxApiClient _client;

        // ---------------- PUBLIC API ----------------

        public void DownloadVideoAtAbsolutePath(string dropboxPath)
        {
            // Validation runs before the path check, so a missing credentials asset is reported
            // first.
            if (!ValidateReady()) return;

            if (string.IsNullOrWhiteSpace(dropboxPath))
            {
                Fail("DownloadVideoAtAbsolutePath: path is empty.");
                return;
            }

            // Absolute paths are only normalized; the working root is not applied.
            DropboxCoroutineRunner.Run(DownloadAndCacheVideoCoroutine(DropboxPath.Normalize(dropboxPath)));
        }

        public void DownloadVideoAtRelativePath(string relativeToWorkingRoot)
        {
            if (!ValidateReady()) return;

            if (string.IsNullOrWhiteSpace(relativeToWorkingRoot))
            {
                Fail("DownloadVideoAtRelativePath: path is empty.");
                return;
            }

            // The relative part is joined to the working root as it is at call time.
            var abs = DropboxPath.Combine(GetWorkingRoot(), relativeToWorkingRoot);
            DropboxCoroutineRunner.Run(DownloadAndCacheVideoCoroutine(abs));
        }

        public void DownloadAllVideosInWorkingFolderOnce()
        {
            if (!ValidateReady()) return;

            DropboxCoroutineRunner.Run(ListAndDownloadVideosCoroutine());
        }

        public void SetWorkingFolderOverrideEnabled(bool enabled) => useWorkingFolderOverride = enabled;

        public void SetWorkingFolderOverride(string absoluteDropboxFolder) =>
            workingFolderOverride = absoluteDropboxFolder ?? string.Empty;

        /// <summary>
        /// The mode is read only after a file has been cached, so a change also affects downloads
        /// already in progress.
        /// </summary>
        public void SetVideoPlayerSpawnMode(VideoPlayerSpawnMode mode) => videoPlayerSpawnMode = mode;

        public void SetLinkedVideoPlayer(VideoPlayer vp) => linkedVideoPlayer = vp;

        public string GetWorkingRoot()
        {
            // Precedence is: an enabled, non-blank override, then the credentials' default folder,
            // then "/".
            if (useWorkingFolderOverride && !string.IsNullOrWhiteSpace(workingFolderOverride))
                return DropboxPath.NormalizeFolder(workingFolderOverride);

            if (credentials == null || string.IsNullOrWhiteSpace(credentials.DefaultFolderPath))
                return "/";

            return DropboxPath.NormalizeFolder(credentials.DefaultFolderPath);
        }

        // ---------------- COROUTINES ----------------

        private IEnumerator ListAndDownloadVideosCoroutine()
        {
            bool done = false;
            List<DropboxApiClient.ListEntry> entries = null;

            // A non-recursive listing. Both callbacks set done, and entries stays null only when
            // the error callback ran.
            yield return _client.ListFolder(GetWorkingRoot(), false,
                list =>
                {
                    entries = list;
                    done = true;
                },
                err =>
                {
                    Fail(err);
                    done = true;
                });

            // Any error has already been reported by Fail.
            if (!done || entries == null) yield break;

            foreach (var e in entries)
            {
                if (e == null || e.is_folder) continue;

                var ext = Path.GetExtension(e.path_display);
                if (!IsVideoExtension(ext)) continue;

                // Files are downloaded one at a time in listing order. A failed file is reported
                // and skipped, and the loop continues.
                yield return DownloadAndCacheVideoCoroutine(e.path_display);
            }
        }

        private IEnumerator DownloadAndCacheVideoCoroutine(string dropboxPath)
        {
            bool completed = false;
            byte[] data = null;

            yield return _client.DownloadBytes(dropboxPath,
                bytes =>
                {
                    data = bytes;
                    completed = true;
                },
                err =>
                {
                    Fail(err);
                    completed = true;
                });

            // An empty payload ends here without any event.
            if (!completed || data == null || data.Length == 0) yield break;

            // Only the file name is used for the cache file, so equal names from different Dropbox
            // folders overwrite each other. Unlike the photo receiver, no extension is added.
            var localPath = SaveBytesToCache(data, dropboxPath);
            if (string.IsNullOrEmpty(localPath))
            {
                Fail("Failed to write cached video.");
                yield break;
            }

            // Always expose local path (works in Edit mode too)
            onDownloadedLocalPath?.Invoke(localPath);

            // Create/assign VideoPlayer only in Play Mode (avoids Editor preview overhead)
            if (Application.isPlaying)
            {
                // Outside Play Mode this block is skipped, so only the path event fires.
                VideoPlayer vp = null;

                switch (videoPlayerSpawnMode)
                {
                    case VideoPlayerSpawnMode.AutoAsChild:
                        // Every call adds another child GameObject, and nothing here removes
                        // earlier ones.
                        vp = CreateVideoPlayer(localPath, dropboxPath);
                        break;

                    case VideoPlayerSpawnMode.UseLinked:
                        if (linkedVideoPlayer != null)
                        {
                            vp = linkedVideoPlayer;
                            // The same linked player is reused, so a later download replaces its
                            // url and starts preparation again.
                            SetupVideoPlayer(vp, localPath);
                        }
                        else
                        {
                            Debug.LogWarning("[TALLELIX/Dropbox] UseLinked mode selected but linkedVideoPlayer is null.", this);
                        }
                        break;

                    case VideoPlayerSpawnMode.None:
                        // do nothing
                        break;
                }

                // Listeners get the player right after Prepare was called, so preparation may
                // still be running.
                if (vp != null)
                    onVideoPlayerReady?.Invoke(vp);
            }
        }

        // ---------------- INTERNAL ----------------

        private bool ValidateReady()
        {
            if (credentials == null) { Fail("Missing DropboxCredentialsSO."); return false; }

            // The client is created before the key check and kept even when this method returns
            // false.
            if (_client == null) _client = new DropboxApiClient(credentials);

            if (string.IsNullOrWhiteSpace(credentials.AppKey) ||
                string.IsNullOrWhiteSpace(credentials.AppSecret) ||
                string.IsNullOrWhiteSpace(credentials.RefreshToken))
            {
                Fail("Missing AppKey/AppSecret/RefreshToken in credentials.");
                return false;
            }

            return true;
        }

        private string SaveBytesToCache(byte[] data, string dropboxPath)
        {
            try
            {
                var dir = GetCacheDirectory();
                // CreateDirectory leaves an existing folder as it is and also creates any missing
                // parent folders.
                Directory.CreateDirectory(dir);

                var name = SanitizeFileName(Path.GetFileName(dropboxPath));
                var full = Path.Combine(dir, name);
                File.WriteAllBytes(full, data);
                return full;
            }
            catch (Exception ex)
            {
                Fail("SaveBytesToCache failed: " + ex.Message);
                return null;
            }
        }

        private string GetCacheDirectory()
        {
            // This override folder is the same one the photo receiver reads. Without it, videos go
            // under persistentDataPath/DropboxCache/Videos.
            if (credentials != null && credentials.UseLocalCacheOverride && !string.IsNullOrWhiteSpace(credentials.LocalCacheFolder))
                return credentials.LocalCacheFolder.Trim();

            return Path.Combine(Application.persistentDataPath, "DropboxCache", "Videos");
        }

        private VideoPlayer CreateVideoPlayer(string localPath, string dropboxPath)
        {
            try
            {
                // The object name carries the file name without its extension; for example,
                // "/clips/Intro.mp4" gives "TALLELIX_DropboxVideo_Intro". Passing false to
                // SetParent keeps the new object's identity local transform under this object.
                var go = new GameObject("TALLELIX_DropboxVideo_" + Path.GetFileNameWithoutExtension(dropboxPath));
                go.transform.SetParent(transform, false);

                var vp = go.AddComponent<VideoPlayer>();
                SetupVideoPlayer(vp, localPath);

                return vp;
            }
            catch (Exception ex)
            {
                // On failure the error is reported and null is returned, so onVideoPlayerReady is
                // skipped.
                Fail("CreateVideoPlayer failed: " + ex.Message);
                return null;
            }
        }

        private void SetupVideoPlayer(VideoPlayer vp, string localPath)
        {
            // A null player is ignored without reporting anything.
            if (vp == null) return;

            // Local playback
            vp.source = VideoSource.Url;
            vp.url = localPath;
            // With playOnAwake off, the clip is prepared but not started, so callers have to call
            // Play themselves.
            vp.playOnAwake = false;

            // Prepare starts loading in the background and returns at once.
            vp.Prepare();
        }

        private void Fail(string msg)
        {
            // The prefix check keeps already-tagged messages from being tagged twice.
            var m = msg.StartsWith("[TALLELIX/Dropbox]") ? msg : "[TALLELIX/Dropbox] " + msg;
            onDownloadError?.Invoke(m);
            Debug.LogWarning(m, this);
        }

        private static bool IsVideoExtension(string ext)
        {
            if (string.IsNullOrWhiteSpace(ext)) return false;
            // Lower-casing makes the match case-insensitive, so ".MP4" passes.
            ext = ext.ToLowerInvariant();

            // Common formats; actual playback support depends on platform codecs.
            return ext == ".mp4" || ext == ".mov" || ext == ".m4v" || ext == ".webm" || ext == ".mkv" ||
                   ext == ".avi" || ext == ".wmv" || ext == ".mpeg" || ext == ".mpg" || ext == ".ogv";
        }

        private static string SanitizeFileName(string name)
        {
            // A blank name becomes "video.mp4". Characters that the platform rejects in file names
            // are replaced with '_'.
            if (string.IsNullOrWhiteSpace(name)) return "video.mp4";
            foreach (var c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name;
        }

        // Events
        [Serializable] public class StringEvent : UnityEvent<string> { }
        [Serializable] public class VideoPlayerEvent : UnityEvent<VideoPlayer> { }
    }
}

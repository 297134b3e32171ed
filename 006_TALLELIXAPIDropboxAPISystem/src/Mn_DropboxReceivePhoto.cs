/*
 * Downloads image files from Dropbox through a DropboxApiClient, writes each one to a local cache
 * folder and turns it into a centred Sprite. Each public download method first runs ValidateReady,
 * which builds the shared client lazily and checks the credentials, then hands a coroutine to
 * DropboxCoroutineRunner. A single-file request either normalizes the path as given or joins it to
 * the working root. The folder request lists the working root and downloads each entry with an
 * image extension, one after another. Failures go through Fail, which raises onDownloadError and
 * logs a warning; a success raises onPhotoSpriteReady and then onDownloadedLocalPath.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using TALLELIX.UtilitySystems.FolderPathSystem;

namespace TALLELIX.API.DropboxAPISystem
{
    [DisallowMultipleComponent]
    public class Mn_DropboxReceivePhoto : MonoBehaviour
    {
        [Header("Credentials")]
        [SerializeField] private SO_DropboxCredentials credentials;

        [Header("Working Folder Override")]
        [FolderPath]
        [SerializeField] private string workingFolderOverride = "";
        [SerializeField] private bool useWorkingFolderOverride = false;

        [Header("Events")]
        public SpriteEvent onPhotoSpriteReady;
        public StringEvent onDownloadedLocalPath;
        public StringEvent onDownloadError;

        /// <summary>
        /// ValidateReady builds this once the credentials asset is assigned, even if the key check
        /// then fails, and every later request from this component reuses it.
        /// </summary>
        private DropboxApiClient _client;

        // ---------------- PUBLIC API ----------------

        public void DownloadPhotoAtAbsolutePath(string dropboxPath)
        {
            // Validation runs before the path check, so a missing credentials asset is reported
            // even when the path is also empty.
            if (!ValidateReady()) return;

            if (string.IsNullOrWhiteSpace(dropboxPath))
            {
                Fail("DownloadPhotoAtAbsolutePath: path is empty.");
                return;
            }

            // Absolute paths are only normalized; the working root is not applied to them.
            DropboxCoroutineRunner.Run(DownloadAndCachePhotoCoroutine(DropboxPath.Normalize(dropboxPath)));
        }

        public void DownloadPhotoAtRelativePath(string relativeToWorkingRoot)
        {
            if (!ValidateReady()) return;

            if (string.IsNullOrWhiteSpace(relativeToWorkingRoot))
            {
                Fail("DownloadPhotoAtRelativePath: path is empty.");
                return;
            }

            // The relative part is joined to whatever GetWorkingRoot returns at call time, so
            // toggling the override changes where later calls read from.
            var abs = DropboxPath.Combine(GetWorkingRoot(), relativeToWorkingRoot);
            DropboxCoroutineRunner.Run(DownloadAndCachePhotoCoroutine(abs));
        }

        public void DownloadAllPhotosInWorkingFolderOnce()
        {
            if (!ValidateReady()) return;

            DropboxCoroutineRunner.Run(ListAndDownloadPhotosCoroutine());
        }

        public void SetWorkingFolderOverrideEnabled(bool enabled) => useWorkingFolderOverride = enabled;

        public void SetWorkingFolderOverride(string absoluteDropboxFolder) =>
            workingFolderOverride = absoluteDropboxFolder ?? string.Empty;

        public string GetWorkingRoot()
        {
            // Precedence is: an enabled, non-blank override, then the credentials' default folder,
            // then "/". For example, an override that is enabled but set to "  " falls through to
            // the default folder.
            if (useWorkingFolderOverride && !string.IsNullOrWhiteSpace(workingFolderOverride))
                return DropboxPath.NormalizeFolder(workingFolderOverride);

            if (credentials == null || string.IsNullOrWhiteSpace(credentials.DefaultFolderPath))
                return "/";

            return DropboxPath.NormalizeFolder(credentials.DefaultFolderPath);
        }

        // ---------------- COROUTINES ----------------

        private IEnumerator ListAndDownloadPhotosCoroutine()
        {
            bool done = false;
            List<DropboxApiClient.ListEntry> entries = null;

            // The listing is not recursive. Both callbacks set done, and entries stays null only
            // on the error path, so the check below can tell the two outcomes apart.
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

            // Any error has already gone through Fail, so this stops without downloading anything.
            if (!done || entries == null) yield break;

            foreach (var e in entries)
            {
                if (e == null || e.is_folder) continue;

                var ext = Path.GetExtension(e.path_display);
                if (!IsImageExtension(ext)) continue;

                // Yielding the nested coroutine downloads files one at a time in listing order. A
                // file that fails is reported inside that coroutine, and the loop moves on to the
                // next entry.
                yield return DownloadAndCachePhotoCoroutine(e.path_display);
            }
        }

        private IEnumerator DownloadAndCachePhotoCoroutine(string dropboxPath)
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

            // An empty payload stops here with no Fail call and no event.
            if (!completed || data == null || data.Length == 0) yield break;

            // The cache file is written before decoding, so bytes that later fail to decode still
            // remain on disk.
            var localPath = SaveBytesToCache(data, dropboxPath);
            if (string.IsNullOrEmpty(localPath))
            {
                Fail("Failed to write cached photo.");
                yield break;
            }

            // Convert to Texture2D + Sprite
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            // LoadImage replaces the 2x2 placeholder size with the image's own dimensions, so the
            // Rect below covers the whole picture.
            var ok = tex.LoadImage(data);

            if (!ok)
            {
                Fail("Failed to decode image bytes.");
                yield break;
            }

            // A pivot of (0.5, 0.5) centres the sprite. For example, a 640x480 image yields
            // Rect(0, 0, 640, 480).
            var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));

            // Sprite listeners run before path listeners.
            onPhotoSpriteReady?.Invoke(sprite);
            onDownloadedLocalPath?.Invoke(localPath);
        }

        // ---------------- INTERNAL ----------------

        private bool ValidateReady()
        {
            if (credentials == null) { Fail("Missing DropboxCredentialsSO."); return false; }

            // The client is created before the key check and is kept even when this method returns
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
                Directory.CreateDirectory(dir);

                // Only the last segment of the Dropbox path is kept. So "/Trips/a.jpg" and
                // "/Home/a.jpg" both become a.jpg, and File.WriteAllBytes lets the later download
                // overwrite the earlier one.
                var name = SanitizeFileName(Path.GetFileName(dropboxPath));
                var full = Path.Combine(dir, EnsureImageExtension(name));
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
            // The video receiver reads the same override folder from the credentials. Without the
            // override, photos go under persistentDataPath/DropboxCache/Photos.
            if (credentials != null && credentials.UseLocalCacheOverride && !string.IsNullOrWhiteSpace(credentials.LocalCacheFolder))
                return credentials.LocalCacheFolder.Trim();

            return Path.Combine(Application.persistentDataPath, "DropboxCache", "Photos");
        }

        private void Fail(string msg)
        {
            // The prefix check stops messages that already carry the tag from being tagged twice.
            // For example, "Failed to decode image bytes." becomes "[TALLELIX/Dropbox] Failed to
            // decode image bytes.".
            var m = msg.StartsWith("[TALLELIX/Dropbox]") ? msg : "[TALLELIX/Dropbox] " + msg;
            onDownloadError?.Invoke(m);
            Debug.LogWarning(m, this);
        }

        private static bool IsImageExtension(string ext)
        {
            if (string.IsNullOrWhiteSpace(ext)) return false;
            // Lower-casing makes the match case-insensitive, so ".JPG" passes.
            ext = ext.ToLowerInvariant();
            return ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".webp" ||
                   ext == ".gif" || ext == ".bmp" || ext == ".tif" || ext == ".tiff" || ext == ".heic" || ext == ".heif";
        }

        /// <summary>
        /// Only the presence of an extension is checked, not its type, so "notes.txt" is kept
        /// unchanged.
        /// </summary>
        private static string EnsureImageExtension(string fileName)
        {
            // Names without an extension get ".png" appended.
            if (string.IsNullOrWhiteSpace(Path.GetExtension(fileName))) return fileName + ".png";
            return fileName;
        }

        private static string SanitizeFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return "image.png";
            // The set of invalid characters comes from the running platform, so the same name can
            // be cleaned differently on different systems.
            foreach (var c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name;
        }

        // Events
        [Serializable] public class StringEvent : UnityEvent<string> { }
        [Serializable] public class SpriteEvent : UnityEvent<Sprite> { }
    }
}

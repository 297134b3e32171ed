/*
 * Uploads images to Dropbox: a Texture2D is PNG-encoded, raw PNG bytes are sent as given, and a
 * local image file is read from disk. Each of these ends in one DropboxApiClient.UploadBytes call
 * run through DropboxCoroutineRunner. Every entry point first calls ValidateReady, which builds
 * the shared client lazily and checks the credentials. The target path is the sanitized file name
 * joined to GetWorkingRoot. Progress, success and errors come back through onUploadProgress,
 * onUploadSuccessDropboxPath and onUploadError; onUploadError is fed by Fail, which also logs a
 * warning.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using TALLELIX.UtilitySystems.FolderPathSystem;

namespace TALLELIX.API.DropboxAPISystem
{
    [DisallowMultipleComponent]
    public class Mn_DropboxSendPhoto : MonoBehaviour
    {
        [Header("Credentials")]
        [SerializeField] private SO_DropboxCredentials credentials;

        [Header("Working Folder Override")]
        [FolderPath]
        [SerializeField] private string workingFolderOverride = "";
        [SerializeField] private bool useWorkingFolderOverride = false;

        [Header("Upload Options")]
        [SerializeField] private DropboxApiClient.UploadMode uploadMode;
        [SerializeField] private bool autorename = true;
        [SerializeField] private bool mute = false;

        [Header("Events")]
        public StringEvent onUploadSuccessDropboxPath;
        public StringEvent onUploadError;
        public FloatEvent onUploadProgress;

        private DropboxApiClient _client;

        // ---------------- PUBLIC API ----------------

        public void UploadTexture(Texture2D texture, string fileNameNoExt = "image")
        {
            if (!ValidateReady()) return;

            // The Unity object check also rejects a texture that has been destroyed.
            if (!texture)
            {
                Fail("UploadTexture: texture is null.");
                return;
            }

            byte[] png;
            // EncodeToPNG can throw, for instance when the texture's pixels are not readable on
            // the CPU. The exception is turned into an error event instead.
            try { png = texture.EncodeToPNG(); }
            catch (Exception ex)
            {
                Fail("UploadTexture: EncodeToPNG failed: " + ex.Message);
                return;
            }

            if (png == null || png.Length == 0)
            {
                Fail("UploadTexture: PNG data is empty.");
                return;
            }

            // ".png" is appended to whatever EnsureFileName returns, so the name argument is
            // expected without an extension. UploadPngBytes then runs ValidateReady again.
            var fileName = DropboxPath.EnsureFileName(fileNameNoExt, "image") + ".png";
            UploadPngBytes(png, fileName);
        }

        public void UploadPngBytes(byte[] pngBytes, string fileNameWithExt = "image.png")
        {
            if (!ValidateReady()) return;

            if (pngBytes == null || pngBytes.Length == 0)
            {
                Fail("UploadPngBytes: data is empty.");
                return;
            }

            // The name is not checked for an extension, so the caller decides what the Dropbox
            // file is called. A blank name becomes image.png.
            var safeName = SanitizeFileName(fileNameWithExt);
            var fullPath = DropboxPath.Combine(GetWorkingRoot(), safeName);

            // The upload runs as a coroutine, so this method returns before it finishes and the
            // outcome arrives through the events.
            DropboxCoroutineRunner.Run(_client.UploadBytes(
                fullPath,
                pngBytes,
                uploadMode,
                autorename,
                mute,
                p => onUploadProgress?.Invoke(p),
                uploadedPath => onUploadSuccessDropboxPath?.Invoke(uploadedPath),
                e => Fail(e)
            ));
        }

        public void UploadLocalFile(string localPath)
        {
            if (!ValidateReady()) return;

            // File.Exists also returns false for a directory path or for a file the process cannot
            // access.
            if (string.IsNullOrWhiteSpace(localPath) || !File.Exists(localPath))
            {
                Fail("UploadLocalFile: invalid local path.");
                return;
            }

            var ext = Path.GetExtension(localPath);
            // The check uses the extension only. The file contents are uploaded as they are,
            // without re-encoding to PNG.
            if (!IsImageExtension(ext))
            {
                Fail("UploadLocalFile: not an image file: " + ext);
                return;
            }

            byte[] bytes;
            // The whole file is read into memory before the upload starts.
            try { bytes = File.ReadAllBytes(localPath); }
            catch (Exception ex)
            {
                Fail("UploadLocalFile: ReadAllBytes failed: " + ex.Message);
                return;
            }

            // Only the file name is kept, so the local folder structure is not mirrored in
            // Dropbox.
            var safeName = SanitizeFileName(Path.GetFileName(localPath));
            var fullPath = DropboxPath.Combine(GetWorkingRoot(), safeName);

            DropboxCoroutineRunner.Run(_client.UploadBytes(
                fullPath,
                bytes,
                uploadMode,
                autorename,
                mute,
                p => onUploadProgress?.Invoke(p),
                uploadedPath => onUploadSuccessDropboxPath?.Invoke(uploadedPath),
                e => Fail(e)
            ));
        }

        public void SetWorkingFolderOverrideEnabled(bool enabled) => useWorkingFolderOverride = enabled;

        public void SetWorkingFolderOverride(string absoluteDropboxFolder) =>
            workingFolderOverride = absoluteDropboxFolder ?? string.Empty;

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

        /// <summary>
        /// Returns the assigned asset itself. ValidateReady reads its key fields directly, so
        /// changes to them show up in later checks.
        /// </summary>
        public SO_DropboxCredentials GetCredentialsSO() => credentials;

        // ---------------- INTERNAL ----------------

        private bool ValidateReady()
        {
            if (credentials == null)
            {
                Fail("Missing DropboxCredentialsSO.");
                return false;
            }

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

        private void Fail(string msg)
        {
            // The prefix check keeps already-tagged messages from being tagged twice. For example,
            // "UploadPngBytes: data is empty." gains the "[TALLELIX/Dropbox] " prefix.
            var m = msg.StartsWith("[TALLELIX/Dropbox]") ? msg : "[TALLELIX/Dropbox] " + msg;
            onUploadError?.Invoke(m);
            Debug.LogWarning(m, this);
        }

        private static bool IsImageExtension(string ext)
        {
            if (string.IsNullOrWhiteSpace(ext)) return false;
            // Lower-casing makes the extension match case-insensitive, so ".PNG" passes.
            ext = ext.ToLowerInvariant();

            return ext == ".png" || ext == ".jpg" || ext == ".jpeg" || ext == ".webp" ||
                   ext == ".gif" || ext == ".bmp" || ext == ".tif" || ext == ".tiff" || ext == ".heic" || ext == ".heif";
        }

        private static string SanitizeFileName(string name)
        {
            // A blank name becomes "image.png". Characters that the platform rejects in file names
            // are replaced with '_'.
            if (string.IsNullOrWhiteSpace(name)) return "image.png";
            foreach (var c in Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name;
        }

        // Events
        [Serializable] public class StringEvent : UnityEvent<string> { }
        [Serializable] public class FloatEvent : UnityEvent<float> { }
    }
}

/*
 * Uploads video files to Dropbox from a Unity component, either from a local file path or from
 * bytes already in memory. Both entry points first check the credentials asset through
 * ValidateReady. UploadVideoBytes then builds the target path from the working root and a
 * sanitized file name, and hands the upload to DropboxApiClient as a coroutine. Results come back
 * only through the UnityEvents. Every failure, local or remote, goes through Fail, which tags the
 * message, raises onUploadError and logs a warning.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using TALLELIX.UtilitySystems.FolderPathSystem;

namespace TALLELIX.API.DropboxAPISystem
{
    [DisallowMultipleComponent]
    public class Mn_DropboxSendVideo : MonoBehaviour
    {
        [Header("Credentials")]
        [SerializeField] private SO_DropboxCredentials credentials;

        /// <summary>
        /// Only GetWorkingRoot reads this; when it is enabled and the folder is not blank, the
        /// override takes precedence over the credentials' default folder.
        /// </summary>
        [Header("Working Folder Override")]
        [SerializeField] private bool useWorkingFolderOverride = false;
        [FolderPath]
        [SerializeField] private string workingFolderOverride = "";

        /// <summary>
        /// Upload mode, autorename and mute are not interpreted here; they are passed unchanged to
        /// DropboxApiClient.UploadBytes on every upload.
        /// </summary>
        [Header("Upload Options")]
        [SerializeField] private DropboxApiClient.UploadMode uploadMode;
        [SerializeField] private bool autorename = true;
        [SerializeField] private bool mute = false;

        [Header("Events")]
        public StringEvent onUploadSuccessDropboxPath;
        public StringEvent onUploadError;
        public FloatEvent onUploadProgress; // 0..1

        /// <summary>
        /// Created on the first ValidateReady call that finds credentials assigned, using that
        /// asset, then reused for all later uploads.
        /// </summary>
        private DropboxApiClient _client;

        // ---------------------------
        // PUBLIC API
        // ---------------------------

        /// <summary>
        /// Upload a local .mp4 (or other video format).
        /// Example: UploadLocalVideo(Path.Combine(Application.persistentDataPath, "recording.mp4"));
        /// </summary>
        public void UploadLocalVideo(string localPath)
        {
            // Checks run cheapest first (readiness, path existence, extension), and only then is
            // the whole file read into memory, where it stays as one array for the upload.
            if (!ValidateReady()) return;

            if (string.IsNullOrWhiteSpace(localPath) || !File.Exists(localPath))
            {
                Fail($"UploadLocalVideo: invalid local path.");
                return;
            }

            var ext = Path.GetExtension(localPath);
            // Path.GetExtension keeps the dot and the case, e.g. "clip.MOV" gives ".MOV", which
            // IsVideoExtension accepts after lowercasing; a file with no extension fails here.
            if (!IsVideoExtension(ext))
            {
                Fail($"UploadLocalVideo: not a video file: {ext}");
                return;
            }

            byte[] data;
            string fileName;

            try
            {
                data = File.ReadAllBytes(localPath);
            }
            catch (Exception e)
            {
                Fail($"UploadLocalVideo: ReadAllBytes failed: {e.Message}");
                return;
            }

            // Only the file name is uploaded and the local folders are dropped, so
            // ".../rec/take1.mp4" lands as "take1.mp4" under the working root.
            fileName = SanitizeFileName(Path.GetFileName(localPath));
            UploadVideoBytes(data, fileName);
        }

        /// <summary>
        /// Upload from in-memory bytes.
        /// If you pass raw mp4 bytes, fileNameWithExt must end with .mp4 (or similar video ext).
        /// </summary>
        public void UploadVideoBytes(byte[] data, string fileNameWithExt = "video.mp4")
        {
            if (!ValidateReady()) return;

            // Unlike UploadLocalVideo, this path checks no extension, so the caller alone decides
            // the name Dropbox receives.
            if (data == null || data.Length == 0)
            {
                Fail("UploadVideoBytes: data is empty.");
                return;
            }

            string safeName = SanitizeFileName(fileNameWithExt);

            // The root is resolved at call time, so changing the override affects only uploads
            // started afterwards.
            string root = GetWorkingRoot();
            var dropboxPath = DropboxPath.Combine(root, safeName);

            // Returns as soon as the coroutine starts; the final path, progress and errors arrive
            // later through the events, and client errors pass through Fail so they are tagged and
            // logged like local ones.
            DropboxCoroutineRunner.Run(
                _client.UploadBytes(
                    dropboxPath,
                    data,
                    uploadMode,
                    autorename,
                    mute,
                    progressCb: p => onUploadProgress?.Invoke(p),
                    onSuccessDropboxPath: p => onUploadSuccessDropboxPath?.Invoke(p),
                    onError: e => Fail(e)
                )
            );
        }

        public void SetWorkingFolderOverrideEnabled(bool enabled) => useWorkingFolderOverride = enabled;

        public void SetWorkingFolderOverride(string absoluteDropboxFolder)
        {
            workingFolderOverride = absoluteDropboxFolder ?? string.Empty;
        }

        /// <summary>
        /// Effective working root: if override enabled -> override; else if credentials has defaultFolderPath -> that; else "/".
        /// </summary>
        public string GetWorkingRoot()
        {
            // Example: an override that is enabled but blank falls through to the credentials
            // folder, and if that is blank too the root is "/".
            if (useWorkingFolderOverride && !string.IsNullOrWhiteSpace(workingFolderOverride))
                return DropboxPath.NormalizeFolder(workingFolderOverride);

            if (credentials == null || string.IsNullOrWhiteSpace(credentials.DefaultFolderPath))
                return "/";

            return DropboxPath.NormalizeFolder(credentials.DefaultFolderPath);
        }

        public SO_DropboxCredentials GetCredentialsSO() => credentials;

        // ---------------------------
        // INTERNALS
        // ---------------------------

        private bool ValidateReady()
        {
            if (credentials == null)
            {
                Fail("Missing DropboxCredentialsSO.");
                return false;
            }

            // The client is built before the key checks, so it can exist even when this call goes
            // on to report missing keys.
            if (_client == null)
                _client = new DropboxApiClient(credentials);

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
            // The prefix is added only when absent, so a message that already carries it is not
            // tagged twice.
            var tagged = msg.StartsWith("[TALLELIX/Dropbox]") ? msg : "[TALLELIX/Dropbox] " + msg;
            onUploadError?.Invoke(tagged);
            Debug.LogWarning(tagged, this);
        }

        private static bool IsVideoExtension(string ext)
        {
            // The match ignores case and needs the leading dot; only the ten listed extensions
            // pass.
            if (string.IsNullOrWhiteSpace(ext)) return false;
            ext = ext.ToLowerInvariant();

            switch (ext)
            {
                case ".mp4":
                case ".m4v":
                case ".mov":
                case ".webm":
                case ".mkv":
                case ".avi":
                case ".wmv":
                case ".mpeg":
                case ".mpg":
                case ".ogv":
                    return true;
            }

            return false;
        }

        private static string SanitizeFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return "video.mp4";

            // The invalid set comes from the running platform, so the same name can come out
            // differently per OS; on Windows "a:b.mp4" becomes "a_b.mp4".
            foreach (var c in Path.GetInvalidFileNameChars())
                name = name.Replace(c, '_');

            return name;
        }

        /// <summary>
        /// These concrete serializable subclasses let the generic UnityEvents appear in the
        /// Inspector and be wired there.
        /// </summary>
        [Serializable] public class StringEvent : UnityEvent<string> { }
        [Serializable] public class FloatEvent : UnityEvent<float> { }
    }
}

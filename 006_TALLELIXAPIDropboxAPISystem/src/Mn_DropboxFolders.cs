/*
 * A scene component that offers Dropbox folder create, delete and list operations to UnityEvents
 * or other scripts. Each public call checks the credentials, lazily builds one DropboxApiClient,
 * and turns the given path into a normalized absolute path, with relative paths joined to the
 * working root. It then starts the client coroutine on DropboxCoroutineRunner and returns at once.
 * Results arrive later through the UnityEvents or the passed callback, and every error, whether
 * from validation or from the client, goes through Fail. The working root comes from the override
 * when that is enabled, and otherwise from the credentials' default folder.
 */
using System;
using TALLELIX.UtilitySystems.FolderPathSystem;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.API.DropboxAPISystem
{
    [DisallowMultipleComponent]
    public class Mn_DropboxFolders : MonoBehaviour
    {
        [Serializable] public class StringEvent : UnityEvent<string> { }

        [Header("Credentials")]
        [SerializeField] private SO_DropboxCredentials credentials;
        [Header("Working Folder Override")]
        [SerializeField] private bool useWorkingFolderOverride = false;
        /// <summary>
        /// Used only while useWorkingFolderOverride is true and this value is not blank.
        /// </summary>
        [FolderPath] [SerializeField] private string workingFolderOverride = "";
        [Header("Events")]
        public StringEvent onFolderCreated;   // Argument: Dropbox-Pfad der erstellten Ressource
        public StringEvent onFolderDeleted;   // Argument: Dropbox-Pfad der gelöschten Ressource
        public StringEvent onFileDeleted;     // Argument: Dropbox-Pfad der gelöschten Datei
        public StringEvent onError;           // Argument: Fehlermeldung

        /// <summary>
        /// Created by the first ValidateReady and kept afterwards, so later calls reuse its cached
        /// token; assigning other credentials later does not replace it.
        /// </summary>
        private DropboxApiClient _client;
        public void CreateFolderRelative(string relativePath)
        {
            if (!ValidateReady()) return;

            if (string.IsNullOrWhiteSpace(relativePath))
            {
                Fail("CreateFolderRelative: path is empty.");
                return;
            }
            // Combine treats a relativePath that starts with "/" as absolute, e.g. with root
            // "/Projects/Game", "Builds" gives "/Projects/Game/Builds" but "/Other" gives
            // "/Other".
            string target = DropboxPath.Combine(GetWorkingRoot(), relativePath);

            // The returned handle is discarded, so the operation cannot be stopped from here; the
            // callbacks run later on the runner's coroutine.
            DropboxCoroutineRunner.Run(
                _client.CreateFolder(
                    target,
                    onSuccess: (dbxPath) => onFolderCreated?.Invoke(dbxPath),
                    onError: (err) => Fail(err)
                )
            );
        }
        public void CreateFolderAbsolute(string absolutePath)
        {
            if (!ValidateReady()) return;

            if (string.IsNullOrWhiteSpace(absolutePath))
            {
                Fail("CreateFolderAbsolute: path is empty.");
                return;
            }

            DropboxCoroutineRunner.Run(
                _client.CreateFolder(
                    DropboxPath.Normalize(absolutePath),
                    onSuccess: (dbxPath) => onFolderCreated?.Invoke(dbxPath),
                    onError: (err) => Fail(err)
                )
            );
        }
        /// <summary>
        /// The folder and file delete methods all call DeletePath; they differ only in which event
        /// fires on success.
        /// </summary>
        public void DeleteFolderRelative(string relativePath)
        {
            if (!ValidateReady()) return;

            if (string.IsNullOrWhiteSpace(relativePath))
            {
                Fail("DeleteFolderRelative: path is empty.");
                return;
            }

            string target = DropboxPath.Combine(GetWorkingRoot(), relativePath);

            DropboxCoroutineRunner.Run(
                _client.DeletePath(
                    target,
                    onSuccess: (dbxPath) => onFolderDeleted?.Invoke(dbxPath),
                    onError: (err) => Fail(err)
                )
            );
        }
        public void DeleteFolderAbsolute(string absolutePath)
        {
            if (!ValidateReady()) return;

            if (string.IsNullOrWhiteSpace(absolutePath))
            {
                Fail("DeleteFolderAbsolute: path is empty.");
                return;
            }

            DropboxCoroutineRunner.Run(
                _client.DeletePath(
                    DropboxPath.Normalize(absolutePath),
                    onSuccess: (dbxPath) => onFolderDeleted?.Invoke(dbxPath),
                    onError: (err) => Fail(err)
                )
            );
        }
        public void DeleteFileRelative(string relativePath)
        {
            if (!ValidateReady()) return;

            if (string.IsNullOrWhiteSpace(relativePath))
            {
                Fail("DeleteFileRelative: path is empty.");
                return;
            }

            string target = DropboxPath.Combine(GetWorkingRoot(), relativePath);

            DropboxCoroutineRunner.Run(
                _client.DeletePath(
                    target,
                    onSuccess: (dbxPath) => onFileDeleted?.Invoke(dbxPath),
                    onError: (err) => Fail(err)
                )
            );
        }
        public void DeleteFileAbsolute(string absolutePath)
        {
            if (!ValidateReady()) return;

            if (string.IsNullOrWhiteSpace(absolutePath))
            {
                Fail("DeleteFileAbsolute: path is empty.");
                return;
            }

            DropboxCoroutineRunner.Run(
                _client.DeletePath(
                    DropboxPath.Normalize(absolutePath),
                    onSuccess: (dbxPath) => onFileDeleted?.Invoke(dbxPath),
                    onError: (err) => Fail(err)
                )
            );
        }

        /// <summary>
        /// Aktiviert oder deaktiviert den Override der Arbeits-Root.
        /// </summary>
        public void SetWorkingFolderOverrideEnabled(bool enabled)
        {
            // Affects only relative calls made afterwards; operations already started keep the
            // path they were given.
            this.useWorkingFolderOverride = enabled;
        }

        /// <summary>
        /// Setzt die Arbeits-Root temporär auf einen absoluten Dropbox-Pfad, ohne das Credentials-SO zu ändern.
        /// </summary>
        public void SetWorkingFolderOverride(string absoluteDropboxFolder)
        {
            // Null is stored as empty, which GetWorkingRoot treats as no override.
            this.workingFolderOverride = absoluteDropboxFolder ?? string.Empty;
        }

        /// <summary>
        /// Bestimmt die aktuell wirksame Arbeits-Root.
        /// Reihenfolge: Override (falls aktiv & nicht leer) → Credentials.DefaultFolderPath → "/" (Fallback).
        /// </summary>
        public string GetWorkingRoot()
        {
            // Example: an enabled override that is blank falls through to the credentials'
            // DefaultFolderPath, and to "/" when that is also blank.
            if (useWorkingFolderOverride && !string.IsNullOrWhiteSpace(workingFolderOverride))
                return DropboxPath.NormalizeFolder(workingFolderOverride);

            // Fallback: credentials.DefaultFolderPath
            return (credentials == null || string.IsNullOrWhiteSpace(credentials.DefaultFolderPath))
                ? "/"
                : DropboxPath.NormalizeFolder(credentials.DefaultFolderPath);
        }

        /// <summary>
        /// The callback receives an array copy of the entries, which is empty for an empty folder;
        /// on failure only onError fires and the callback is not called.
        /// </summary>
        public void ListFolderAbsolute(string absolutePath, bool recursive, Action<DropboxApiClient.ListEntry[]> onCompleted)
        {
            if (!ValidateReady()) return;

            if (string.IsNullOrWhiteSpace(absolutePath))
            {
                Fail("ListFolderAbsolute: path is empty.");
                return;
            }

            DropboxCoroutineRunner.Run(
                _client.ListFolder(
                    DropboxPath.Normalize(absolutePath),
                    recursive,
                    onSuccess: (list) => onCompleted?.Invoke(list?.ToArray()),
                    onError: (err) => Fail(err)
                )
            );
        }

        public void ListFolderRelative(string relativePath, bool recursive, Action<DropboxApiClient.ListEntry[]> onCompleted)
        {
            if (!ValidateReady()) return;

            if (string.IsNullOrWhiteSpace(relativePath))
            {
                Fail("ListFolderRelative: path is empty.");
                return;
            }

            // Uses the working root as it is at this moment; a later change of the override does
            // not alter a listing already started.
            string target = DropboxPath.Combine(GetWorkingRoot(), relativePath);

            DropboxCoroutineRunner.Run(
                _client.ListFolder(
                    target,
                    recursive,
                    onSuccess: (list) => onCompleted?.Invoke(list?.ToArray()),
                    onError: (err) => Fail(err)
                )
            );
        }

        // ---------- Intern ----------

        private bool ValidateReady()
        {
            // A missing credentials asset fails before the client is built, so _client stays null
            // until credentials are assigned.
            if (credentials == null)
            {
                Fail("Missing DropboxCredentialsSO.");
                return false;
            }

            if (_client == null)
            {
                // The client is built before the key checks, so it exists even when the check
                // below fails.
                _client = new DropboxApiClient(credentials);
            }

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
            // Client messages already carry the prefix and are passed through unchanged, while
            // validation messages have it added.
            string prefixed = msg.StartsWith("[TALLELIX/Dropbox]") ? msg : $"[TALLELIX/Dropbox] {msg}";
            onError?.Invoke(prefixed);
            // Passing this as context makes the log entry point to this component.
            Debug.LogWarning(prefixed, this);
        }
    }
}

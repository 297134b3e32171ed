/*
 * A ScriptableObject asset that holds the Dropbox OAuth app key, secret and refresh token, the
 * default Dropbox upload folder and an optional local cache folder. Values are read through
 * properties and changed through setters, which turn null into an empty string before calling
 * Dirty.
 */
using UnityEngine;
using TALLELIX.UtilitySystems.FolderPathSystem;

namespace TALLELIX.API.DropboxAPISystem
{
    [CreateAssetMenu(
        fileName = "DropboxCredentialsSO",
        menuName = "TALLELIX/Integrations/Dropbox Credentials",
        order = 1010
    )]
    public class SO_DropboxCredentials : ScriptableObject
    {
        [Header("OAuth")]
        [SerializeField] private string appKey;
        [SerializeField] private string appSecret;
        [SerializeField] private string refreshToken;

        /// <summary>
        /// Mn_DropboxSendVideo.GetWorkingRoot uses this as the fallback root when no override
        /// applies; if it is blank, that method falls back to "/".
        /// </summary>
        [Header("Default Dropbox Folder (es. \"/Uploads\")")]
        [SerializeField] private string folderPath = "/Uploads";

        [Header("Local Cache Folder (Optional)")]
        [SerializeField] private bool useLocalCacheOverride = false;

        [FolderPath]
        [SerializeField] private string localCacheFolder = "";

        public string AppKey => appKey;
        public string AppSecret => appSecret;
        public string RefreshToken => refreshToken;
        public string DefaultFolderPath => folderPath;
        public bool UseLocalCacheOverride => useLocalCacheOverride;
        public string LocalCacheFolder => localCacheFolder;
        /// <summary>
        /// This is the same field as DefaultFolderPath under a second name; SetFolderPath likewise
        /// forwards to SetDefaultFolderPath.
        /// </summary>
        public string FolderPath => folderPath;

        public void SetAppKey(string v) { appKey = v ?? string.Empty; Dirty(); }
        public void SetAppSecret(string v) { appSecret = v ?? string.Empty; Dirty(); }
        public void SetRefreshToken(string v) { refreshToken = v ?? string.Empty; Dirty(); }
        public void SetDefaultFolderPath(string v) { folderPath = v ?? string.Empty; Dirty(); }
        public void SetUseLocalCacheOverride(bool v) { useLocalCacheOverride = v; Dirty(); }
        public void SetLocalCacheFolder(string v) { localCacheFolder = v ?? string.Empty; Dirty(); }
        public void SetFolderPath(string v) => SetDefaultFolderPath(v);

        private void Dirty()
        {
        }
    }
}

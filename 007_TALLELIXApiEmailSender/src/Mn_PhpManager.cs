using TALLELIX.DesignPattern.Singleton;
using UnityEngine;

namespace TALLELIX.Api.PhpConnectionSystem
{
    /// <summary>
    /// Scene-wide home of the PHP backend's base URL, so components can name a script instead of a
    /// full address.
    /// </summary>
    public class Mn_PhpManager : Mn_Singleton<Mn_PhpManager>
    {
        [Header("Backend")]
        [SerializeField] private string baseUrl;

        /// <summary>
        /// Base URL and script name joined by one "/", e.g. "https://host/php" and "mail.php" give
        /// "https://host/php/mail.php".
        /// </summary>
        public string GetPhpFileUrl(string phpFileName)
        {
            return baseUrl + "/" + phpFileName;
        }
    }
}

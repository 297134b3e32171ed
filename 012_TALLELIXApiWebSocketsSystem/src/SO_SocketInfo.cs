/*
 * ScriptableObject asset holding two WebSocket URLs; GetLink returns the production one when
 * production is set and the local one otherwise, and Mn_Socket connects with it.
 */
namespace TALLELIX.Api.WebSocketsSystem
{
    using UnityEngine;

    [CreateAssetMenu(fileName = "New SocketInfo", menuName = "TALLELIX/Api/WebSocketsSystem/SO_SocketInfo")]
    public class SO_SocketInfo : ScriptableObject
    {
        [SerializeField] private bool production;
        [SerializeField] private string linkNoProduction = "ws://localhost:8080";
        /// <summary>
        /// Empty by default, so with production on and no link set, Connect logs a missing URL and
        /// stops.
        /// </summary>
        [SerializeField] private string linkProduction = "";

        public string GetLink()
        {
            if (production) return linkProduction;
            else return linkNoProduction;
        }
    }
}

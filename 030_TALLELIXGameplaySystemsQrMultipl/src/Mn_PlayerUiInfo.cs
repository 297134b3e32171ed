/*
 * Stores a player's id and display nickname; Setup builds a default nickname from a prefix and the
 * id.
 */
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.GameplaySystems.QrMultiplayerSystem
{
    /// <summary>
    /// Classe base astratta che contiene l'id ed il nickname del giocatore.
    /// </summary>
    public abstract class Mn_PlayerUiInfo : MonoBehaviour
    {
        /// <summary>
        /// Only Setup assigns id, so GetId returns 0 until Setup runs.
        /// </summary>
        private int id;
        protected string nickname = "";

        [SerializeField] protected string suffixBeforeSettingNickname = "Giocatore ";

        public virtual void Setup (int _id)
        {
            id = _id;

            // For example, id 3 with the default prefix gives "Giocatore 3"; ChangeNickname later
            // replaces the whole string.
            nickname = suffixBeforeSettingNickname + id.ToString();
        }

        public void ChangeNickname(string newNickname)
        {
            nickname = newNickname;
        }

        public int GetId () { return id; }

        public string Nickname => nickname;
    }
}

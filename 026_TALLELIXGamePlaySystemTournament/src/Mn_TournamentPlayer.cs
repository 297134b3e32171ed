/*
 * Remembers a nickname and a controller given by Init; Clear asks that controller to remove this
 * object and nickname, so Init must run first.
 */
#region Imports
using UnityEngine;
#endregion

namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    public class Mn_TournamentPlayer : MonoBehaviour
    {
        private string nickname = "";

        private Mn_TournamentController controller;

        public void Init(string _nickname, Mn_TournamentController _controller)
        {
            this.nickname = _nickname;
            this.controller = _controller;
        }

        public void Clear()
        {
            this.controller.RemovePlayer(this.gameObject, nickname);
        }
    }
}

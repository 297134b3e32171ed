using TALLELIX.UIModule.ElementCyclerSystem;
using UnityEngine;
using UnityEngine.UI;

namespace TALLELIX.GameplaySystems.QrMultiplayerSystem
{
    /// <summary>
    /// Classe derivata da Mn_PlayerUiInfo, visualizza il nickname ed il personaggio scelto dal giocatore quando si connette alla lobby.
    /// In questa classe il personaggio e visualizzato con un cycler 2D.
    /// </summary>
    public class Mn_StartingPlayerUiInfo : Mn_PlayerUiInfo
    {
        [SerializeField] private Image readyIcon;
        /// <summary>
        /// Optional: character changes are skipped when unset, but GetCharacter requires it.
        /// </summary>
        [SerializeField] Mn_ElementCycler2D characterCycler2D;

        public void ChangeCharacter(string newCharacter)
        {
            if (characterCycler2D != null)
            {
                characterCycler2D.SetElementByIdentifier(newCharacter);
            }
        }

        public void PlayerReady()
        {
            // Only toggles the icon; readiness itself is counted by the session manager.
            readyIcon.gameObject.SetActive(true);
        }

        public void DeactivePlayerReady()
        {
            readyIcon.gameObject.SetActive(false);
        }

        public string GetCharacter () { return characterCycler2D.GetCurrentElementIdentifier(); }
    }
}

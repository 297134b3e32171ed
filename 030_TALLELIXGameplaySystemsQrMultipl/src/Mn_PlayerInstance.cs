/*
 * Holds a player's per-match behaviour. Score, nickname and id calls are forwarded to the
 * Mn_GamePlayerUiInfo given in Setup, and character changes go to a cycler. Each score call first
 * updates the UI info's stored score, then fires this instance's own events.
 */
using TALLELIX.Api.WebSocketsSystem;
using TALLELIX.UIModule.ElementCyclerSystem;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.GameplaySystems.QrMultiplayerSystem
{

    /// <summary>
    /// Questa è la classe che contiene i dati più base del giocatore e utilizzata nei controller che gestiscono l'esecuzione dei minigiochi.
    /// Quella derivata invece gestisce anche altri parametri
    /// </summary>
    public class Mn_PlayerInstance : MonoBehaviour
    {
        [SerializeField] private UnityEvent onScoreChanged;
        [SerializeField] public UnityEvent onScoreGained;
        [SerializeField] public UnityEvent onScoreLost;
        [SerializeField] private Mn_ElementCyclerBase characterCycler;

        private Mn_Host hostRef;

        private Mn_GamePlayerUiInfo gamePlayerUiInfo;

        /// <summary>
        /// Setup must run before GainScore, LoseScore, ChangeNickName or GetId, because they all
        /// dereference gamePlayerUiInfo.
        /// </summary>
        public void Setup(Mn_GamePlayerUiInfo _gamePlayerUiInfo, Mn_Host _hostRef)
        {
            gamePlayerUiInfo = _gamePlayerUiInfo;
            hostRef = _hostRef;
        }

        /// <summary>
        /// Does nothing in this class; it is virtual so a subclass can react to a sub-event and its
        /// info string.
        /// </summary>
        public virtual void ReceiveInfos (string subEvent, string info)
        {
        }

        public void GainScore(int scoreGained)
        {
            gamePlayerUiInfo.OnGainScore(scoreGained);
            onScoreChanged.Invoke();
            onScoreGained.Invoke();
        }
        public void LoseScore (int scoreLost)
        {
            // The UI info clamps the score at zero, but onScoreLost still fires here even when
            // nothing is removed; for example, at score 0, losing 5 leaves 0.
            gamePlayerUiInfo.OnLoseScore(scoreLost);
            onScoreChanged.Invoke();
            onScoreLost.Invoke();
        }

        public virtual void ChangeCharacter (string newCharacter)
        {
            characterCycler.SetElementByIdentifier(newCharacter);
        }

        public virtual void ChangeNickName (string newNickname)
        {
            gamePlayerUiInfo.ChangeNickname(newNickname);
        }

        public int GetId ()
        {
            return gamePlayerUiInfo.GetId();
        }
    }
}

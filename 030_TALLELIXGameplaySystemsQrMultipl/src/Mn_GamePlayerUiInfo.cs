using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.GameplaySystems.QrMultiplayerSystem
{
    /// <summary>
    /// Questa classe viene utilizzata per salvare i parametri di base utilizzati dal giocatore durante la gestione dei playerInfo della partita
    /// </summary>
    public class Mn_GamePlayerUiInfo : Mn_PlayerUiInfo
    {
        private int score;

        [SerializeField] public UnityEvent onScoreChanged;
        [SerializeField] public UnityEvent onScoreGained;
        [SerializeField] public UnityEvent onScoreLost;


        /// <summary>
        /// Reusing an instance through Setup restarts its score at zero.
        /// </summary>
        public override void Setup(int _id)
        {
            base.Setup(_id);

            score = 0;
        }

        public void OnGainScore (int value)
        {
            score += value;
            onScoreChanged.Invoke();
            onScoreGained.Invoke();
        }

        public void OnLoseScore (int value)
        {
            // Losses floor at zero: score 3 minus 5 gives 0; gains have no upper cap.
            score -= value;

            if (score < 0)
            {
                score = 0;
            }

            // Change and loss events fire even when the score was already zero.
            onScoreChanged.Invoke();
            onScoreLost.Invoke();
        }

        public int GetScore () { return score; }
    }
}

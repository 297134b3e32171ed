/*
 * Plays three-in-a-line turns on the inherited _signs board: each placement is stored, reported
 * through onSetSign, then tested for a win and a draw before NextTurn passes play on. AI moves
 * come from a brain built for the chosen difficulty and go through the same placement path.
 */
using UnityEngine;

namespace TALLELIX.GameplaySystems.TrisSystem
{
    public class Mn_Classic_GameManager : Mn_GameManager
    {
        private Mn_TrisClassicIA _aiBrain;

        public override void TryPlaceSign(int fieldIndex, bool forcePlace = false)
        {
            // forcePlace lets AI moves bypass the player check, and a field that is already
            // occupied is ignored without any notice.
            if (PlayerIsNotAllowedToPlaceSign(forcePlace) || _signs[fieldIndex] != null)
                return;

            _signs[fieldIndex] = sign;
            onSetSign?.Invoke(fieldIndex, sign.signSprite);

            // Win is tested before draw, so a move that fills the last field while completing a
            // line counts as a win.
            if (CheckWinCondition())
            {
                PerformWin();
                return;
            }

            if (CheckDrawCondition())
            {
                PerformDraw();
                return;
            }

            NextTurn();
        }

        protected override void GenerateAIBrain(E_IADifficult difficulty)
        {
            _aiBrain = new Mn_TrisClassicIA();
            _aiBrain.SetAIDifficulty(difficulty);
        }

        protected override bool CheckWinCondition()
        {
            foreach (int[] scheme in lookupTableWinScheme)
            {
                // The null check keeps three empty fields from counting as a line.
                if (_signs[scheme[0]] != null &&
                    _signs[scheme[0]] == _signs[scheme[1]] &&
                    _signs[scheme[1]] == _signs[scheme[2]])
                {
                    return true;
                }
            }

            return false;
        }

        protected override bool CheckDrawCondition()
        {
            for (int i = 0; i < _signs.Length; i++)
            {
                if (_signs[i] == null)
                    return false;
            }
            return true;
        }

        protected override void AiTurn()
        {
            int aiPlace = _aiBrain.GetMove(_signs, _gameSessionSettings.signCharacter2);

            TryPlaceSign(aiPlace, true);
        }
    }
}

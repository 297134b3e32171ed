/*
 * Holds the shared AI base for tris: the eight winning lines of a 3x3 board with cells 0 to 8 row
 * by row, a table from difficulty level to a probability, and a win test on a board snapshot.
 * Subclasses supply GetMove and CanPlaceHere. Until SetAIDifficulty is called, the difficulty
 * stays at the default of 0.5.
 */
using System.Collections.Generic;
using UnityEngine;
public enum E_IADifficult { Facile, Normale, Difficile, END }
namespace TALLELIX.GameplaySystems.TrisSystem
{
    public abstract class Mn_IABrain
    {
        /// <summary>
        /// Rows first, then columns, then the two diagonals, as cell indexes on a row-major 0 to 8
        /// board.
        /// </summary>
        protected int[][] lookupTableWinScheme;
        Dictionary<E_IADifficult, float> _aiDifficultyTable;
        protected float _aiDifficulty;

        protected Mn_IABrain()
        {
            lookupTableWinScheme = new int[8][]{
            new int[3]{ 0, 1, 2 },
            new int[3]{ 3, 4, 5 },
            new int[3]{ 6, 7, 8 },
            new int[3]{ 0, 3, 6 },
            new int[3]{ 1, 4, 7 },
            new int[3]{ 2, 5, 8 },
            new int[3]{ 0, 4, 8 },
            new int[3]{ 2, 4, 6 },
        };

            // Each value is the chance that the subclasses use their win-or-block search rather
            // than a random cell. END has no entry, so passing it to SetAIDifficulty makes the
            // dictionary indexer throw KeyNotFoundException.
            _aiDifficultyTable = new Dictionary<E_IADifficult, float>()
            {
                { E_IADifficult.Facile,     0.5f},
                { E_IADifficult.Normale,    0.7f},
                { E_IADifficult.Difficile,  0.9f}
            };
            _aiDifficulty = 0.5f;
        }
        public abstract int GetMove(SO_CharacterSign[] fields, SO_CharacterSign sign);
        protected abstract bool CanPlaceHere(SO_CharacterSign[] board, int index);
        public void SetAIDifficulty(E_IADifficult difficulty)
        {
            _aiDifficulty = _aiDifficultyTable[difficulty];
        }
        protected virtual bool CheckVictorySimulated(SO_CharacterSign[] board)
        {
            foreach (var scheme in lookupTableWinScheme)
            {
                // Signs are compared with ==, so a line counts only when one sign object fills all
                // three cells. The null test keeps three empty cells from counting as a line.
                if (board[scheme[0]] != null &&
                    board[scheme[0]] == board[scheme[1]] &&
                    board[scheme[1]] == board[scheme[2]])
                {
                    return true;
                }
            }
            return false;
        }
    }
}

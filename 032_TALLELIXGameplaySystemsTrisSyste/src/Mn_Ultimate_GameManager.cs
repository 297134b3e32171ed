/*
 * Runs ultimate tris on 81 cells, stored as nine sub-grids of nine: sub-grid k covers indexes k*9
 * to k*9+8. Each placement goes into the active sub-grid. Winning or filling that sub-grid records
 * a result in generalGrid, the 3x3 board that decides the match, and lets the next player pick any
 * undecided sub-grid. currentSubGridIndex is the state shared by the player path, the sub-grid
 * checks and the AI turn. The AI turn copies the active sub-grid for Mn_TrisClassicIA and maps the
 * chosen cell back to the full board.
 */
using System;
using TALLELIX.AudioLogic;
using UnityEngine;
using UnityEngine.Events;
namespace TALLELIX.GameplaySystems.TrisSystem
{
    public class Mn_Ultimate_GameManager : Mn_GameManager
    {
        /// <summary>
        /// Raised with a sub-grid's index once that sub-grid is won or drawn.
        /// </summary>
        [SerializeField] UnityEvent<int> onSubGridWin;

        /// <summary>
        /// -1 means the player may start in any undecided sub-grid; any other value holds play to
        /// that sub-grid.
        /// </summary>
        int currentSubGridIndex = -1;
        /// <summary>
        /// One entry per sub-grid: null while it is open, the winner's sign once won, or an
        /// SO_DrawSign instance when it is full with no line.
        /// </summary>
        SO_CharacterSign[] generalGrid = new SO_CharacterSign[9];

        Mn_TrisClassicIA _iaBrain;
        public override void TryPlaceSign(int fieldIndex, bool forcePlace = false)
        {
            if (PlayerIsNotAllowedToPlaceSign(forcePlace)) return;

            // Example: field 40 is in sub-grid 4 at local cell 40 % 9 = 4, the centre of the
            // centre.
            int subGridIndex = fieldIndex / 9;
            if (generalGrid[subGridIndex] != null) return;
            if (currentSubGridIndex != -1 && subGridIndex != currentSubGridIndex) return;
            if (_signs[fieldIndex] != null) return;
            // Set before the sign is placed so the sub-grid checks below use the sub-grid just
            // played.
            if (currentSubGridIndex == -1) currentSubGridIndex = subGridIndex;

            _signs[fieldIndex] = sign;
            onSetSign?.Invoke(fieldIndex, sign.signSprite);
            TryPerformSubGameWin(sign);

            if (TryPerformEndGame()) return;
            NextTurn();

            bool TryPerformEndGame()
            {
                if (CheckWinCondition())
                {
                    PerformWin();
                    return true;
                }
                if (CheckDrawCondition())
                {
                    PerformDraw();
                    return true;
                }
                return false;
            }
            void TryPerformSubGameWin(SO_CharacterSign soCharacterSign)
            {
                if (SubCheckWinCondition(currentSubGridIndex * 9))
                {
                    generalGrid[currentSubGridIndex] = soCharacterSign;
                    onSubGridWin?.Invoke(currentSubGridIndex);
                    // Clearing the lock lets the next player choose any open sub-grid.
                    currentSubGridIndex = -1;
                    return;
                }
                if (IsSubDraw(currentSubGridIndex * 9))
                {
                    // A new draw marker fills the slot so the sub-grid counts as decided.
                    // CheckWinCondition ignores it by its type.
                    generalGrid[currentSubGridIndex] = ScriptableObject.CreateInstance<SO_DrawSign>();
                    onSubGridWin?.Invoke(currentSubGridIndex);
                    currentSubGridIndex = -1;
                    return;
                }
            }
        }
        protected override void GenerateAIBrain(E_IADifficult difficulty)
        {
            _iaBrain = new();
            _iaBrain.SetAIDifficulty(difficulty);
        }
        private bool IsSubDraw(int i)
        {
            for (int j = 0; j < 9; j++)
                if (_signs[i + j] == null) return false;
            return true;
        }
        protected override bool CheckWinCondition()
        {
            foreach (var scheme in lookupTableWinScheme)
            {
                if (generalGrid[scheme[0]] != null &&
                    generalGrid[scheme[0]].GetType() != typeof(SO_DrawSign) &&
                    generalGrid[scheme[0]] != null &&
                    generalGrid[scheme[0]] == generalGrid[scheme[1]] &&
                    generalGrid[scheme[1]] == generalGrid[scheme[2]])
                {
                    return true;
                }
            }
            return false;
        }
        protected override bool CheckDrawCondition()
        {
            for (int i = 0; i < 9; i++)
            {
                if (generalGrid[i] == null) return false;
            }
            return true;
        }
        private bool SubCheckWinCondition(int offset = 0)
        {
            foreach (var scheme in lookupTableWinScheme)
            {
                if (_signs[offset + scheme[0]] != null &&
                    _signs[offset + scheme[0]] == _signs[offset + scheme[1]] &&
                    _signs[offset + scheme[1]] == _signs[offset + scheme[2]])
                {
                    // Writes the winner into generalGrid here, before the caller stores it again.
                    generalGrid[currentSubGridIndex] = _signs[offset + scheme[0]];
                    return true;
                }
            }
            return false;
        }
        protected override void AiTurn()
        {
            if (currentSubGridIndex == -1)
            {
                // Gathers the undecided sub-grids into the first count slots and picks one of them
                // at random.
                int[] openSubGrids = new int[generalGrid.Length];
                int count = 0;
                for (int i = 0; i < generalGrid.Length; i++)
                    if (generalGrid[i] == null)
                    {
                        openSubGrids[count] = i;
                        count++;
                    }
                currentSubGridIndex = openSubGrids[UnityEngine.Random.Range(0, count)];
            }
            SO_CharacterSign[] grid = new SO_CharacterSign[9];
            int limitA = currentSubGridIndex * 9;
            int limitB = limitA + 9;
            for (int i = limitA; i < limitB; i++)
            {
                // i % 9 turns the global index into the local cell 0 to 8 that the classic AI
                // expects.
                grid[i % 9] = _signs[i];
            }
            int fieldIndex = _iaBrain.GetMove(grid, _gameSessionSettings.signCharacter2);
            // Example: sub-grid 3 with local cell 5 gives field 27 + 5 = 32.
            fieldIndex += currentSubGridIndex * 9;
            TryPlaceSign(fieldIndex, true);
        }
    }
}

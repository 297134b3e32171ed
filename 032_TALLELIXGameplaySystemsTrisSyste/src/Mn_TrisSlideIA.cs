/*
 * Chooses AI moves for the sliding variant in two modes, selected through SetPhase. In the
 * placement phase it acts like the classic AI on empty cells and returns a cell index. In the
 * moving phase it returns -1 and stores the move in _currentBestMove, which the caller reads
 * through GetBestMove: x is the empty destination and y is the AI's own sign to move.
 */
using System.Collections.Generic;
using UnityEngine;
namespace TALLELIX.GameplaySystems.TrisSystem
{
    public class Mn_TrisSlideIA : Mn_IABrain
    {
        bool _isFirstPhase = true;
        /// <summary>
        /// Holds the move from the last second-phase call. First-phase calls leave it unchanged.
        /// </summary>
        Vector2Int _currentBestMove;
        public override int GetMove(SO_CharacterSign[] fields, SO_CharacterSign sign)
        {
            // Both behaviours write trial signs into the board, so they work on this copy and not
            // on the caller's array.
            SO_CharacterSign[] simulateBoard = new SO_CharacterSign[9];
            for (int i = 0; i < 9; i++)
                simulateBoard[i] = fields[i];

            if (!_isFirstPhase)
                return PerformSecondPhaseBehaviour(simulateBoard, sign);
            return PerformFirstPhaseBehaviour(simulateBoard, sign);

        }
        private int PerformFirstPhaseBehaviour(SO_CharacterSign[] board, SO_CharacterSign sign)
        {
            // Example: with _aiDifficulty at 0.9, about one move in ten is random.
            if (UnityEngine.Random.value > _aiDifficulty)
                return RandomValidCell(board);

            for (int i = 0; i < 9; i++)
            {
                if (board[i] != null) continue;
                var temp = board[i];
                board[i] = sign;
                if (CheckVictorySimulated(board)) return i;
                board[i] = temp;
            }
            var opponentSignSimulated = sign.opponentSign;
            for (int i = 0; i < 9; i++)
            {
                if (board[i] != null) continue;
                var temp = board[i];
                board[i] = opponentSignSimulated;
                if (CheckVictorySimulated(board)) return i;
                board[i] = temp;
            }
            return RandomValidCell(board);
        }
        protected override bool CanPlaceHere(SO_CharacterSign[] board, int index)
        {
            return board[index] == null;
        }
        int RandomValidCell(SO_CharacterSign[] board)
        {
            List<int> validCells = new List<int>();
            for (int i = 0; i < 9; i++)
                if (board[i] == null)
                    validCells.Add(i);

            int index = UnityEngine.Random.Range(0, validCells.Count);
            return validCells[index];
        }
        private int PerformSecondPhaseBehaviour(SO_CharacterSign[] board, SO_CharacterSign sign)
        {
            List<int> validCells = new List<int>();
            List<int> allyCells = new List<int>();

            for (int i = 0; i < 9; i++)
            {
                if (board[i] == null) validCells.Add(i);
                else if (board[i] == sign) allyCells.Add(i);
            }

            // Tries every own sign against every empty cell, at any distance, since no adjacency
            // rule applies. When a win is found the trial swap is left in place, because the board
            // is a copy.
            for (int i = 0; i < validCells.Count; i++)
            {
                for (int u = 0; u < allyCells.Count; u++)
                {
                    Swap(board, validCells[i], allyCells[u]);
                    if (CheckVictorySimulated(board))
                    {
                        _currentBestMove = new Vector2Int(validCells[i], allyCells[u]);
                        return -1;
                    }
                    // Undoes the trial so the next pair starts from the real position.
                    Swap(board, validCells[i], allyCells[u]);
                }
            }
            // With no winning move, picks a random empty cell and a random own sign, each chosen
            // independently.
            _currentBestMove = new Vector2Int(validCells[Random.Range(0, validCells.Count)], allyCells[Random.Range(0, allyCells.Count)]);
            return -1;
        }
        private void Swap(SO_CharacterSign[] board, int index1, int index2)
        {
            (board[index1], board[index2]) = (board[index2], board[index1]);
        }
        public Vector2Int GetBestMove()
        {
            return _currentBestMove;
        }
        public void SetPhase(bool isFirstPhase)
        {
            _isFirstPhase = isFirstPhase;
        }
    }
}

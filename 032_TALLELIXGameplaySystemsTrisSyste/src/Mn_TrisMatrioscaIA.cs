/*
 * Chooses the AI move for the nesting-sizes variant: a cell, plus a size index read back through
 * GetCurrentSignSizeIndex after GetMove. Before each move the manager hands over its live per-cell
 * size array and the AI's remaining counts per size. A cell is playable when it is empty or holds
 * the opponent's sign, and some size with pieces left is larger than the piece already there. Like
 * the classic AI, it tries for a win, then a block, then a random playable cell.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
namespace TALLELIX.GameplaySystems.TrisSystem
{
    public class Mn_TrisMatrioscaIA : Mn_IABrain
    {
        /// <summary>
        /// Shared reference to the manager's per-cell size indexes, where -1 marks an empty cell.
        /// </summary>
        int[] _signSizes;
        int[] _signsSizeAvailable;
        int _currentSignSizeIndex;
        /// <summary>
        /// The AI's own sign, which CanPlaceHere uses to tell which cells may be covered.
        /// </summary>
        SO_CharacterSign _sign;
        public void UpdateSignSizes(int[] signSizes)
        {
            _signSizes = signSizes;
        }
        public void UpdateSignsSizeAvailable(int[] signsSizeAvailable)
        {
            _signsSizeAvailable = signsSizeAvailable;
        }
        public void SetSign(SO_CharacterSign sign)
        {
            _sign = sign;
        }
        public int GetCurrentSignSizeIndex()
        {
            return _currentSignSizeIndex;
        }
        public override int GetMove(SO_CharacterSign[] fields, SO_CharacterSign sign)
        {
            SO_CharacterSign[] simulateBoard = new SO_CharacterSign[9];
            for (int i = 0; i < 9; i++)
                simulateBoard[i] = fields[i];

            if (UnityEngine.Random.value > _aiDifficulty)
                return RandomValidCell(simulateBoard);

            for (int i = 0; i < 9; i++)
            {
                int u = 0;
                // Finds the smallest size with pieces left that beats the piece on cell i. If u
                // reaches 3, no size fits and the cell is skipped.
                for (; u < 3; u++)
                {
                    if (_signsSizeAvailable[u] != 0 && CanPlaceHereWithSize(simulateBoard, i, u))
                        break;
                }
                if (u == 3) continue;

                // Set for every candidate cell, so when a trial returns, this already holds the
                // size for that cell.
                _currentSignSizeIndex = u;
                var temp = simulateBoard[i];
                simulateBoard[i] = sign;
                if (CheckVictorySimulated(simulateBoard))
                    return i;
                simulateBoard[i] = temp;
            }
            // The blocking trial only considers cells that the AI could actually cover with some
            // remaining size.
            var opponentSign = sign.opponentSign;
            for (int i = 0; i < 9; i++)
            {
                int u = 0;
                for (; u < 3; u++)
                {
                    if (_signsSizeAvailable[u] != 0 && CanPlaceHereWithSize(simulateBoard, i, u))
                        break;
                }
                if (u == 3) continue;

                _currentSignSizeIndex = u;
                var temp = simulateBoard[i];
                simulateBoard[i] = opponentSign;
                if (CheckVictorySimulated(simulateBoard))
                    return i;
                simulateBoard[i] = temp;
            }
            return RandomValidCell(simulateBoard);
        }

        int RandomValidCell(SO_CharacterSign[] board)
        {

            List<int> validCells = new List<int>();
            List<int> indexSizes = new List<int>();
            for (int i = 0; i < 9; i++)
            {
                int u = 0;
                for (; u < 3; u++)
                {
                    // Example: with counts {0, 2, 1} and a cell holding size 0, u = 0 is skipped
                    // and u = 1 is accepted.
                    if (_signsSizeAvailable[u] == 0) continue;
                    if (CanPlaceHereWithSize(board, i, u))
                    {
                        // indexSizes stays in step with validCells, one entry per playable cell,
                        // so the random pick below gets the matching size.
                        indexSizes.Add(u);
                        break;
                    }
                }
                if (u == 3) continue;
                _currentSignSizeIndex = u;
                validCells.Add(i);
            }
            int index = UnityEngine.Random.Range(0, validCells.Count);
            _currentSignSizeIndex = indexSizes[index];
            return validCells[index];
        }
        protected override bool CanPlaceHere(SO_CharacterSign[] board, int index)
        {
            // The AI may never cover its own sign. The size rule is checked separately in
            // CanPlaceHereWithSize.
            return
                board[index] == null ||
                board[index] == _sign.opponentSign;
        }
        private bool CanPlaceHereWithSize(SO_CharacterSign[] board, int index, int size)
        {
            return CanPlaceHere(board, index) &&
                _signSizes[index] < size;
        }
    }
}

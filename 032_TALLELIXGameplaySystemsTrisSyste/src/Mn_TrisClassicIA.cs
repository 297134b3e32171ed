/*
 * Picks a move for classic tris on a copy of the nine cells. How often it plays randomly depends
 * on the difficulty. Otherwise it takes a winning cell, then a cell that blocks the opponent, then
 * a random empty one.
 */
using System.Collections.Generic;
using UnityEngine;
namespace TALLELIX.GameplaySystems.TrisSystem
{
    public class Mn_TrisClassicIA : Mn_IABrain
    {
        public override int GetMove(SO_CharacterSign[] fields, SO_CharacterSign sign)
        {
            SO_CharacterSign[] simulateBoard = new SO_CharacterSign[9];
            for (int i = 0; i < 9; i++)
                simulateBoard[i] = fields[i];

            // Random.value lies in [0, 1], so at Normale (0.7) about 30% of moves are random.
            if (UnityEngine.Random.value > _aiDifficulty)
                return RandomValidCell(simulateBoard);

            for (int i = 0; i < 9; i++)
            {
                if (simulateBoard[i] != null) continue;
                var temp = simulateBoard[i];
                // Each trial writes the sign, runs the test and then restores the cell, so later
                // trials see the original board.
                simulateBoard[i] = sign;
                if (CheckVictorySimulated(simulateBoard))
                    return i;
                simulateBoard[i] = temp;
            }
            // When no immediate win exists, the same trial with the opponent's sign finds a cell
            // that would complete their line, and playing there blocks it.
            var opponentSign = sign.opponentSign;
            for (int i = 0; i < 9; i++)
            {
                if (simulateBoard[i] != null) continue;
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
            // Lists the empty cells and picks one of them with equal chance.
            List<int> validCells = new List<int>();
            for (int i = 0; i < 9; i++)
                if (board[i] == null)
                    validCells.Add(i);

            int index = Random.Range(0, validCells.Count);
            return validCells[index];
        }
        protected override bool CanPlaceHere(SO_CharacterSign[] board, int index)
        {
            return board[index] == null;
        }
    }
}

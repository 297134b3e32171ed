/*
 * Runs the sliding variant of tris in two phases. In the first phase each player places three
 * signs as in classic tris. Once both have placed theirs, play switches to moving: a player first
 * selects one of their own signs, then picks any empty cell to move it to. _selectedFieldIndex
 * carries the selection between those two clicks. On the AI turn Mn_TrisSlideIA is told the phase
 * and returns either a cell to place on, or -1 with a from-to move to apply.
 */
using TALLELIX.AudioLogic;
using UnityEngine;
namespace TALLELIX.GameplaySystems.TrisSystem
{
    public class Mn_Sliding_GameManager : Mn_GameManager
    {
        /// <summary>
        /// Signs each player may still place in the first phase. When both counts reach zero, that
        /// phase ends.
        /// </summary>
        int _firstAvailableMoves = 3;
        int _secondAvailableMoves = 3;
        bool _isFirstPhase = true;

        /// <summary>
        /// Cell of the sign picked for moving, or -1 while nothing is selected.
        /// </summary>
        int _selectedFieldIndex = -1;
        Mn_TrisSlideIA _iaBrain;
        public override void TryPlaceSign(int fieldIndex, bool forcePlace = false)
        {
            if (PlayerIsNotAllowedToPlaceSign(forcePlace)) return;

            if (_isFirstPhase) PerformClassicTurn(fieldIndex);
            else
            {
                // First click of a move: records the player's own sign, and the next click is read
                // as the destination.
                if (CheckIfCanSelectOwnSign())
                {
                    _selectedFieldIndex = fieldIndex;
                    return;
                }
                if (CanMoveHereOwnSign(fieldIndex))
                {
                    MoveSignToEmptyCellAt(fieldIndex);
                    // No sign is added or removed in this phase, so after a move the only outcomes
                    // are a win or the next turn.
                    if (!CheckWinCondition()) NextTurn();
                    else
                    {
                        PerformWin();
                        return;
                    }
                }
            }
            bool CheckIfCanSelectOwnSign()
            {
                return _selectedFieldIndex == -1 &&
                   _signs[fieldIndex] != null &&
                   _signs[fieldIndex] == sign;
            }
            bool CanMoveHereOwnSign(int index)
            {
                return _selectedFieldIndex > -1 && _signs[index] == null;
            }
            void MoveSignToEmptyCellAt(int index)
            {
                // Moves the sign reference and clears the source cell. The two onSetSign calls
                // then redraw the target with the sign and the source as empty.
                _signs[index] = _signs[_selectedFieldIndex];
                _signs[_selectedFieldIndex] = null;

                onSetSign?.Invoke(index, _signs[index].signSprite);
                onSetSign?.Invoke(_selectedFieldIndex, null);

                // Clears the selection so the next click starts a new move.
                _selectedFieldIndex = -1;
            }
        }
        protected override void GenerateAIBrain(E_IADifficult difficulty)
        {
            _iaBrain = new();
            _iaBrain.SetAIDifficulty(difficulty);
        }
        private void PerformClassicTurn(int fieldIndex)
        {
            // A click on an occupied cell in the first phase does nothing and consumes no move.
            if (_signs[fieldIndex] != null) return;

            _signs[fieldIndex] = sign;
            onSetSign?.Invoke(fieldIndex, sign.signSprite);
            ConsumeMove();

            if (!CheckWinCondition())
                NextTurn();
            else
            {
                // Announces the winner and blocks further input here, without going through
                // PerformWin.
                onWin?.Invoke(_gameSessionSettings.GetCharacterNickname(_isFirstPlayerTurn));
                _canPlaceSign = false;
            }
        }
        private void ConsumeMove()
        {
            if (_isFirstPlayerTurn) _firstAvailableMoves--;
            else _secondAvailableMoves--;

            // With no winner, both players have now placed three signs, so six cells are filled
            // and three stay empty for the moving phase.
            if (_firstAvailableMoves == 0 && _secondAvailableMoves == 0)
                _isFirstPhase = false;
        }
        protected override bool CheckWinCondition()
        {
            foreach (var scheme in lookupTableWinScheme)
            {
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
            for (int i = 0; i < 9; i++)
            {
                if (_signs[i] == null) return false;
            }
            return true;
        }
        protected override void AiTurn()
        {
            var sign = _gameSessionSettings.signCharacter2;
            _iaBrain.SetPhase(_isFirstPhase);
            int fieldIndex = _iaBrain.GetMove(_signs, sign);

            // -1 is the AI's signal for a second-phase move: bestMov.y is the source cell and
            // bestMov.x the empty destination.
            if (fieldIndex == -1)
            {
                var bestMov = _iaBrain.GetBestMove();
                _signs[bestMov.x] = _signs[bestMov.y];
                _signs[bestMov.y] = null;

                onSetSign?.Invoke(bestMov.x, _signs[bestMov.x].signSprite);
                onSetSign?.Invoke(bestMov.y, null);

                if (CheckWinCondition())
                {
                    Debug.Log("Win condition reached!");
                    // Only the AI turn reaches this branch, so the winner here is the second
                    // character.
                    onWin?.Invoke(_gameSessionSettings.nicknameCharacter2);
                    _canPlaceSign = false;
                }
                else NextTurn();
            }
            else
                TryPlaceSign(fieldIndex, true);
        }
    }
}

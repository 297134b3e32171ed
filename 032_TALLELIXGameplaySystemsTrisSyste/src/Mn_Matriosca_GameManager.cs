/*
 * Runs the nesting-sizes variant of tris, where each player owns three small, two medium and one
 * large piece, and a larger piece may cover a smaller opposing one. Each cell's size index is kept
 * in _signSizes beside its sign in _signs. Each placement spends one piece of the selected size
 * from the current player's counts. On the AI turn these same arrays go to Mn_TrisMatrioscaIA, the
 * size it chose is read back, and the move is replayed through TryPlaceSign. A placement ends the
 * match on a line of three, or as a draw once both players have spent every piece.
 */
using TALLELIX.AudioLogic;
using UnityEngine;
using UnityEngine.Events;
namespace TALLELIX.GameplaySystems.TrisSystem
{
    public class Mn_Matriosca_GameManager : Mn_GameManager
    {
        /// <summary>
        /// Size index of the piece on each cell, or -1 for an empty cell. A new piece needs a
        /// strictly larger index than this value.
        /// </summary>
        [SerializeField][HideInInspector] int[] _signSizes;
        [SerializeField] UnityEvent<Sprite, int[]> onSetSignSize;
        [SerializeField] UnityEvent<int, float> onSetSignScale;

        /// <summary>
        /// Pieces left per size index for the first player: index 0 (the smallest) has 3 and index
        /// 2 (the largest) has 1, six pieces in all.
        /// </summary>
        int[] _firstSignsSizeAvailable = { 3, 2, 1 };
        int[] _secondSignsSizeAvailable = { 3, 2, 1 };

        Mn_TrisMatrioscaIA _aiBrain;
        int _currentSignSizeIndex;
        private void OnValidate()
        {
            // Sized from _signs so each cell gets a size slot. The value -1 lets size index 0 go
            // onto an empty cell.
            _signSizes = new int[_signs.Length];
            for (int i = 0; i < _signSizes.Length; i++)
            {
                _signSizes[i] = -1;
            }
        }
        protected override void GenerateAIBrain(E_IADifficult difficulty)
        {
            _aiBrain = new();
            _aiBrain.SetAIDifficulty(difficulty);
            _aiBrain.SetSign(_gameSessionSettings.signCharacter2);
        }
        public void SelectSignSize(int index)
        {
            _currentSignSizeIndex = index;
        }
        public override void TryPlaceSign(int fieldIndex, bool forcePlace = false)
        {
            if (PlayerIsNotAllowedToPlaceSign(forcePlace)) return;
            // Rejects the move when the current player has no piece left at the selected size.
            if (RunOutOfSizeAt(_currentSignSizeIndex)) return;
            // A player may not cover their own sign, only an empty cell or the opponent's sign.
            if (_signs[fieldIndex] == sign) return;
            // Size must grow: with a medium piece (1) on the cell, only index 2 passes; on an
            // empty cell (-1), any size passes.
            if (_signSizes[fieldIndex] >= _currentSignSizeIndex) return;

            _signSizes[fieldIndex] = _currentSignSizeIndex;
            ConsumeSign();
            _signs[fieldIndex] = sign;
            onSetSign?.Invoke(fieldIndex, sign.signSprite);
            // Scale grows with size: index 0 gives 0.5, index 1 gives 0.75 and index 2 gives 1.0.
            onSetSignScale?.Invoke(fieldIndex, 0.5f + 0.25f * _currentSignSizeIndex);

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
            // CheckDrawCondition returns false here, so this method reaches a draw only once both
            // players have spent all twelve pieces.
            if (RunOutOfSigns())
            {
                PerformDraw();
                return;
            }
            NextTurn();
        }
        private bool RunOutOfSigns()
        {
            int remaining = 0;
            for (int size = 0; size < 3; size++)
            {
                remaining += _firstSignsSizeAvailable[size] + _secondSignsSizeAvailable[size];
            }
            return remaining == 0;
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
            return false;
        }
        protected override void AiTurn()
        {
            _aiBrain.UpdateSignSizes(_signSizes);
            // These calls pass references to the live arrays, so the AI reads the current sizes
            // and the second player's counts without copying them.
            _aiBrain.UpdateSignsSizeAvailable(_secondSignsSizeAvailable);
            int fieldIndex = _aiBrain.GetMove(_signs, _gameSessionSettings.signCharacter2);
            // Read this after GetMove, because GetMove sets the size together with the chosen
            // cell.
            _currentSignSizeIndex = _aiBrain.GetCurrentSignSizeIndex();
            TryPlaceSign(fieldIndex, true);
        }
        protected override void SetTurnUI(string nickname, Sprite signSprite)
        {
            base.SetTurnUI(nickname, signSprite);
            int[] firstOrSecond = _isFirstPlayerTurn ? _firstSignsSizeAvailable : _secondSignsSizeAvailable;
            onSetSignSize?.Invoke(signSprite, firstOrSecond);
        }
        private bool RunOutOfSizeAt(int index)
        {
            int[] firstOrSecond = _isFirstPlayerTurn ? _firstSignsSizeAvailable : _secondSignsSizeAvailable;
            return firstOrSecond[index] == 0;
        }
        private void ConsumeSign()
        {
            if (_isFirstPlayerTurn)
                _firstSignsSizeAvailable[_currentSignSizeIndex]--;
            else
                _secondSignsSizeAvailable[_currentSignSizeIndex]--;
        }
    }
}

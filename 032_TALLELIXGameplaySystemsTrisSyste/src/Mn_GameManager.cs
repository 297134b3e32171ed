using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.GameplaySystems.TrisSystem
{
    /// <summary>
    /// Base of the tris game managers: holds the board, whose turn it is and the session settings,
    /// and hands the turn to the AI in a match against it (the AI is always the second player).
    /// </summary>
    public abstract class Mn_GameManager : MonoBehaviour
    {
        /// <summary>
        /// One entry per cell, null when empty; its length is the board size (81 for ultimate).
        /// </summary>
        [SerializeField] protected SO_CharacterSign[] _signs = new SO_CharacterSign[9];
        [SerializeField] protected UnityEvent<int, Sprite> onSetSign;
        [SerializeField] protected UnityEvent<string> onWin;
        [SerializeField] protected UnityEvent onDraw;
        [SerializeField] protected UnityEvent<string, Sprite> onTurnChanged;

        /// <summary>
        /// The eight lines of three on a 3x3 board: three rows, three columns and two diagonals.
        /// </summary>
        protected int[][] lookupTableWinScheme =
        {
            new[] { 0, 1, 2 }, new[] { 3, 4, 5 }, new[] { 6, 7, 8 },
            new[] { 0, 3, 6 }, new[] { 1, 4, 7 }, new[] { 2, 5, 8 },
            new[] { 0, 4, 8 }, new[] { 2, 4, 6 },
        };

        protected S_GameSessionSettings _gameSessionSettings;
        protected bool _isFirstPlayerTurn;
        protected bool _canPlaceSign;

        /// <summary>
        /// The sign of the player whose turn it is.
        /// </summary>
        protected SO_CharacterSign sign => _isFirstPlayerTurn ? _gameSessionSettings.signCharacter1 : _gameSessionSettings.signCharacter2;

        private bool IsAITurn => _gameSessionSettings.matchType == E_MatchType.OneVersusAI && !_isFirstPlayerTurn;

        /// <summary>
        /// Starts a match with the given settings; the starter decides who places the first sign.
        /// </summary>
        public void StartGame(S_GameSessionSettings settings)
        {
            _gameSessionSettings = settings;
            if (settings.matchType == E_MatchType.OneVersusAI)
                GenerateAIBrain(settings.iaDifficulty);
            _isFirstPlayerTurn = settings.starter == E_Starter.First ||
                                 (settings.starter == E_Starter.Random && Random.value < 0.5f);
            _canPlaceSign = true;
            StartTurn();
        }

        public abstract void TryPlaceSign(int fieldIndex, bool forcePlace = false);
        protected abstract void GenerateAIBrain(E_IADifficult difficulty);
        protected abstract bool CheckWinCondition();
        protected abstract bool CheckDrawCondition();
        protected abstract void AiTurn();

        /// <summary>
        /// True when the match is over, or when a player's input arrives on the AI's turn; the AI
        /// passes forcePlace to get through.
        /// </summary>
        protected bool PlayerIsNotAllowedToPlaceSign(bool forcePlace)
        {
            return !_canPlaceSign || (!forcePlace && IsAITurn);
        }

        protected void NextTurn()
        {
            _isFirstPlayerTurn = !_isFirstPlayerTurn;
            StartTurn();
        }

        private void StartTurn()
        {
            SetTurnUI(_gameSessionSettings.GetCharacterNickname(_isFirstPlayerTurn), _gameSessionSettings.GetCharacterSignSprite(_isFirstPlayerTurn));
            if (IsAITurn) AiTurn();
        }

        protected virtual void SetTurnUI(string nickname, Sprite signSprite)
        {
            onTurnChanged?.Invoke(nickname, signSprite);
        }

        /// <summary>
        /// The player whose turn it is wins and the board takes no more signs.
        /// </summary>
        protected void PerformWin()
        {
            _canPlaceSign = false;
            onWin?.Invoke(_gameSessionSettings.GetCharacterNickname(_isFirstPlayerTurn));
        }

        protected void PerformDraw()
        {
            _canPlaceSign = false;
            onDraw?.Invoke();
        }
    }
}

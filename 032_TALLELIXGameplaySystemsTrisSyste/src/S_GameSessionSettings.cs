/*
 * Holds a match's settings: match type, AI difficulty, starting player, and each side's sign and
 * nickname, with lookups by player.
 */
using TALLELIX.AudioLogic;
using UnityEngine;
public enum E_MatchType { OneVersusOne, OneVersusAI }
public enum E_Starter { First, Second, Random }
namespace TALLELIX.GameplaySystems.TrisSystem
{
    [System.Serializable]
    public struct S_GameSessionSettings
    {
        public E_MatchType matchType { get; set; }
        public E_IADifficult iaDifficulty { get; set; }
        public E_Starter starter { get; set; }
        public SO_CharacterSign signCharacter1 { get; set; }
        SO_CharacterSign realSignCharacter2;
        /// <summary>
        /// In a match against the AI, the second sign is the first sign's opponentSign. A value set
        /// here is stored but only returned in one-versus-one matches.
        /// </summary>
        public SO_CharacterSign signCharacter2
        {
            get
            { return matchType == E_MatchType.OneVersusOne ? realSignCharacter2 : signCharacter1.opponentSign; }
            set { realSignCharacter2 = value; }
        }
        public string nicknameCharacter1 { get; set; }
        public string nicknameCharacter2 { get; set; }

        public string GetCharacterNickname(bool isFirstPlayer)
        {
            return isFirstPlayer ? nicknameCharacter1 : nicknameCharacter2;
        }
        /// <summary>
        /// Both branches go through the sign properties, so against the AI the second sprite comes
        /// from the first sign's opponent.
        /// </summary>
        public Sprite GetCharacterSignSprite(bool isFirstPlayer)
        {
            return isFirstPlayer ? signCharacter1.signSprite : signCharacter2.signSprite;
        }
    }
}

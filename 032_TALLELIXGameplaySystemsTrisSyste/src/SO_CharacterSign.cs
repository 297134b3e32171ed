/*
 * Scriptable asset for one sign: the sprite shown where it is placed and a link to its counterpart
 * sign.
 */
using UnityEngine;

namespace TALLELIX.GameplaySystems.TrisSystem
{
    [CreateAssetMenu(fileName = "SO_CharacterSign", menuName = "TALLELIX/Tris/CharacterSign", order = 0)]
    public class SO_CharacterSign : ScriptableObject
    {
        [Tooltip("Sprite that represents the sign.")]
        public Sprite signSprite;
        [Tooltip("Counterpart sign of this sign.")]
        public SO_CharacterSign opponentSign;
    }
}

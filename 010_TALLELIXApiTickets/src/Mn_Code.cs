using UnityEngine;

namespace TALLELIX.UtilitySystem.CodeGenerator
{
    /// <summary>
    /// Holds one random code made of the allowed characters; GenerateCode replaces it with a new one.
    /// </summary>
    public class Mn_Code : MonoBehaviour
    {
        [Header("Code")]
        [SerializeField, Min(1)] private int codeLength = 8;
        [SerializeField] private string allowedCharacters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";

        private string _code;

        /// <summary>
        /// Draws codeLength characters through UnityEngine.Random, so the same seed gives the same code.
        /// </summary>
        public void GenerateCode()
        {
            char[] chars = new char[codeLength];
            for (int i = 0; i < chars.Length; i++)
                chars[i] = allowedCharacters[Random.Range(0, allowedCharacters.Length)];
            _code = new string(chars);
        }

        /// <summary>
        /// The last generated code, or null before the first GenerateCode.
        /// </summary>
        public string GetCode()
        {
            return _code;
        }
    }
}

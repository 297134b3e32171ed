/*
 * Holds one user's nickname, email and password in a ScriptableObject asset that the login,
 * data-fetch, registration and reset components share, with a setter for each field and ClearData
 * to blank all three.
 */
using UnityEngine;

namespace TALLELIX.API.UserCredentialSystem
{
    // Struct containing the information about a player
    [System.Serializable]
    public struct S_UserCredentials
    {
        [SerializeField] public string nickname;
        [SerializeField] public string email;
        [SerializeField] public string password;
    }

    // SO that container the struct, contain the generic variable
    [CreateAssetMenu(fileName = "SO_UserData", menuName = "TALLELIX/User Credential System/SO_UserCredentials")]
    public class SO_UserCredentials : ScriptableObject
    {
        /// <summary>
        /// The field is public, so code reads it directly, as the operations do for the password.
        /// Because S_UserCredentials is a struct, its members have to be changed through this
        /// field, which is what the Change methods do.
        /// </summary>
        [SerializeField] public S_UserCredentials userCredentials;

        public void ChangeNickname(string newNickname)
        {
            userCredentials.nickname = newNickname;
        }

        public void ChangeEmail(string newEmail)
        {
            userCredentials.email = newEmail;
        }

        public void ChangePassword(string newPassword)
        {
            userCredentials.password = newPassword;
        }

        /// <summary>
        /// Sets empty strings rather than null, so later IsNullOrWhiteSpace checks treat a cleared
        /// asset as blank.
        /// </summary>
        public void ClearData()
        {
            userCredentials.nickname = string.Empty;
            userCredentials.email = string.Empty;
            userCredentials.password = string.Empty;
        }
    }
}

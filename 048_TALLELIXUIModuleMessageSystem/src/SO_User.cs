/*
 * Shared asset holding the current user's name and password, read by the login, register, chat
 * list and conversation components; Clear empties both fields.
 */
using UnityEngine;

namespace TALLELIX.UIModule.MessageSystem
{
    [CreateAssetMenu(fileName = "UserData", menuName = "TALLELIX/MessageSystem/SO_User", order = 1)]
    public class SO_User : ScriptableObject
    {

        [SerializeField]
        public string userName;

        [SerializeField]
        public string userPassword;


        public void SetUserName(string _userName)
        {
            userName = _userName;
        }

        public void SetUserPassword(string _userPassword)
        {
            userPassword = _userPassword;
        }

        public void Clear()
        {
            SetUserName("");
            SetUserPassword("");
        }
    }
}

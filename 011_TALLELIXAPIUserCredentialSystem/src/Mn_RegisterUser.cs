/*
 * Registers a new account by posting the nickname, email and password currently held in the shared
 * SO_UserCredentials asset, plus tableName, through the inherited PHP operation base. RegisterUser
 * calls Execute; BuildFormData validates and builds the form, and ExecuteOperation passes it to
 * SendRequest. This class declares no reply handling and no events of its own.
 */
using System;
using TALLELIX.Api.PhpConnectionSystem;
using UnityEngine;

namespace TALLELIX.API.UserCredentialSystem
{
    [DisallowMultipleComponent]
    public sealed class Mn_RegisterUser : Mn_PhpOperationBase
    {
        [Header("Shared User Data (REQUIRED)")] 
        [SerializeField] private SO_UserCredentials userCredentialsSo;

        #region Public API

        public void RegisterUser() => Execute();

        #endregion

        #region Operation Implementation

        protected override WWWForm BuildFormData()
        {
            if (userCredentialsSo == null)
                throw new Exception("[Mn_RegisterUser] userDataSO is null.");

            if (string.IsNullOrWhiteSpace(tableName))
                throw new Exception("[Mn_RegisterUser] tableName is empty.");

            // All three values are read from the asset when the form is built, so they must be
            // filled first. A blank one throws before any form exists, checked as nickname, then
            // email, then password.
            string nickname = userCredentialsSo.userCredentials.nickname;
            string email = userCredentialsSo.userCredentials.email;
            string password = userCredentialsSo.userCredentials.password;

            if (string.IsNullOrWhiteSpace(nickname))
                throw new Exception("[Mn_RegisterUser] SO nickname is empty.");
            if (string.IsNullOrWhiteSpace(email))
                throw new Exception("[Mn_RegisterUser] SO email is empty.");
            if (string.IsNullOrWhiteSpace(password))
                throw new Exception("[Mn_RegisterUser] SO password is empty.");

            var form = new WWWForm();
            form.AddField("nickname", nickname);
            form.AddField("email", email);
            form.AddField("password", password);
            form.AddField("tableName", tableName);

            return form;
        }

        protected override void ExecuteOperation(WWWForm formData)
        {
            SendRequest(formData);
        }

        #endregion
    }
}

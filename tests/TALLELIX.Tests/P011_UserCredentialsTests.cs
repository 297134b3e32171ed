/*
 * Registers, logs in, fetches and resets accounts through the credential system's Mn_ components,
 * all against one table per test on the server. Each component reads or fills an
 * SO_UserCredentials asset built by Credentials. The tests therefore check results both through
 * the raised events and through what lands in that asset. Register returns only once the table
 * holds a row, so later steps never race the insert.
 */
using System.Collections.Generic;
using System.Linq;
using TALLELIX.Api.EmailSender;
using TALLELIX.API.UserCredentialSystem;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    [Collection("server")]
    public class P011_UserCredentialsTests : EngineTest
    {
        readonly ServerFixture _server;
        readonly string _table = ServerFixture.Unique("users");

        public P011_UserCredentialsTests(ServerFixture server) { _server = server; }

        static SO_UserCredentials Credentials(string nickname, string email, string password)
        {
            var so = ScriptableObject.CreateInstance<SO_UserCredentials>();
            so.userCredentials = new S_UserCredentials { nickname = nickname, email = email, password = password };
            return so;
        }

        /// <summary>
        /// Every operation gets a script under accounts, the test's table and the credentials asset
        /// it should read or fill.
        /// </summary>
        T Op<T>(string script, SO_UserCredentials so) where T : Component =>
            Host.Add<T>().Set("phpFileUrl", _server.Url + "/php/accounts/" + script).Set("tableName", _table).Set("userCredentialsSo", so);

        void Register(string nickname, string email, string password)
        {
            var register = Op<Mn_RegisterUser>("register.php", Credentials(nickname, email, password));
            register.gameObject.SetActive(true);
            register.RegisterUser();
            // Polls the table download until its count is above zero; a missing count reads as
            // null and keeps the wait going.
            Assert.True(EngineLoop.RunUntil(() => (int?)_server.Post("/php/download_table.php", ("tableName", _table))["count"] > 0, 3000));
        }

        /// <summary>Logs in and returns the event raised (success / wrong password / not found) and the SO.</summary>
        (string outcome, SO_UserCredentials so) Login(string identifier, string password)
        {
            // Only the password is preset; a successful login is expected to fill in the nickname
            // and email.
            var so = Credentials("", "", password);
            var login = Op<Mn_LoginUser>("login.php", so);
            string outcome = null;
            login.OnLoginSuccess.AddListener(() => outcome = "success");
            login.OnLoginWrongPassword.AddListener(() => outcome = "wrong password");
            login.OnLoginUserNotFound.AddListener(() => outcome = "not found");
            login.gameObject.SetActive(true);
            login.SetIdentifier(identifier);
            login.LoginUser();
            Assert.True(EngineLoop.RunUntil(() => outcome != null, 3000));
            return (outcome, so);
        }

        [Fact]
        public void RegisterThenLogin_FillsTheSo_WrongPasswordAndUnknownUserRaiseTheirEvents()
        {
            Register("Mario", "mario@example.com", "pw1");

            // Spaces around the identifier still match the registered email, and an email works as
            // identifier just as a nickname does below.
            var ok = Login(" mario@example.com ", "pw1");

            Assert.Equal("success", ok.outcome);
            Assert.Equal("Mario", ok.so.userCredentials.nickname);
            Assert.Equal("mario@example.com", ok.so.userCredentials.email);
            // The nickname finds the account but the password differs, so the wrong-password event
            // fires; an unregistered nickname gives not found.
            Assert.Equal("wrong password", Login("Mario", "pw2").outcome);
            Assert.Equal("not found", Login("Luigi", "pw1").outcome);
        }

        [Fact]
        public void GetUserData_FillsTheSo_OrRaisesUserNotFound()
        {
            Register("Peach", "peach@example.com", "castle");
            var so = Credentials("", "", "");
            var get = Op<Mn_GetUserData>("get_user_data.php", so);
            var outcomes = new List<string>();
            get.OnGetUserDataSuccess.AddListener(() => outcomes.Add("success"));
            get.OnGetUserDataUserNotFound.AddListener(() => outcomes.Add("not found"));
            get.gameObject.SetActive(true);

            foreach (string identifier in new[] { "Peach", "Toad" })
            {
                get.SetIdentifier(identifier);
                get.GetUserData();
                // Waits for one outcome after the registered identifier and a second after the
                // unknown one, keeping them in order.
                Assert.True(EngineLoop.RunUntil(() => outcomes.Count == (identifier == "Peach" ? 1 : 2), 3000));
            }

            Assert.Equal(new[] { "success", "not found" }, outcomes);
            // The fetched data, password included, stays in the asset after the later not-found
            // call.
            Assert.Equal(("Peach", "peach@example.com", "castle"), (so.userCredentials.nickname, so.userCredentials.email, so.userCredentials.password));
        }

        [Fact]
        public void ResetPassword_MailsTheServersTemporaryPasswordThroughTheMailSender()
        {
            Register("Yoshi", "yoshi@example.com", "egg");
            var mailer = Host.Add<Mn_PhpMailSender>().Set("phpFileUrl", _server.Url + "/php/send_mail.php")
                .Set("senderEmail", "noreply@example.com").Set("senderPassword", "smtp");
            mailer.gameObject.SetActive(true);
            // No credentials asset is given; the reset works from the identifier alone and mails
            // through the wired Mn_PhpMailSender.
            var reset = Op<Mn_ResetPassword>("reset_password.php", null).Set("mailSender", mailer)
                .Set("resetMailSubject", ServerFixture.Unique("Reset"));
            reset.gameObject.SetActive(true);
            reset.SetIdentifier("yoshi@example.com");

            reset.ResetPassword();

            string subject = reset.Get<string>("resetMailSubject");
            Assert.True(EngineLoop.RunUntil(() => _server.Mails().Any(m => (string)m.mail["subject"] == subject), 3000));
            var mail = _server.Mails().Single(m => (string)m.mail["subject"] == subject).mail;
            Assert.Equal("yoshi@example.com", (string)mail["to"]);
            // Logging in with the mailed password proves the server stored the same temporary
            // password it sent.
            Assert.Equal("success", Login("Yoshi", TemporaryPassword((string)mail["body"])).outcome);
        }

        /// <summary>The indented line of the default mail template holds the password.</summary>
        static string TemporaryPassword(string body) => body.Split('\n').Single(l => l.StartsWith("    ")).Trim();
    }
}

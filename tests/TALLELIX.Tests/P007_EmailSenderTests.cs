/*
 * Drives Mn_PhpMailSender against the shared ServerFixture and reads back the mail the server
 * stored. Each test builds a sender through Sender with a unique subject, activates it and calls
 * SendEmail. It then polls _server.Mails() until a mail with that subject appears, because sending
 * completes over later engine frames. The unique subject is what tells this test's mail apart from
 * any other mail on the shared server.
 */
using System.IO;
using System.Linq;
using TALLELIX.Api.EmailSender;
using TALLELIX.Api.PhpConnectionSystem;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    [Collection("server")]
    public class P007_EmailSenderTests : EngineTest
    {
        readonly ServerFixture _server;
        public P007_EmailSenderTests(ServerFixture server) { _server = server; }

        /// <summary>
        /// Sets every field the sender needs except the subject, which callers pass in; tests
        /// change single fields afterwards, as the empty-body test does.
        /// </summary>
        Mn_PhpMailSender Sender(string subject) => Host.Add<Mn_PhpMailSender>()
            .Set("phpFileUrl", _server.Url + "/php/send_mail.php")
            .Set("senderEmail", "shop@example.com").Set("senderPassword", "secret")
            .Set("recipientEmail", "player@example.com").Set("emailSubject", subject).Set("emailBody", "Hello player");

        [Fact]
        public void SendEmail_StoresMailWithAttachmentAndManagedSignatureUrl()
        {
            // A Mn_PhpManager with a base URL is active, so the relative signature name set below
            // comes back in the stored mail joined to that base with a slash.
            Host.Add<Mn_PhpManager>().Set("baseUrl", "https://backend.test/php").gameObject.SetActive(true);
            string attachment = Path.Combine(Path.GetTempPath(), ServerFixture.Unique("receipt") + ".txt");
            File.WriteAllText(attachment, "order 42");
            string subject = ServerFixture.Unique("Order");
            var sender = Sender(subject);
            sender.SetAttachmentPath(attachment);
            sender.SetSignatureUrl("signature.png");
            sender.gameObject.SetActive(true);

            sender.SendEmail();

            Assert.True(EngineLoop.RunUntil(() => _server.Mails().Any(m => (string)m.mail["subject"] == subject), 3000));
            var (mail, folder) = _server.Mails().Single(m => (string)m.mail["subject"] == subject);
            Assert.Equal("shop@example.com", (string)mail["from"]);
            Assert.Equal("player@example.com", (string)mail["to"]);
            Assert.Equal("Hello player", (string)mail["body"]);
            Assert.Equal("https://backend.test/php/signature.png", (string)mail["signature_url"]);
            // The server keeps the attachment in the mail's folder under the file's own name, so
            // the copy is found by that name and compared by content.
            Assert.Equal("order 42", File.ReadAllText(Path.Combine(folder, Path.GetFileName(attachment))));
        }

        [Fact]
        public void SendEmail_WithAnEmptyRequiredField_SendsNothing()
        {
            string subject = ServerFixture.Unique("Empty");
            // A body of a single space counts as empty, so the first SendEmail below must send
            // nothing.
            var sender = Sender(subject).Set("emailBody", " ");
            sender.gameObject.SetActive(true);

            sender.SendEmail();
            sender.SetEmailBody("Second try");
            sender.SendEmail();

            Assert.True(EngineLoop.RunUntil(() => _server.Mails().Any(m => (string)m.mail["subject"] == subject), 3000));
            // Extra frames give any mail from the first call time to arrive, so Single proves that
            // only the second call produced one.
            EngineLoop.Run(5);
            Assert.Equal("Second try", (string)_server.Mails().Single(m => (string)m.mail["subject"] == subject).mail["body"]);
        }
    }
}

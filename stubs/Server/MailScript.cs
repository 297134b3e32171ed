// Stand-in of the PHP mail script (part 007): a sent mail is written to <data>/mails/<time>_<n>/mail.json, with its attachment beside it.
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StubServer
{
    static class MailScript
    {
        public static void Map(WebApplication app, string dataDir)
        {
            int count = 0;
            StubServer.Script(app, "/php/send_mail.php", new object(), (f, ctx) =>
            {
                object missing = TicketScripts.Missing(f, "sender_email", "sender_password", "recipient_email", "subject", "body");
                if (missing != null) return missing;

                string folder = Path.Combine(dataDir, "mails", $"{DateTime.UtcNow:yyyyMMddHHmmssfff}_{++count}");
                Directory.CreateDirectory(folder);
                IFormFile file = ctx.Request.Form.Files["attachment"];
                string attachment = file == null ? null : Path.GetFileName(file.FileName);
                if (file != null)
                    using (var stream = File.Create(Path.Combine(folder, attachment))) file.CopyTo(stream);
                var mail = new { from = f("sender_email"), to = f("recipient_email"), subject = f("subject"), body = f("body"), signature_url = f("signature_url"), attachment };
                File.WriteAllText(Path.Combine(folder, "mail.tmp"), JsonSerializer.Serialize(mail));
                File.Move(Path.Combine(folder, "mail.tmp"), Path.Combine(folder, "mail.json"));
                return new { status = "success", message = "Mail sent to " + mail.to };
            });
        }
    }
}

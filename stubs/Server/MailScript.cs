// Stand-in of the PHP mail script (part 007): a sent mail is written to <data>/mails/<n>/mail.json, with its attachment beside it.
using System;
using System.IO;
using System.Text.Json;
using System.Threading;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StubServer
{
    static class MailScript
    {
        static int s_Count;

        public static void Map(WebApplication app, string dataDir)
        {
            app.MapPost("/php/send_mail.php", async ctx =>
            {
                var f = await StubServer.Form(ctx);
                foreach (string field in new[] { "sender_email", "sender_password", "recipient_email", "subject", "body" })
                    if (f(field).Length == 0)
                    {
                        await StubServer.Json(ctx, new { status = "error", message = field + " is missing" }, 400);
                        return;
                    }

                string folder = Path.Combine(dataDir, "mails", $"{DateTime.UtcNow:yyyyMMddHHmmssfff}_{Interlocked.Increment(ref s_Count)}");
                Directory.CreateDirectory(folder);
                IFormFile file = ctx.Request.Form.Files["attachment"];
                string attachment = null;
                if (file != null)
                {
                    attachment = Path.GetFileName(file.FileName);
                    using (var stream = File.Create(Path.Combine(folder, attachment))) await file.CopyToAsync(stream);
                }
                var mail = new
                {
                    from = f("sender_email"), to = f("recipient_email"), subject = f("subject"), body = f("body"),
                    signature_url = f("signature_url"), attachment
                };
                await File.WriteAllTextAsync(Path.Combine(folder, "mail.tmp"), JsonSerializer.Serialize(mail));
                File.Move(Path.Combine(folder, "mail.tmp"), Path.Combine(folder, "mail.json"));
                await StubServer.Json(ctx, new { status = "success", message = "Mail sent to " + mail.to });
            });
        }
    }
}

// Stand-in of the PHP account scripts (part 011): accounts per table, found by nickname or email.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;

namespace StubServer
{
    static class AccountScripts
    {
        public static void Map(WebApplication app, TableStore tables)
        {
            app.MapPost("/php/accounts/register.php", async ctx =>
            {
                var f = await StubServer.Form(ctx);
                object reply = TicketScripts.Missing(f, "nickname", "email", "password", "tableName");
                if (reply == null)
                    lock (tables.Sync)
                    {
                        if (Find(tables, f("tableName"), f("nickname")) != null || Find(tables, f("tableName"), f("email")) != null)
                            reply = new { success = false, message = "User already exists" };
                        else
                        {
                            var row = tables.Insert(f("tableName"), ("nickname", f("nickname")), ("email", f("email")), ("password", f("password")));
                            reply = new { success = true, message = "User registered", userId = int.Parse(row["id"]) };
                        }
                    }
                await StubServer.Json(ctx, reply);
            });

            app.MapPost("/php/accounts/login.php", async ctx =>
            {
                var f = await StubServer.Form(ctx);
                object reply;
                lock (tables.Sync)
                {
                    var row = Find(tables, f("tableName"), f("identifier"));
                    if (row == null) reply = new { success = false, message = "User not found" };
                    else if (row["password"] != f("password")) reply = new { success = false, message = "Wrong password" };
                    else reply = new { success = true, message = "Login successful", userId = int.Parse(row["id"]), email = row["email"], nickname = row["nickname"] };
                }
                await StubServer.Json(ctx, reply);
            });

            app.MapPost("/php/accounts/get_user_data.php", async ctx =>
            {
                var f = await StubServer.Form(ctx);
                object reply;
                lock (tables.Sync)
                {
                    var row = Find(tables, f("tableName"), f("identifier"));
                    reply = row == null
                        ? new { success = false, message = "User not found" }
                        : (object)new { success = true, message = "User found", userId = int.Parse(row["id"]), email = row["email"], nickname = row["nickname"], password = row["password"] };
                }
                await StubServer.Json(ctx, reply);
            });

            // The account's password becomes a new random one, which the reply carries for the client to mail.
            app.MapPost("/php/accounts/reset_password.php", async ctx =>
            {
                var f = await StubServer.Form(ctx);
                object reply;
                lock (tables.Sync)
                {
                    var row = Find(tables, f("tableName"), f("identifier"));
                    if (row == null) reply = new { success = false, message = "User not found" };
                    else
                    {
                        row["password"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(5)).ToLowerInvariant();
                        reply = new { success = true, message = "Password reset", temporaryPassword = row["password"], userId = int.Parse(row["id"]), email = row["email"], nickname = row["nickname"] };
                    }
                }
                await StubServer.Json(ctx, reply);
            });
        }

        static Dictionary<string, string> Find(TableStore tables, string table, string identifier) =>
            identifier.Length == 0 ? null : tables.Find(table, r =>
                string.Equals(r.GetValueOrDefault("nickname"), identifier, StringComparison.OrdinalIgnoreCase) || string.Equals(r.GetValueOrDefault("email"), identifier, StringComparison.OrdinalIgnoreCase));
    }
}

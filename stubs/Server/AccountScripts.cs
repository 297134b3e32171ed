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
            Dictionary<string, string> Account(Func<string, string> f, string identifier) =>
                identifier.Length == 0 ? null : tables.Find(f("tableName"), r =>
                    string.Equals(r.GetValueOrDefault("nickname"), identifier, StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(r.GetValueOrDefault("email"), identifier, StringComparison.OrdinalIgnoreCase));
            object NotFound = new { success = false, message = "User not found" };

            StubServer.Script(app, "/php/accounts/register.php", tables.Sync, (f, ctx) =>
            {
                if (TicketScripts.Missing(f, "nickname", "email", "password", "tableName") is object error) return error;
                if (Account(f, f("nickname")) != null || Account(f, f("email")) != null) return new { success = false, message = "User already exists" };
                var row = tables.Insert(f("tableName"), ("nickname", f("nickname")), ("email", f("email")), ("password", f("password")));
                return new { success = true, message = "User registered", userId = int.Parse(row["id"]) };
            });

            StubServer.Script(app, "/php/accounts/login.php", tables.Sync, (f, ctx) =>
            {
                var row = Account(f, f("identifier"));
                if (row == null) return NotFound;
                if (row["password"] != f("password")) return new { success = false, message = "Wrong password" };
                return new { success = true, message = "Login successful", userId = int.Parse(row["id"]), email = row["email"], nickname = row["nickname"] };
            });

            StubServer.Script(app, "/php/accounts/get_user_data.php", tables.Sync, (f, ctx) =>
            {
                var row = Account(f, f("identifier"));
                if (row == null) return NotFound;
                return new { success = true, message = "User found", userId = int.Parse(row["id"]), email = row["email"], nickname = row["nickname"], password = row["password"] };
            });

            // The account's password becomes a new random one, which the reply carries for the client to mail.
            StubServer.Script(app, "/php/accounts/reset_password.php", tables.Sync, (f, ctx) =>
            {
                var row = Account(f, f("identifier"));
                if (row == null) return NotFound;
                row["password"] = Convert.ToHexString(RandomNumberGenerator.GetBytes(5)).ToLowerInvariant();
                return new { success = true, message = "Password reset", temporaryPassword = row["password"], userId = int.Parse(row["id"]), email = row["email"], nickname = row["nickname"] };
            });
        }
    }
}

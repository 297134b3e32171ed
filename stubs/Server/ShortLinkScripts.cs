// Stand-in of the PHP short-link scripts (part 050): tokens that stand for a long URL until their ttl runs out; /s/{token} redirects.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StubServer
{
    static class ShortLinkScripts
    {
        const string Alphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

        public static void Map(WebApplication app)
        {
            var links = new Dictionary<string, (string longUrl, DateTime expires)>();

            StubServer.Script(app, "/php/short_links/create.php", links, (f, ctx) =>
            {
                if (!Uri.IsWellFormedUriString(f("long_url"), UriKind.Absolute) || !int.TryParse(f("ttl_seconds"), out int ttl) || ttl <= 0)
                    return new { status = "error", message = "long_url must be an absolute URL and ttl_seconds a positive number" };
                string token = RandomNumberGenerator.GetString(Alphabet, 8);
                links[token] = (f("long_url"), DateTime.UtcNow.AddSeconds(ttl));
                return new { status = "success", message = $"Link valid for {ttl} s", token, short_url = $"{ctx.Request.Scheme}://{ctx.Request.Host}/s/{token}" };
            });

            StubServer.Script(app, "/php/short_links/resolve.php", links, (f, ctx) =>
            {
                string error = Resolve(links, f("token"), out string longUrl);
                return error == null ? new { status = "success", message = "ok", long_url = longUrl } : (object)new { status = "error", message = error };
            });

            app.MapGet("/s/{token}", async ctx =>
            {
                string error = Resolve(links, (string)ctx.Request.RouteValues["token"], out string longUrl);
                if (error == null) ctx.Response.Redirect(longUrl);
                else { ctx.Response.StatusCode = StatusCodes.Status404NotFound; await ctx.Response.WriteAsync(error); }
            });
        }

        /// <summary>Null and the long URL, or the error text for an unknown or expired token.</summary>
        static string Resolve(Dictionary<string, (string longUrl, DateTime expires)> links, string token, out string longUrl)
        {
            longUrl = null;
            lock (links)
            {
                if (token == null || !links.TryGetValue(token, out var link)) return "Link not found";
                if (DateTime.UtcNow >= link.expires) return "Link expired";
                longUrl = link.longUrl;
                return null;
            }
        }
    }
}

// Stand-in of the toolkit's remote services: one ASP.NET Core minimal-API program. Each script reads the
// fields the toolkit sends and answers from the request and the state it keeps (in memory; mails go to files).
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace StubServer
{
    public static class StubServer
    {
        /// <summary>`dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--data folder]`.</summary>
        public static void Main(string[] args)
        {
            int i = Array.IndexOf(args, "--data");
            string dataDir = i >= 0 && i + 1 < args.Length ? args[i + 1] : null;
            Build(args.Where((a, k) => k != i && k != i + 1 || i < 0).ToArray(), dataDir, quiet: false).Run();
        }

        /// <summary>Starts the server in-process on `url` ("http://127.0.0.1:0" takes a free port: read it from app.Urls).</summary>
        public static WebApplication Start(string url, string dataDir)
        {
            WebApplication app = Build(new[] { "--urls", url }, dataDir, quiet: true);
            app.StartAsync().GetAwaiter().GetResult();
            return app;
        }

        static WebApplication Build(string[] args, string dataDir, bool quiet)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            if (quiet) builder.Logging.ClearProviders();
            WebApplication app = builder.Build();
            var tables = new TableStore();
            dataDir ??= Path.Combine(Path.GetTempPath(), "TALLELIX-stub-server");
            Directory.CreateDirectory(dataDir);

            MailScript.Map(app, dataDir);
            ImageScript.Map(app, tables);
            TicketScripts.Map(app, tables);
            AccountScripts.Map(app, tables);
            TableScript.Map(app, tables);
            ShortLinkScripts.Map(app);
            StatsScripts.Map(app);
            QrImageApi.Map(app);
            DownloaderApis.Map(app);
            TimeApi.Map(app);
            DropboxApi.Map(app, dataDir);
            ChatScripts.Map(app, tables);
            WebSocketRelay.Map(app);
            return app;
        }

        /// <summary>Maps a POST script: `answer` gets the form and the request and returns the JSON reply (a string is
        /// sent as plain text); it runs under `sync`, the lock of the state the script reads and changes.</summary>
        internal static void Script(WebApplication app, string path, object sync, Func<Func<string, string>, HttpContext, object> answer)
        {
            app.MapPost(path, async ctx =>
            {
                var form = await Form(ctx);
                object reply;
                lock (sync) reply = answer(form, ctx);
                await (reply is string text ? ctx.Response.WriteAsync(text) : Json(ctx, reply));
            });
        }

        internal static Task Json(HttpContext ctx, object body)
        {
            ctx.Response.ContentType = "application/json; charset=utf-8";
            return ctx.Response.WriteAsync(JsonSerializer.Serialize(body));
        }

        /// <summary>The posted form (urlencoded or multipart); a missing field reads as "".</summary>
        internal static async Task<Func<string, string>> Form(HttpContext ctx)
        {
            IFormCollection form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync() : FormCollection.Empty;
            return name => form[name].ToString();
        }

        internal static long UnixMs() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }
}

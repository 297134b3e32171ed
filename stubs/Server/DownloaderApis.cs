// Stand-in of the video services part 013's downloaders call (reached through UNITY_URL_MAP): Invidious instances,
// the converter sites and the PHP download script. The first path segment names the instance or site, so
// `https://yewtu.be=http://127.0.0.1:5080/yewtu.be` keeps them apart. Videos and their "media" are made from the
// request: every well-formed id is a video, and a video marked live (POST /youtube/live/{id}, the host's part)
// has no streams and cannot be converted.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace StubServer
{
    static class DownloaderApis
    {
        static readonly Regex VideoId = new Regex(@"^[A-Za-z0-9_-]{11}$");
        static readonly Regex WatchUrl = new Regex(@"^https?://(?:www\.|m\.)?(?:youtube\.com/watch\?(?:.*&)?v=|youtu\.be/)([A-Za-z0-9_-]{11})(?:[&#?].*)?$");

        /// <summary>Stream itags the Invidious stand-in offers: mime type, quality label, bitrate; adaptive ones carry one track.</summary>
        static readonly (int itag, string type, string quality, int bitrate, bool adaptive)[] Streams =
        {
            (18, "video/mp4; codecs=\"avc1.42001E, mp4a.40.2\"", "360p", 500000, false),
            (22, "video/mp4; codecs=\"avc1.64001F, mp4a.40.2\"", "720p", 1500000, false),
            (137, "video/mp4; codecs=\"avc1.640028\"", "1080p", 4000000, true),
            (140, "audio/mp4; codecs=\"mp4a.40.2\"", "", 128000, true),
            (251, "audio/webm; codecs=\"opus\"", "", 160000, true),
        };

        public static void Map(WebApplication app)
        {
            var live = new HashSet<string>();
            bool IsLive(string id) { lock (live) return live.Contains(id); }

            app.MapPost("/youtube/live/{id}", ctx => { lock (live) live.Add(Route(ctx, "id")); return Task.CompletedTask; });

            app.MapGet("/{instance}/api/v1/videos/{id}", async ctx =>
            {
                string instance = Route(ctx, "instance"), id = Route(ctx, "id");
                if (!VideoId.IsMatch(id)) { ctx.Response.StatusCode = 400; await StubServer.Json(ctx, new { error = "Invalid video id" }); return; }
                string origin = $"{ctx.Request.Scheme}://{ctx.Request.Host}/{instance}";
                object Stream((int itag, string type, string quality, int bitrate, bool adaptive) s) => new
                {
                    s.itag, url = $"{origin}/videoplayback?v={id}&itag={s.itag}", s.type, s.quality, s.bitrate, clen = Media(instance, id, s.itag.ToString()).Length
                };
                bool onAir = IsLive(id);
                await StubServer.Json(ctx, new
                {
                    title = Title(id), videoId = id, lengthSeconds = onAir ? 0 : Seconds(id), liveNow = onAir,
                    videoThumbnails = new[] { new { quality = "maxres", url = $"{origin}/vi/{id}/maxres.jpg", width = 1280, height = 720 } },
                    hlsUrl = onAir ? $"{origin}/api/manifest/hls_variant/{id}" : null,
                    formatStreams = onAir ? new object[0] : Streams.Where(s => !s.adaptive).Select(Stream).ToArray(),
                    adaptiveFormats = onAir ? new object[0] : Streams.Where(s => s.adaptive).Select(Stream).ToArray(),
                });
            });

            app.MapGet("/{instance}/videoplayback", ctx =>
            {
                string v = ctx.Request.Query["v"], itag = ctx.Request.Query["itag"];
                bool served = VideoId.IsMatch(v ?? "") && Streams.Any(s => s.itag.ToString() == itag) && !IsLive(v);
                return Send(ctx, served ? Media(Route(ctx, "instance"), v, itag) : null, "application/octet-stream");
            });

            // Converter sites: GET ?url=&format= (and the same fields as a JSON body, for a custom endpoint).
            app.MapMethods("/{site}/apis/fetch.php", new[] { "GET", "POST" }, async ctx =>
            {
                string site = Route(ctx, "site");
                var q = ctx.Request.Query;
                string url = q["url"], format = q["format"];
                if (HttpMethods.IsPost(ctx.Request.Method))
                {
                    var body = await JsonSerializer.DeserializeAsync<Dictionary<string, string>>(ctx.Request.Body);
                    body.TryGetValue("url", out url);
                    body.TryGetValue("format", out format);
                }
                string error = Convert(url, format, out string id);
                await StubServer.Json(ctx, error != null ? new { error } : (object)Answer(ctx, site + "/converted", id, format, site));
            });

            app.MapGet("/{site}/converted/{file}", ctx => Converted(ctx, Route(ctx, "site")));

            StubServer.Script(app, "/php/youtube/download.php", live, (f, ctx) =>
            {
                string error = Convert(f("url"), f("format"), out string id);
                if (error != null) return new { status = "error", message = error };
                return Answer(ctx, "php/youtube/files", id, f("format"), "php");
            });

            app.MapGet("/php/youtube/files/{file}", ctx => Converted(ctx, "php"));

            string Convert(string url, string format, out string id)
            {
                Match m = WatchUrl.Match(url ?? "");
                id = m.Success ? m.Groups[1].Value : null;
                if (id == null) return "Invalid YouTube URL";
                if (format != "mp3" && format != "mp4") return "Unsupported format: " + format;
                return IsLive(id) ? "Live streams cannot be converted" : null;
            }
        }

        /// <summary>The converter's reply: a download link under `path` plus the video's data.</summary>
        static Dictionary<string, object> Answer(HttpContext ctx, string path, string id, string format, string source)
        {
            int seconds = Seconds(id);
            return new Dictionary<string, object>
            {
                ["status"] = "success", ["message"] = "Ready", ["title"] = Title(id), ["duration"] = $"{seconds / 60}:{seconds % 60:00}",
                ["filesize"] = Media(source, id, format).Length.ToString(),
                ["download"] = $"{ctx.Request.Scheme}://{ctx.Request.Host}/{path}/{id}.{format}",
            };
        }

        /// <summary>A converted file `{id}.mp3|mp4` named by the route's `file`.</summary>
        static Task Converted(HttpContext ctx, string source)
        {
            string file = Route(ctx, "file");
            string id = System.IO.Path.GetFileNameWithoutExtension(file), format = System.IO.Path.GetExtension(file).TrimStart('.');
            bool served = VideoId.IsMatch(id) && (format == "mp3" || format == "mp4");
            return Send(ctx, served ? Media(source, id, format) : null, format == "mp3" ? "audio/mpeg" : "video/mp4");
        }

        /// <summary>The bytes, or 404 when null.</summary>
        static Task Send(HttpContext ctx, byte[] body, string contentType)
        {
            if (body == null) { ctx.Response.StatusCode = StatusCodes.Status404NotFound; return Task.CompletedTask; }
            ctx.Response.ContentType = contentType;
            return ctx.Response.Body.WriteAsync(body, 0, body.Length);
        }

        static string Route(HttpContext ctx, string name) => (string)ctx.Request.RouteValues[name];

        /// <summary>The stand-in's "media": a small file naming what it is, made from the request.</summary>
        internal static byte[] Media(string source, string id, string kind) =>
            Encoding.UTF8.GetBytes($"stand-in media {kind} of video {id} from {source}\n");

        /// <summary>
        /// The title is "Video " followed by the id, where the real services report the video's own
        /// title.
        /// </summary>
        static string Title(string id) => "Video " + id;

        /// <summary>
        /// The length comes from the id rather than from any video: 30 plus the sum of its
        /// character codes modulo 600, so always 30 to 629 seconds. For "aaaaaaaaaaa" that is 30 +
        /// 1067 % 600 = 497, which Answer shows as "8:17".
        /// </summary>
        static int Seconds(string id) => 30 + id.Sum(c => c) % 600;
    }
}

// Stand-in of the PHP image script (part 008): stores base64 images per table and returns them by id.
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;

namespace StubServer
{
    static class ImageScript
    {
        public static void Map(WebApplication app, TableStore tables)
        {
            app.MapPost("/php/images.php", async ctx =>
            {
                var f = await StubServer.Form(ctx);
                string table = f("tableName");
                if (table.Length == 0) { await StubServer.Json(ctx, new { status = "error", message = "tableName is missing" }, 400); return; }
                string[] images = f("imageBase64").Length > 0 ? new[] { f("imageBase64") } : List(f("imagesBase64"));
                string[] ids = List(f("imageIds"));
                if (images == null && ids == null) { await StubServer.Json(ctx, new { status = "error", message = "no images or ids" }, 400); return; }

                object reply;
                lock (tables.Sync)
                {
                    if (images != null)
                    {
                        var added = images.Select(img => tables.Insert(table, ("imageBase64", img))["id"]).ToArray();
                        reply = new { status = "success", ids = added };
                    }
                    else
                    {
                        var found = ids.Select(id => tables.Find(table, r => r["id"] == id && r.ContainsKey("imageBase64"))).Where(r => r != null)
                            .Select(r => new { id = r["id"], imageBase64 = r["imageBase64"] }).ToArray();
                        reply = new { status = "success", images = found, missing = ids.Where(id => found.All(x => x.id != id)).ToArray() };
                    }
                }
                await StubServer.Json(ctx, reply);
            });
        }

        /// <summary>The JSON array text the toolkit sends (["a","b"]); null when the field is absent.</summary>
        static string[] List(string field) => field.Length == 0 ? null : JsonSerializer.Deserialize<List<string>>(field).ToArray();
    }
}

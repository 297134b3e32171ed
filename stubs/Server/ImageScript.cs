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
            StubServer.Script(app, "/php/images.php", tables.Sync, (f, ctx) =>
            {
                string table = f("tableName");
                string[] images = f("imageBase64").Length > 0 ? new[] { f("imageBase64") } : List(f("imagesBase64"));
                string[] ids = List(f("imageIds"));
                if (table.Length == 0 || images == null && ids == null)
                {
                    ctx.Response.StatusCode = 400;
                    return new { status = "error", message = "tableName and imageBase64, imagesBase64 or imageIds are needed" };
                }
                if (images != null)
                    return new { status = "success", ids = images.Select(img => tables.Insert(table, ("imageBase64", img))["id"]).ToArray() };

                var found = ids.Select(id => tables.Find(table, r => r["id"] == id && r.ContainsKey("imageBase64"))).Where(r => r != null)
                    .Select(r => new { id = r["id"], imageBase64 = r["imageBase64"] }).ToArray();
                return new { status = "success", images = found, missing = ids.Where(id => found.All(x => x.id != id)).ToArray() };
            });
        }

        /// <summary>The JSON array text the toolkit sends (["a","b"]); null when the field is absent.</summary>
        static string[] List(string field) => field.Length == 0 ? null : JsonSerializer.Deserialize<List<string>>(field).ToArray();
    }
}

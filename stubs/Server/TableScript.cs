// Stand-in of the PHP table download script (part 040): the rows of any table the other scripts keep (accounts, tickets, images).
using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;

namespace StubServer
{
    static class TableScript
    {
        public static void Map(WebApplication app, TableStore tables)
        {
            StubServer.Script(app, "/php/download_table.php", tables.Sync, (f, ctx) =>
            {
                string table = f("tableName");
                int.TryParse(f("maxRows"), out int maxRows);
                int.TryParse(f("offset"), out int offset);
                if (!tables.Exists(table)) return new { status = "error", message = "Table not found: " + table, table, count = 0, rows = new object[0] };
                var rows = tables.Rows(table).Skip(Math.Max(0, offset)).Take(maxRows > 0 ? maxRows : int.MaxValue)
                    .Select(r => new { columns = r.Select(c => new { key = c.Key, value = c.Value }).ToArray() }).ToArray();
                return new { status = "ok", message = "Rows: " + rows.Length, table, count = rows.Length, rows };
            });
        }
    }
}

/*
 * Tests downloading a server table into a rows database, looking up values on a row holder, and
 * showing stored rows through a pooled dashboard. Tests in the server collection share one
 * ServerFixture. Because xUnit builds a new instance per test, each test registers Ann, Bob and
 * Cid into its own uniquely named table.
 */
using System.Linq;
using TALLELIX.UIModule.DashboardSystem;
using TALLELIX.UIModule.LayoutAutoResize;
using TALLELIX.UtilitySystems.PoolingSystem;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    [Collection("server")]
    public class P040_DashboardTests : EngineTest
    {
        readonly ServerFixture _server;
        readonly string _table = ServerFixture.Unique("players");

        public P040_DashboardTests(ServerFixture server)
        {
            _server = server;
            foreach (string nick in new[] { "Ann", "Bob", "Cid" })
                _server.Post("/php/accounts/register.php", ("nickname", nick), ("email", nick + "@example.com"), ("password", "pw"), ("tableName", _table));
        }

        Mn_PhpDownloadTableToRowsDatabase Downloader(SO_TableRowsDatabase db, string table)
        {
            // Points the downloader at the fixture's download script, a table and the database to
            // fill, then activates it. Execute still has to be called afterwards.
            var downloader = Host.Add<Mn_PhpDownloadTableToRowsDatabase>().Set("phpFileUrl", _server.Url + "/php/download_table.php")
                .Set("tableName", table).Set("targetDatabase", db);
            downloader.gameObject.SetActive(true);
            return downloader;
        }

        [Fact]
        public void Download_StoresThePageOfRowsUnderPrefixedIds()
        {
            var db = ScriptableObject.CreateInstance<SO_TableRowsDatabase>();
            var downloader = Downloader(db, _table).Set("maxRows", 2).Set("offset", 1);

            // One row is skipped and two are taken, which leaves the second and third
            // registrations. They are stored under ids made of the table name, a colon and the row
            // id.
            downloader.Execute();

            // The rows arrive later, so the loop runs until they show up or the 3000 limit is
            // reached.
            Assert.True(EngineLoop.RunUntil(() => db.GetElements().Count > 0, 3000));
            Assert.Equal(new[] { _table + ":2", _table + ":3" }, db.GetElements().Select(e => e.Getid()));
            Assert.Equal(new[] { "Bob", "Cid" }, db.GetElements().Select(e => e.GetInfo().Get("nickname")));
        }

        [Fact]
        public void Download_OfAnUnknownTable_KeepsTheDatabase()
        {
            var db = ScriptableObject.CreateInstance<SO_TableRowsDatabase>();
            Downloader(db, _table).Execute();
            Assert.True(EngineLoop.RunUntil(() => db.GetElements().Count == 3, 3000));

            Downloader(db, ServerFixture.Unique("missing")).Execute();
            // The result of this wait is ignored. Nothing is expected to change, so the short wait
            // only gives the request for the missing table time to finish before the count is
            // checked.
            EngineLoop.RunUntil(() => db.GetElements().Count != 3, 300);

            Assert.Equal(3, db.GetElements().Count);
        }

        [Fact]
        public void RowHolder_LooksUpColumnsIgnoringCase_AndListsItsKeys()
        {
            var row = new S_TableRow { table = _table };
            row.Set("id", "7");
            row.Set("Nickname", "Ann");
            var holder = Host.Add<Mn_TableRowHolder>();

            holder.SetRow(row);

            // The lookup trims the key and ignores case. The key list keeps each column's original
            // spelling, in insertion order.
            Assert.True(holder.TryGetValue(" NICKNAME ", out string nickname));
            Assert.Equal("Ann", nickname);
            Assert.False(holder.TryGetValue("email", out _));
            Assert.Equal(new[] { "id", "Nickname" }, holder.GetKeysSnapshot());
        }

        [Fact]
        public void Dashboard_ShowsOneHolderPerStoredRow_AndRemovesTheMatchingOne()
        {
            var db = ScriptableObject.CreateInstance<SO_TableRowsDatabase>();
            foreach (string nick in new[] { "Ann", "Bob" })
            {
                var row = new S_TableRow { table = _table };
                row.Set("nickname", nick);
                db.Upsert(nick, row);
            }
            var template = new GameObject("row", typeof(RectTransform));
            template.SetActive(false);
            template.AddComponent<Mn_TableRowHolder>();
            // The template stays inactive and carries the holder component that the dashboard
            // fills.
            var pool = Host.Add<Mn_Pooler>().Set("poolableObject", template).Set("poolStack", 2)
                .Set("activeParent", new GameObject("on")).Set("deactiveParent", new GameObject("off"));
            var layout = Host.Add<Mn_VerticalAutoResize>();
            var dashboard = Host.Add<Mn_Dashboard>().Set("pooler", pool).Set("layoutAutoResize", layout).Set("tableRowsDatabase", db);
            foreach (var c in new Component[] { pool, layout, dashboard }) c.gameObject.SetActive(true);

            dashboard.UpdateEntireDashboard();
            // Reads the nicknames in the layout's item order.
            string Shown() => string.Join(",", layout.GetAllItems().Select(i => i.GetComponent<Mn_TableRowHolder>().CurrentRow.Get("nickname")));
            Assert.Equal("Ann,Bob", Shown());
            Assert.All(layout.GetAllItems(), i => Assert.True(i.activeSelf));

            // Removing the first element takes only its holder off the dashboard. The database
            // still holds Ann, as the later rebuild shows.
            dashboard.RemoveElement(db.GetElements()[0].GetInfo());

            Assert.Equal("Bob", Shown());

            // The rebuild after a removal and a new stored row keeps one live holder per row.
            var cid = new S_TableRow { table = _table };
            cid.Set("nickname", "Cid");
            db.Upsert("Cid", cid);
            dashboard.UpdateEntireDashboard();
            EngineLoop.Step();
            Assert.All(layout.GetAllItems(), i => Assert.True(i != null && i.activeSelf));
            Assert.Equal("Ann,Bob,Cid", Shown());
        }
    }
}

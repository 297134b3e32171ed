/*
 * Exercises Mn_TicketTokenSender, Mn_TicketTokenRedeemer and Mn_TicketTokenDeleter against PHP
 * scripts on the test server, all sharing one table per test. Op builds any of them pointed at a
 * script and that table. SendBatch creates tickets and returns their codes, which the redeem and
 * delete tests then act on. Codes come from a Mn_Code generator whose output repeats for the seed
 * given to Random.InitState, which is how the duplicate test forces a collision.
 */
using System.Collections.Generic;
using TALLELIX.Api.Tickets;
using TALLELIX.UtilitySystem.AppInfoStats;
using TALLELIX.UtilitySystem.CodeGenerator;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    [Collection("server")]
    public class P010_TicketsTests : EngineTest
    {
        readonly ServerFixture _server;
        /// <summary>
        /// xUnit builds a new class instance for every test, so each test gets its own table name.
        /// </summary>
        readonly string _table = ServerFixture.Unique("tickets");

        public P010_TicketsTests(ServerFixture server)
        {
            _server = server;
            // Every test starts with an active Mn_AppInfo holding a client and a project, added
            // before any ticket component.
            Host.Add<Mn_AppInfo>().Set("client", "Acme").Set("project", "Quiz").gameObject.SetActive(true);
        }

        T Op<T>(string script) where T : Component =>
            Host.Add<T>().Set("phpFileUrl", _server.Url + "/php/tickets/" + script).Set("tableName", _table);

        /// <summary>Creates `times` tickets with the code generator seeded by `seed`; returns the created codes.</summary>
        List<string> SendBatch(int times, int seed, List<string> duplicates = null)
        {
            var generator = Host.Add<Mn_Code>();
            generator.gameObject.SetActive(true);
            var sender = Op<Mn_TicketTokenSender>("create.php").Set("codeGenerator", generator).Set("times", times)
                .Set("rewardKey", "VIP_PASS").Set("perTicketTimeoutSeconds", 600f);
            var created = new List<string>();
            // -1 means not finished; OnBatchCompleted reports how many tickets were created.
            int completed = -1;
            sender.OnTicketCreated.AddListener(created.Add);
            if (duplicates != null) sender.OnTicketDuplicate.AddListener(duplicates.Add);
            sender.OnBatchCompleted.AddListener(n => completed = n);
            sender.gameObject.SetActive(true);

            // Seeding right before SendBatch makes the generated codes repeat for the same seed,
            // as the duplicate test needs.
            Random.InitState(seed);
            sender.SendBatch();

            Assert.True(EngineLoop.RunUntil(() => completed >= 0, 5000));
            // The completed count must equal times, so a retried duplicate counts once and does
            // not fail the batch.
            Assert.Equal(times, completed);
            return created;
        }

        [Fact]
        public void SendBatch_CreatesEachCode_AndRetriesADuplicate()
        {
            var first = SendBatch(1, seed: 7);
            var duplicates = new List<string>();

            // Same seed again: the first generated code equals the one from the first batch, the
            // server reports it as a duplicate, and the sender draws new codes until two unique
            // tickets exist.
            var second = SendBatch(2, seed: 7, duplicates);

            Assert.Equal(first, duplicates);
            Assert.Equal(2, second.Count);
            Assert.DoesNotContain(first[0], second);
            Assert.NotEqual(second[0], second[1]);
        }

        [Fact]
        public void SendBatch_DisabledMidway_FailsAndCanBeSentAgain()
        {
            var generator = Host.Add<Mn_Code>();
            generator.gameObject.SetActive(true);
            var sender = Op<Mn_TicketTokenSender>("create.php").Set("codeGenerator", generator).Set("times", 1).Set("rewardKey", "VIP_PASS");
            var failed = new List<string>();
            int completed = -1;
            sender.OnBatchFailed.AddListener(failed.Add);
            sender.OnBatchCompleted.AddListener(n => completed = n);
            sender.gameObject.SetActive(true);

            sender.SendBatch();
            // Disabling while the first request runs ends that batch with one OnBatchFailed call
            // carrying the message below; after re-enabling, a new batch completes normally.
            sender.gameObject.SetActive(false);
            sender.gameObject.SetActive(true);
            sender.SendBatch();

            Assert.True(EngineLoop.RunUntil(() => completed >= 0, 5000));
            Assert.Equal(new[] { "Disabled during batch." }, failed);
        }

        [Fact]
        public void Redeem_GivesTheRewardOnce_ThenAlreadyRedeemed_AndNotFoundForAnUnknownCode()
        {
            string code = SendBatch(1, seed: 3)[0];
            var redeemer = Op<Mn_TicketTokenRedeemer>("redeem.php");
            var outcomes = new List<string>();
            redeemer.OnRedeemed.AddListener(reward => outcomes.Add("redeemed " + reward));
            redeemer.OnAlreadyRedeemed.AddListener(() => outcomes.Add("already"));
            redeemer.OnNotFound.AddListener(() => outcomes.Add("not found"));
            redeemer.gameObject.SetActive(true);
            redeemer.SetPlayerNickname("Mario");

            foreach (string c in new[] { code, code, "NOPE" })
            {
                // Each redeem is awaited before the next, so outcomes stay in call order: first
                // success, then already redeemed, then an unknown code.
                int before = outcomes.Count;
                redeemer.SetInputCode(c);
                redeemer.Redeem();
                Assert.True(EngineLoop.RunUntil(() => outcomes.Count > before, 3000));
            }

            Assert.Equal(new[] { "redeemed VIP_PASS", "already", "not found" }, outcomes);
            // The downloaded table's first row must record the redeeming nickname in its columns.
            var columns = _server.Post("/php/download_table.php", ("tableName", _table))["rows"][0]["columns"];
            Assert.Contains(columns, c => (string)c["key"] == "redeemed_by_nickname" && (string)c["value"] == "Mario");
        }

        [Fact]
        public void Redeem_WithAnEmptyNickname_IsRejectedWithoutSending()
        {
            var redeemer = Op<Mn_TicketTokenRedeemer>("redeem.php");
            var rejected = new List<string>();
            redeemer.OnRejected.AddListener(rejected.Add);
            redeemer.gameObject.SetActive(true);
            redeemer.SetInputCode("ABC");

            redeemer.Redeem();
            // A few frames give any send a chance to happen; only the single rejection is
            // expected, with the message checked below.
            EngineLoop.Run(3);

            Assert.Equal(new[] { "error: playerNickname is empty." }, rejected);
        }

        [Fact]
        public void DeleteByCode_DeletesOnce_ThenReportsNotFound()
        {
            string code = SendBatch(1, seed: 11)[0];
            var deleter = Op<Mn_TicketTokenDeleter>("delete.php");
            var outcomes = new List<string>();
            deleter.OnDeleted.AddListener(c => outcomes.Add("deleted " + c));
            deleter.OnNotFound.AddListener(c => outcomes.Add("not found " + c));
            deleter.gameObject.SetActive(true);

            deleter.DeleteByCode(code);
            Assert.True(EngineLoop.RunUntil(() => outcomes.Count == 1, 3000));
            // The second delete of the same code reports not found, passing that code to the
            // event.
            deleter.DeleteByCode(code);
            Assert.True(EngineLoop.RunUntil(() => outcomes.Count == 2, 3000));

            Assert.Equal(new[] { "deleted " + code, "not found " + code }, outcomes);
        }
    }
}

using System.Collections;
using System.Collections.Generic;
using System.Threading;
using TALLELIX.UIModule.QrGenerator;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace TALLELIX.Tests
{
    [Collection("server")]
    public class P050_QrGeneratorTests : EngineTest
    {
        readonly ServerFixture _server;
        public P050_QrGeneratorTests(ServerFixture server) { _server = server; }

        T Php<T>(string script) where T : Component
        {
            var op = Host.Add<T>().Set("phpFileUrl", _server.Url + "/php/short_links/" + script);
            op.gameObject.SetActive(true);
            return op;
        }

        /// <summary>Resolves a token through the toolkit; returns "long: url" or "error: message".</summary>
        string Resolve(string token)
        {
            var resolver = Php<Mn_PhpResolveShortLink>("resolve.php");
            string outcome = null;
            resolver.OnLongUrl.AddListener(u => outcome = "long: " + u);
            resolver.OnErrorMessage.AddListener(e => outcome = "error: " + e);
            resolver.SetToken(token);
            resolver.Execute();
            Assert.True(EngineLoop.RunUntil(() => outcome != null, 3000));
            return outcome;
        }

        [Fact]
        public void LinkBuilder_EscapesParams_DrawsRandomOnes_FiresTheirEvents_AndMatchesTrimmedNames()
        {
            var builder = Host.Add<Mn_QrLinkBuilder>();
            builder.AddOrUpdateParam("id", "5");
            builder.AddOrUpdateParam("name", "a b&c");
            builder.AddOrUpdateParam("token", "", ParamValueMode.RandomOnGenerate);
            builder.AddOrUpdateParam("ref", "x");
            builder.RemoveParam(" REF ");
            var fired = new List<string>();
            foreach (var item in builder.Get<IList>("parameters"))
                item.Get<UnityEvent<string>>("onValue").AddListener(fired.Add);

            string url = builder.BuildFinalUrl("https://x.test/p");
            builder.FireParamEvents();

            Assert.True(builder.TryGetLastResolvedValue("TOKEN", out string token));
            Assert.Matches("^[0-9a-f]{32}$", token);
            Assert.Equal("https://x.test/p?id=5&name=a+b%26c&token=" + token, url);
            Assert.Equal(new[] { "5", "a b&c", token }, fired);
        }

        [Fact]
        public void ShortLink_CreateThenResolve_GivesBackTheLongUrl()
        {
            var creator = Php<Mn_PhpCreateShortLink>("create.php");
            string token = null, shortUrl = null;
            creator.OnToken.AddListener(t => token = t);
            creator.OnShortUrl.AddListener(u => shortUrl = u);
            creator.SetLongUrl(" https://x.test/p?id=5 ");

            creator.Execute();

            Assert.True(EngineLoop.RunUntil(() => shortUrl != null, 3000));
            Assert.Equal(_server.Url + "/s/" + token, shortUrl);
            Assert.Equal("long: https://x.test/p?id=5", Resolve(token));
        }

        [Fact]
        public void ResolveShortLink_ReportsExpiredUnknownAndEmptyTokens()
        {
            string token = (string)_server.Post("/php/short_links/create.php", ("long_url", "https://x.test/old"), ("ttl_seconds", "1"))["token"];
            Thread.Sleep(1100);
            var resolver = Php<Mn_PhpResolveShortLink>("resolve.php");
            var errors = new List<string>();
            resolver.OnErrorMessage.AddListener(errors.Add);
            resolver.SetToken(" ");
            resolver.Execute();

            Assert.Equal(new[] { "token is null/empty." }, errors);
            Assert.Equal("error: Link expired", Resolve(token));
            Assert.Equal("error: Link not found", Resolve("nope"));
        }
    }
}

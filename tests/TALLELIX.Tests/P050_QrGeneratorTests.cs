/*
 * Tests the QR toolkit against the stub server: the direct and short-link flows, PNG export, the
 * link builder's parameters, and the short-link create and resolve scripts. Generate wires a flow
 * as a scene would, with a link builder holding id=5 and a RawImage target, then starts the flow
 * and waits for its final URL. AssertQrEncodes then checks the shown texture module by module
 * against QRCoder's matrix for that URL. Php points a component's script URL at the stub, which is
 * how the short-link scripts are reached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using QRCoder;
using TALLELIX.UIModule.QrGenerator;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace TALLELIX.Tests
{
    [Collection("server")]
    public class P050_QrGeneratorTests : EngineTest
    {
        readonly ServerFixture _server;

        /// <summary>The QR image API's constant URL reaches the stub server.</summary>
        public P050_QrGeneratorTests(ServerFixture server)
        {
            _server = server;
            // The QR image API's host maps to the stub, so the RemotePng mode fetches its image
            // from there.
            Environment.SetEnvironmentVariable("UNITY_URL_MAP", "https://api.qrserver.com=" + server.Url);
        }

        public override void Dispose()
        {
            // Clearing the mapping keeps later test classes from inheriting this redirect.
            Environment.SetEnvironmentVariable("UNITY_URL_MAP", null);
            base.Dispose();
        }

        /// <summary>A flow wired as in the Inspector (builder with id=5, a RawImage target), generated until its final URL event.</summary>
        (T flow, RawImage image, string finalUrl) Generate<T>(params (string field, object value)[] fields) where T : Mn_QrFlowBase
        {
            var image = Host.Add<RawImage>();
            var builder = Host.Add<Mn_QrLinkBuilder>();
            builder.AddOrUpdateParam("id", "5");
            var flow = Host.Add<T>().Set("linkBuilder", builder).Set("qrCodeImage", image).Set("baseUrl", "https://qr-target.example/play")
                .Set("rendererMode", QrRendererMode.RemotePng).Set("qrSize", 64).Set("revealInWindowsExplorer", false);
            foreach (var (field, value) in fields) flow.Set(field, value);
            string finalUrl = null;
            flow.onFinalUrlGenerated.AddListener(u => finalUrl = u);
            flow.gameObject.SetActive(true);

            flow.Generate();

            // The final-URL event marks the end of generation, and the texture is checked only
            // after it.
            Assert.True(EngineLoop.RunUntil(() => finalUrl != null, 3000));
            return (flow, image, finalUrl);
        }

        /// <summary>Reads each module at its centre (dark or light) and compares it with QRCoder's matrix for the text.</summary>
        static void AssertQrEncodes(Texture2D tex, string text)
        {
            // The reference matrix uses error correction level H, so the flow's texture must match
            // a level-H code.
            var matrix = QRCodeGenerator.GenerateQrCode(text, QRCodeGenerator.ECCLevel.H).ModuleMatrix;
            // Module size comes from integer division of the width. The height check then requires
            // the image to be made exactly of whole square modules.
            int size = tex.width / matrix.Count;
            Assert.Equal(matrix.Count * size, tex.height);
            for (int row = 0; row < matrix.Count; row++)
                for (int col = 0; col < matrix.Count; col++)
                    Assert.Equal(matrix[row][col], tex.GetPixel(col * size + size / 2, tex.height - 1 - (row * size + size / 2)).r < 0.5f);
        }

        [Fact]
        public void DirectFlow_ShowsTheQrOfTheBuiltLink()
        {
            var (flow, image, finalUrl) = Generate<Mn_QrFlowDirect>();

            Assert.Equal("https://qr-target.example/play?id=5", finalUrl);
            // The flow's texture is the same object that the RawImage shows.
            Assert.Same(flow.CurrentTexture, image.texture);
            AssertQrEncodes(flow.CurrentTexture, finalUrl);
        }

        [Fact]
        public void ShortLinkFlow_ShowsTheQrOfAShortUrlThatLeadsToTheBuiltLink()
        {
            var creator = Php<Mn_PhpCreateShortLink>("create.php");

            var (flow, _, finalUrl) = Generate<Mn_QrFlowShortLink>(("phpCreateShortLink", creator));

            AssertQrEncodes(flow.CurrentTexture, finalUrl);
            // Redirects are turned off, so the short URL's Location header can be read instead of
            // followed.
            using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
            Assert.Equal("https://qr-target.example/play?id=5", client.GetAsync(finalUrl).Result.Headers.Location.ToString());
        }

        [Fact]
        public void DownloadCurrentQrAsPng_SavesTheShownQr()
        {
            var (flow, _, _) = Generate<Mn_QrFlowDirect>();
            string saved = null;
            flow.onPngSavedOrDownloaded.AddListener(p => saved = p);

            // A unique file name keeps runs from colliding.
            flow.DownloadCurrentQrAsPng(ServerFixture.Unique("qr"));

            var png = new Texture2D(2, 2);
            Assert.True(png.LoadImage(File.ReadAllBytes(saved)));
            // The file is deleted right after reading, before the remaining asserts, so a failing
            // check does not leave it behind.
            File.Delete(saved);
            // The PNG lands in a TALLELIX_QR folder under persistentDataPath.
            Assert.Equal(Path.Combine(Application.persistentDataPath, "TALLELIX_QR"), Path.GetDirectoryName(saved));
            // Decoding the saved PNG must reproduce the texture's pixels exactly.
            Assert.Equal(flow.CurrentTexture.GetPixels32(), png.GetPixels32());
        }

        T Php<T>(string script) where T : Component
        {
            // Points the script URL at the stub's short_links folder before the component is
            // activated.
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
            // The result arrives through one of the two events, and the wait fails the test if
            // neither fires.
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
            // Removing " REF " drops "ref". Names are therefore matched after trimming and without
            // regard to case, as the later "TOKEN" lookup also shows.
            builder.RemoveParam(" REF ");
            var fired = new List<string>();
            // Each parameter entry has its own onValue event, reached by field name.
            foreach (var item in builder.Get<IList>("parameters"))
                item.Get<UnityEvent<string>>("onValue").AddListener(fired.Add);

            string url = builder.BuildFinalUrl("https://x.test/p");
            // Each remaining parameter's event fires with its resolved value, in the order the
            // parameters were added.
            builder.FireParamEvents();

            Assert.True(builder.TryGetLastResolvedValue("TOKEN", out string token));
            // The random value is 32 lowercase hexadecimal characters, drawn when the URL was
            // built.
            Assert.Matches("^[0-9a-f]{32}$", token);
            // Values are form-escaped: the space becomes "+" and "&" becomes "%26".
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
            // The spaces around the long URL are trimmed, as the resolved value shows.
            creator.SetLongUrl(" https://x.test/p?id=5 ");

            creator.Execute();

            Assert.True(EngineLoop.RunUntil(() => shortUrl != null, 3000));
            // The short URL is the server's /s/ path followed by the token.
            Assert.Equal(_server.Url + "/s/" + token, shortUrl);
            Assert.Equal("long: https://x.test/p?id=5", Resolve(token));
        }

        [Fact]
        public void ResolveShortLink_ReportsExpiredUnknownAndEmptyTokens()
        {
            // A link with a one-second lifetime is created directly through the stub. The test
            // then sleeps for 1.1 seconds so that the link has expired.
            string token = (string)_server.Post("/php/short_links/create.php", ("long_url", "https://x.test/old"), ("ttl_seconds", "1"))["token"];
            Thread.Sleep(1100);
            var resolver = Php<Mn_PhpResolveShortLink>("resolve.php");
            var errors = new List<string>();
            resolver.OnErrorMessage.AddListener(errors.Add);
            resolver.SetToken(" ");
            resolver.Execute();

            // A blank token is rejected inside Execute itself, because errors is checked without
            // any wait.
            Assert.Equal(new[] { "token is null/empty." }, errors);
            Assert.Equal("error: Link expired", Resolve(token));
            Assert.Equal("error: Link not found", Resolve("nope"));
        }
    }
}

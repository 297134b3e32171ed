/*
 * Round-trips base64 images through ImagePhpManagment's static requests against the test server.
 * Each request is a PostRequest whose PerformRequest coroutine is run by Perform on a throwaway
 * component, and the parsed reply comes back once the callback fires. The URL and table are static
 * settings, so they must be set before any request is built.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using TALLELIX.Api.ImagePhpManagment;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    [Collection("server")]
    public class P008_ImagePhpTests : EngineTest
    {
        sealed class RoutineHost : MonoBehaviour { }

        readonly ServerFixture _server;
        public P008_ImagePhpTests(ServerFixture server) { _server = server; }

        /// <summary>Runs the request's coroutine the way a component would and returns the body and status code.</summary>
        static (JObject body, long code) Perform(PostRequest request)
        {
            var host = Host.Add<RoutineHost>();
            host.gameObject.SetActive(true);
            (JObject, long)? reply = null;
            // The callback stores the parsed JSON body and the status code; the wait below ends as
            // soon as that tuple is set, or fails at its 3000 limit.
            host.StartCoroutine(request.PerformRequest((handler, code) => reply = (JObject.Parse(handler.text), code)));
            Assert.True(EngineLoop.RunUntil(() => reply != null, 3000));
            return reply.Value;
        }

        [Fact]
        public void SendImage_SendBatchImages_FetchImages_RoundTripThroughTheTable()
        {
            ImagePhpManagment.SetUrl(_server.Url + "/php/images.php");
            // A unique table keeps rows from other runs out of the fetch.
            ImagePhpManagment.SetSelectedTableName(ServerFixture.Unique("images"));

            var single = Perform(ImagePhpManagment.SendImage("QUFB"));
            var batch = Perform(ImagePhpManagment.SendBatchImages("QkJC", "Q0ND"));
            string singleId = (string)single.body["ids"][0], lastId = (string)batch.body["ids"][1];
            var fetched = Perform(ImagePhpManagment.FetchImages(singleId, lastId));

            Assert.Equal(200, fetched.code);
            // Fetching by the single image's id and the batch's second id returns just those two
            // payloads, in that order; the batch's first image is not included.
            Assert.Equal(new[] { "QUFB", "Q0ND" }, fetched.body["images"].Select(i => (string)i["imageBase64"]));
        }
    }
}

// The stub server, started once in-process on a free loopback port for every test of the "server" collection.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;
using Xunit;

namespace TALLELIX.Tests
{
    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture> { }

    public sealed class ServerFixture : IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient();
        readonly WebApplication m_App;

        public string Url { get; }
        public string DataDir { get; } = Path.Combine(Path.GetTempPath(), "TALLELIX-tests-server-" + Guid.NewGuid().ToString("N"));

        public ServerFixture()
        {
            m_App = StubServer.StubServer.Start("http://127.0.0.1:0", DataDir);
            Url = m_App.Urls.First();
        }

        /// <summary>Posts a form to a script directly (to read the server's state) and parses the JSON reply.</summary>
        public JObject Post(string script, params (string key, string value)[] fields)
        {
            var content = new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.key, f.value)));
            return JObject.Parse(s_Client.PostAsync(Url + script, content).Result.Content.ReadAsStringAsync().Result);
        }

        /// <summary>The stored mails (mail.json of each) with their folder.</summary>
        public IEnumerable<(JObject mail, string folder)> Mails() =>
            Directory.Exists(Path.Combine(DataDir, "mails"))
                ? Directory.GetDirectories(Path.Combine(DataDir, "mails")).Where(d => File.Exists(Path.Combine(d, "mail.json")))
                    .Select(d => (JObject.Parse(File.ReadAllText(Path.Combine(d, "mail.json"))), d))
                : Enumerable.Empty<(JObject, string)>();

        public static string Unique(string prefix) => prefix + "_" + Guid.NewGuid().ToString("N").Substring(0, 8);

        public void Dispose()
        {
            m_App.StopAsync().Wait();
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}

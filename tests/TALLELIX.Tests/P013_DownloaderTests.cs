using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using TALLELIX.UtilitySystems.YoutubeDownloader;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace TALLELIX.Tests
{
    /// <summary>The web-service and PHP downloaders against the stub server's video services (stubs/Server/DownloaderApis.cs).</summary>
    [Collection("server")]
    public class P013_DownloaderTests : EngineTest
    {
        static readonly HttpClient s_Client = new HttpClient();
        static readonly string[] Services = { "https://inv.nadeko.net", "https://yewtu.be", "https://invidious.nerdvpn.de", "https://www.yt2mp3.cloud", "https://www.yt2mp3converter.net" };

        readonly ServerFixture _server;
        readonly string _folder = Directory.CreateTempSubdirectory("p013").FullName;
        readonly string _id = Guid.NewGuid().ToString("N").Substring(0, 11);
        readonly List<string> _saved = new List<string>(), _errors = new List<string>();

        public P013_DownloaderTests(ServerFixture server)
        {
            _server = server;
            Reach();
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("UNITY_URL_MAP", null);
            Directory.Delete(_folder, true);
            base.Dispose();
        }

        string Watch => "https://www.youtube.com/watch?v=" + _id + "&t=42s";

        /// <summary>Every service reaches the server under its host name, except those named down (a closed port).</summary>
        void Reach(params string[] down) => Environment.SetEnvironmentVariable("UNITY_URL_MAP", string.Join(";",
            Services.Select(s => s + "=" + (down.Contains(s) ? "http://127.0.0.1:1" : _server.Url + "/" + new Uri(s).Host))));

        byte[] Fetch(string url) => s_Client.GetByteArrayAsync(url).Result;
        void GoLive() => s_Client.PostAsync($"{_server.Url}/youtube/live/{_id}", null).Result.EnsureSuccessStatusCode();
        JObject Listing(string instance) => JObject.Parse(s_Client.GetStringAsync($"{_server.Url}/{instance}/api/v1/videos/{_id}").Result);

        T Add<T>(params (string field, object value)[] fields) where T : Component
        {
            var c = Host.Add<T>();
            foreach (var (field, value) in fields) c.Set(field, value);
            c.Get<UnityEvent<string>>("OnDownloadSuccess").AddListener(_saved.Add);
            c.Get<UnityEvent<string>>("OnDownloadError").AddListener(_errors.Add);
            c.gameObject.SetActive(true);
            return c;
        }

        Mn_YoutubeDownloader Downloader(Mn_YoutubeDownloader.DownloadFormat format, Mn_YoutubeDownloader.ApiProvider provider) =>
            Add<Mn_YoutubeDownloader>(("youtubeUrl", Watch), ("downloadFolder", _folder), ("downloadFormat", format), ("apiProvider", provider));

        [Fact]
        public void AutoDetect_SkipsADeadInstance_AndSavesTheFirstAudioStreamOfTheNext()
        {
            Reach("https://inv.nadeko.net");
            Downloader(Mn_YoutubeDownloader.DownloadFormat.MP3, Mn_YoutubeDownloader.ApiProvider.AutoDetect).DownloadVideo();
            Assert.True(EngineLoop.RunUntil(() => _saved.Count > 0 || _errors.Count > 0, 5000));

            string audio = (string)Listing("yewtu.be")["adaptiveFormats"].First(f => ((string)f["type"]).StartsWith("audio/"))["url"];
            Assert.Equal(new[] { Path.Combine(_folder, _id + ".mp3") }, _saved);
            Assert.Equal(Fetch(audio), File.ReadAllBytes(_saved[0]));
            Assert.Empty(_errors);
        }

        [Fact]
        public void Mp4_FromAChosenInstance_TakesItsHighestQualityVideoStream()
        {
            Downloader(Mn_YoutubeDownloader.DownloadFormat.MP4, Mn_YoutubeDownloader.ApiProvider.Invidious_3).DownloadVideo();
            Assert.True(EngineLoop.RunUntil(() => _saved.Count > 0 || _errors.Count > 0, 5000));

            string best = (string)Listing("invidious.nerdvpn.de")["formatStreams"]
                .OrderByDescending(f => int.Parse(((string)f["quality"]).TrimEnd('p'))).First()["url"];
            Assert.Equal(Path.Combine(_folder, _id + ".mp4"), Assert.Single(_saved));
            Assert.Equal(Fetch(best), File.ReadAllBytes(_saved[0]));
        }

        [Fact]
        public void WhenEveryInstanceIsDown_TheConverterSitesAreTried_InOrder()
        {
            Reach(Services.Take(4).ToArray());
            Downloader(Mn_YoutubeDownloader.DownloadFormat.MP4, Mn_YoutubeDownloader.ApiProvider.AutoDetect).DownloadVideo();
            Assert.True(EngineLoop.RunUntil(() => _saved.Count > 0 || _errors.Count > 0, 5000));

            Assert.Equal(Path.Combine(_folder, _id + ".mp4"), Assert.Single(_saved));
            Assert.Contains($"video {_id} from www.yt2mp3converter.net", File.ReadAllText(_saved[0]));
        }

        [Fact]
        public void ACustomJsonEndpoint_IsPostedTheVideoAndFormat()
        {
            Add<Mn_YoutubeDownloader>(("youtubeUrl", "https://youtu.be/" + _id + "?si=x"), ("downloadFolder", _folder),
                ("apiProvider", Mn_YoutubeDownloader.ApiProvider.Custom), ("customApiEndpoint", _server.Url + "/custom/apis/fetch.php"),
                ("customApiFormat", Mn_YoutubeDownloader.CustomApiFormat.JsonBody)).DownloadVideo();
            Assert.True(EngineLoop.RunUntil(() => _saved.Count > 0 || _errors.Count > 0, 5000));

            Assert.Equal(Path.Combine(_folder, _id + ".mp3"), Assert.Single(_saved));
            Assert.Contains($"mp3 of video {_id} from custom", File.ReadAllText(_saved[0]));
        }

        [Fact]
        public void ALiveVideoWithoutStreams_IsNotTakenFromOtherUrlsOfTheReply()
        {
            GoLive();
            Downloader(Mn_YoutubeDownloader.DownloadFormat.MP3, Mn_YoutubeDownloader.ApiProvider.AutoDetect).DownloadVideo();
            Assert.True(EngineLoop.RunUntil(() => _errors.Count == 6, 5000), string.Join("\n", _errors));

            Assert.All(_errors.Take(3), e => Assert.StartsWith("No streams found", e));
            Assert.All(_errors.Skip(3).Take(2), e => Assert.Equal("API returned an error: Live streams cannot be converted", e));
            Assert.Empty(_saved);
            Assert.Empty(Directory.GetFiles(_folder));
        }

        [Fact]
        public void MissingUrlFolderOrVideoId_FailsBeforeAnyRequest()
        {
            var d = Downloader(Mn_YoutubeDownloader.DownloadFormat.MP3, Mn_YoutubeDownloader.ApiProvider.AutoDetect);
            d.DownloadVideo("", _folder);
            d.DownloadVideo(Watch, null);
            d.DownloadVideo("https://example.com/video", _folder);

            Assert.Equal(3, _errors.Count);
            Assert.StartsWith("YouTube URL is not set", _errors[0]);
            Assert.StartsWith("Download folder is not set", _errors[1]);
            Assert.StartsWith("Invalid YouTube URL", _errors[2]);
        }

        Mn_YoutubeDownloaderPhpOperation PhpDownloader(string url) =>
            Add<Mn_YoutubeDownloaderPhpOperation>(("phpFileUrl", _server.Url + "/php/youtube/download.php"), ("youtubeUrl", url), ("downloadFolder", _folder));

        [Fact]
        public void Php_SavesTheServedFile_NamedAfterTheVideo_NumberedWhenTheNameIsTaken()
        {
            var php = PhpDownloader(Watch + "&pp=abc");
            php.DownloadVideo();
            Assert.True(EngineLoop.RunUntil(() => _saved.Count == 1, 5000));
            php.DownloadVideo();
            Assert.True(EngineLoop.RunUntil(() => _saved.Count == 2, 5000));

            Assert.Equal(new[] { Path.Combine(_folder, _id + ".mp3"), Path.Combine(_folder, _id + "_1.mp3") }, _saved);
            Assert.Contains($"mp3 of video {_id} from php", File.ReadAllText(_saved[0]));
            Assert.Empty(_errors);
        }

        [Fact]
        public void Php_ABlankUrlOrTheServersRefusal_RaisesTheError()
        {
            PhpDownloader(" ").DownloadVideo();
            PhpDownloader("https://example.com/watch").DownloadVideo();
            Assert.True(EngineLoop.RunUntil(() => _errors.Count == 2, 5000));

            Assert.Equal("[Mn_YoutubeDownloaderPhpOperation] YouTube URL is empty.", _errors[0]);
            Assert.Equal("Invalid YouTube URL", _errors[1]);
            Assert.Empty(Directory.GetFiles(_folder));
        }
    }
}

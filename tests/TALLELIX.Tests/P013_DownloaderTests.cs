/*
 * Tests the video downloaders against local endpoints. The first class runs Mn_YoutubeDownloader
 * and Mn_YoutubeDownloaderPhpOperation against the server. Through the UNITY_URL_MAP variable it
 * sends each service's base URL to a path on the server or to a port with nothing behind it, then
 * compares saved files with what the server lists or serves. The second class runs
 * Mn_LocalYtDlpDownloader with an executable copied into its tools folder and a persistent data
 * path under a temp root. Both classes set environment variables in their constructors and restore
 * them in Dispose.
 */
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
        /// <summary>
        /// One client is shared by all tests to read the server's listings and files directly.
        /// </summary>
        static readonly HttpClient s_Client = new HttpClient();
        /// <summary>
        /// The tests rely on this order: the first three serve video listings, the last two serve
        /// converted files.
        /// </summary>
        static readonly string[] Services = { "https://inv.nadeko.net", "https://yewtu.be", "https://invidious.nerdvpn.de", "https://www.yt2mp3.cloud", "https://www.yt2mp3converter.net" };

        readonly ServerFixture _server;
        /// <summary>
        /// Each test instance gets its own download folder, deleted with its contents in Dispose.
        /// </summary>
        readonly string _folder = Directory.CreateTempSubdirectory("p013").FullName;
        readonly string _previousMap = Environment.GetEnvironmentVariable("UNITY_URL_MAP");
        /// <summary>
        /// Eleven hex characters from a new GUID, unique per test so files and server state for one
        /// video id never mix.
        /// </summary>
        readonly string _id = Guid.NewGuid().ToString("N").Substring(0, 11);
        readonly List<string> _saved = new List<string>(), _errors = new List<string>();

        public P013_DownloaderTests(ServerFixture server)
        {
            _server = server;
            // All services start reachable; a test calls Reach again to take some down.
            Reach();
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("UNITY_URL_MAP", _previousMap);
            Directory.Delete(_folder, true);
            base.Dispose();
        }

        /// <summary>
        /// The extra time parameter checks that the id is read out of a longer query.
        /// </summary>
        string Watch => "https://www.youtube.com/watch?v=" + _id + "&t=42s";

        /// <summary>Every service reaches the server under its host name, except those named down (a closed port).</summary>
        void Reach(params string[] down) => Environment.SetEnvironmentVariable("UNITY_URL_MAP", string.Join(";",
            Services.Select(s => s + "=" + (down.Contains(s) ? "http://127.0.0.1:1" : _server.Url + "/" + new Uri(s).Host))));

        byte[] Fetch(string url) => s_Client.GetByteArrayAsync(url).Result;
        /// <summary>
        /// Marks this test's video as live on the server, after which the services report no
        /// streams or an error.
        /// </summary>
        void GoLive() => s_Client.PostAsync($"{_server.Url}/youtube/live/{_id}", null).Result.EnsureSuccessStatusCode();
        /// <summary>
        /// Reads the JSON listing the server publishes for this video on the given instance, the
        /// same data the downloader gets.
        /// </summary>
        JObject Listing(string instance) => JObject.Parse(s_Client.GetStringAsync($"{_server.Url}/{instance}/api/v1/videos/{_id}").Result);

        T Add<T>(params (string field, object value)[] fields) where T : Component
        {
            var c = Host.Add<T>();
            foreach (var (field, value) in fields) c.Set(field, value);
            // Both events are looked up by field name and collected into _saved and _errors, which
            // every test then checks.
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
            // Only the first service is unreachable, so auto detection moves on to the second and
            // saves its first audio stream as the id plus .mp3.
            Reach("https://inv.nadeko.net");
            Downloader(Mn_YoutubeDownloader.DownloadFormat.MP3, Mn_YoutubeDownloader.ApiProvider.AutoDetect).DownloadVideo();
            // Waits for either outcome, so a failure shows up in the assertions rather than as a
            // timeout.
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
            // The first four services are down, leaving only the last converter site to serve the
            // file.
            Reach(Services.Take(4).ToArray());
            Downloader(Mn_YoutubeDownloader.DownloadFormat.MP4, Mn_YoutubeDownloader.ApiProvider.AutoDetect).DownloadVideo();
            Assert.True(EngineLoop.RunUntil(() => _saved.Count > 0 || _errors.Count > 0, 5000));

            Assert.Equal(Path.Combine(_folder, _id + ".mp4"), Assert.Single(_saved));
            Assert.Contains($"video {_id} from www.yt2mp3converter.net", File.ReadAllText(_saved[0]));
        }

        [Fact]
        public void ACustomJsonEndpoint_IsPostedTheVideoAndFormat()
        {
            // A short link with an extra parameter; no format is set, and the saved name still
            // ends in .mp3.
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
            // Six errors are expected: no streams from each of the three listing instances, the
            // refusal from each of the two converter sites and one more after them; on timeout the
            // collected errors form the failure message.
            Assert.True(EngineLoop.RunUntil(() => _errors.Count == 6, 5000), string.Join("\n", _errors));

            Assert.All(_errors.Take(3), e => Assert.StartsWith("No streams found", e));
            Assert.All(_errors.Skip(3).Take(2), e => Assert.Equal("API returned an error: Live streams cannot be converted", e));
            Assert.Empty(_saved);
            // Nothing is written, not even a partial file.
            Assert.Empty(Directory.GetFiles(_folder));
        }

        [Fact]
        public void MissingUrlFolderOrVideoId_FailsBeforeAnyRequest()
        {
            var d = Downloader(Mn_YoutubeDownloader.DownloadFormat.MP3, Mn_YoutubeDownloader.ApiProvider.AutoDetect);
            // These three calls fail at once: the count is checked without running a single frame.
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
            // The extra pp parameter must not change the file name, which stays the video id.
            var php = PhpDownloader(Watch + "&pp=abc");
            php.DownloadVideo();
            Assert.True(EngineLoop.RunUntil(() => _saved.Count == 1, 5000));
            php.DownloadVideo();
            Assert.True(EngineLoop.RunUntil(() => _saved.Count == 2, 5000));

            // The second download of the same video gets a _1 suffix instead of replacing the
            // first file.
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

            // A blank URL fails in the component with its own prefixed message, while the second
            // error carries no component prefix.
            Assert.Equal("[Mn_YoutubeDownloaderPhpOperation] YouTube URL is empty.", _errors[0]);
            Assert.Equal("Invalid YouTube URL", _errors[1]);
            Assert.Empty(Directory.GetFiles(_folder));
        }
    }
}

namespace TALLELIX.Tests
{
    using TALLELIX.Api.YoutubeDownloader;
    using TALLELIX.GameplaySystems.LoadingSystem;

    /// <summary>Mn_LocalYtDlpDownloader runs the stand-in yt-dlp (stubs/YtDlp), placed in StreamingAssets where it looks for its tools.</summary>
    public class P013_LocalYtDlpDownloaderTests : EngineTest
    {
        /// <summary>
        /// Everything this class writes lives under this temp root, which Dispose deletes.
        /// </summary>
        readonly string _root = Directory.CreateTempSubdirectory("p013-local").FullName;
        readonly string _previousRoot = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
        readonly string _tools, _folder;
        readonly string _id = Guid.NewGuid().ToString("N").Substring(0, 11);
        readonly List<string> _files = new List<string>(), _titles = new List<string>(), _errors = new List<string>();
        AudioClip _clip;

        public P013_LocalYtDlpDownloaderTests()
        {
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _root);
            // Tools are looked up under StreamingAssets in a win folder with .exe names, so the
            // executable is copied in under those names.
            _tools = Path.Combine(Application.streamingAssetsPath, "TALLELIX", "YoutubeDownloader", "tools", "win");
            _folder = Path.Combine(_root, "downloads");
            Directory.CreateDirectory(_tools);
            File.Copy(Path.Combine(AppContext.BaseDirectory, "yt-dlp"), Path.Combine(_tools, "yt-dlp.exe"));
            // Mode 0b111_101_101 is rwxr-xr-x, making the copied file executable.
            File.SetUnixFileMode(Path.Combine(_tools, "yt-dlp.exe"), (UnixFileMode)0b111_101_101);
            // An empty file is enough for ffmpeg, since the tests only delete it to take ffmpeg
            // away.
            File.WriteAllText(Path.Combine(_tools, "ffmpeg.exe"), "");
        }

        public override void Dispose()
        {
            base.Dispose();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _previousRoot);
            Directory.Delete(_root, true);
        }

        Mn_LocalYtDlpDownloader Downloader(string url, params (string field, object value)[] fields)
        {
            var d = Host.Add<Mn_LocalYtDlpDownloader>().Set("url", url).Set("absoluteDownloadPath", _folder);
            foreach (var (field, value) in fields) d.Set(field, value);
            d.Get<UnityEvent<string>>("onDownloadedFile").AddListener(_files.Add);
            d.Get<UnityEvent<string>>("onDownloadedTitle").AddListener(_titles.Add);
            // OnClipReady and OnError are plain C# events, unlike the UnityEvent fields above.
            d.OnClipReady += (clip, file) => _clip = clip;
            d.OnError += _errors.Add;
            d.gameObject.SetActive(true);
            return d;
        }

        /// <summary>
        /// A longer limit than in the other waits, because a real process runs; the collected
        /// errors are printed on timeout.
        /// </summary>
        void RunUntil(Func<bool> done) => Assert.True(EngineLoop.RunUntil(done, 20000), string.Join("\n", _errors));

        [Fact]
        public void Wav_IsWrittenUnderTheVideoId_ThenLoadedAsAClip_WhileTheLoadingObjectShows()
        {
            var loading = new GameObject("loading");
            loading.SetActive(false);
            // Mn_LoadingManager gets an inactive loading object; Download must show it at once and
            // hide it once the clip is ready.
            Host.Add<Mn_LoadingManager>().Set("loadingObject", loading).gameObject.SetActive(true);

            Downloader($"https://www.youtube.com/watch?v={_id}&list=x").Download();
            Assert.True(loading.activeSelf);
            RunUntil(() => _clip != null || _errors.Count > 0);

            Assert.Empty(_errors);
            string file = Path.Combine(_folder, _id + ".wav");
            byte[] wav = File.ReadAllBytes(file);
            Assert.Equal(new[] { file }, _files);
            Assert.Contains(_id, Assert.Single(_titles));
            // In the canonical 44-byte WAV header, bytes 24 to 27 hold the sample rate and 40 to
            // 43 the data size; dividing the size by 2 gives the sample count for two bytes per
            // sample frame.
            Assert.Equal((BitConverter.ToInt32(wav, 40) / 2, BitConverter.ToInt32(wav, 24)), (_clip.samples, _clip.frequency));
            Assert.False(loading.activeSelf);
        }

        [Fact]
        public void Mp3WithoutFfmpeg_FallsBackToBestAudio_AndFindsThatFile()
        {
            File.Delete(Path.Combine(_tools, "ffmpeg.exe"));
            // With ffmpeg gone and the fallback on, the best audio is kept in its own format,
            // found here as the id plus .webm.
            Downloader("https://youtu.be/" + _id, ("outputFormat", Mn_LocalYtDlpDownloader.OutputFormat.Mp3), ("fallbackToBestAudioIfNoFfmpeg", true)).Download();
            RunUntil(() => _files.Count > 0 || _errors.Count > 0);

            Assert.Empty(_errors);
            Assert.Equal(Path.Combine(_folder, _id + ".webm"), Assert.Single(_files));
        }

        [Fact]
        public void ErrorPaths_EachReportOneError()
        {
            Downloader(" ").Download();
            Downloader("https://example.com/clip").Download();
            RunUntil(() => _errors.Count == 2);
            File.Delete(Path.Combine(_tools, "ffmpeg.exe"));
            // No ffmpeg and no fallback makes the process exit with code 1, reported as a failed
            // download.
            Downloader("https://youtu.be/" + _id, ("outputFormat", Mn_LocalYtDlpDownloader.OutputFormat.Mp3)).Download();
            RunUntil(() => _errors.Count == 3);
            File.Delete(Path.Combine(_tools, "yt-dlp.exe"));
            // The last two errors are raised during Download itself, with no frames run: a missing
            // yt-dlp.exe, then, once the platform is set to LinuxPlayer, a message that external
            // processes are required.
            Downloader("https://youtu.be/" + _id).Download();
            Application.platform = RuntimePlatform.LinuxPlayer;
            Downloader("https://youtu.be/" + _id).Download();

            Assert.Equal("URL is empty.", _errors[0]);
            Assert.Equal("Failed to retrieve video id (yt-dlp).", _errors[1]);
            Assert.Equal("Download failed (exit code 1).", _errors[2]);
            Assert.StartsWith("yt-dlp.exe is missing.", _errors[3]);
            Assert.StartsWith("This feature requires launching external processes.", _errors[4]);
            Assert.Empty(_files);
        }
    }
}

/*
 * Exercises the Dropbox components end to end against the test server. The constructor points both
 * Dropbox hosts at that server. Each Dropbox<T> call gives a component a fresh credentials asset
 * whose default folder is this test's unique folder, and the component's string events feed _done
 * or _errors. Tests start a call, Wait steps the engine until enough results have arrived, and the
 * results are compared with files in the server's data directory, located through Stored. Dispose
 * restores the environment variable and logging, then removes the local temp folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using TALLELIX.API.DropboxAPISystem;
using UnityEngine;
using UnityEngine.Video;
using Xunit;

namespace TALLELIX.Tests
{
    /// <summary>Part 006 against the stub server's Dropbox API (stubs/Server/DropboxApi.cs), reached through UNITY_URL_MAP.</summary>
    [Collection("server")]
    public class P006_DropboxTests : EngineTest
    {
        static readonly HttpClient s_Client = new HttpClient();
        readonly ServerFixture _server;
        /// <summary>
        /// Read in the field initializer, which runs before the constructor body overwrites the
        /// variable, so that Dispose can put back the previous value.
        /// </summary>
        readonly string _previousMap = Environment.GetEnvironmentVariable("UNITY_URL_MAP");
        readonly string _local = Directory.CreateTempSubdirectory("p006").FullName;
        /// <summary>
        /// A unique folder per test instance keeps tests that share the server's data from seeing
        /// each other's files.
        /// </summary>
        readonly string _folder = "/" + ServerFixture.Unique("p006");
        /// <summary>
        /// _done gets success paths (upload, download, folder and file events) and _errors gets
        /// error messages; Wait counts both together.
        /// </summary>
        readonly List<string> _done = new List<string>(), _errors = new List<string>();
        readonly List<Sprite> _sprites = new List<Sprite>();

        public P006_DropboxTests(ServerFixture server)
        {
            _server = server;
            Environment.SetEnvironmentVariable("UNITY_URL_MAP", $"https://api.dropboxapi.com={server.Url};https://content.dropboxapi.com={server.Url}");
            Debug.silent = true;
        }

        public override void Dispose()
        {
            Environment.SetEnvironmentVariable("UNITY_URL_MAP", _previousMap);
            Debug.silent = false;
            Directory.Delete(_local, true);
            base.Dispose();
        }

        /// <summary>A component of the part with its credentials asset (working folder _folder) and its events recorded.</summary>
        T Dropbox<T>(string appSecret = "secret") where T : MonoBehaviour
        {
            var credentials = ScriptableObject.CreateInstance<SO_DropboxCredentials>();
            credentials.SetAppKey("p006-app");
            credentials.SetAppSecret(appSecret);
            credentials.SetRefreshToken("refresh-token");
            credentials.SetDefaultFolderPath(_folder);
            var c = Host.Add<T>().Set("credentials", credentials);
            c.gameObject.SetActive(true);
            // GetField without binding flags finds only public fields, so an event that a
            // component type lacks is skipped instead of failing the lookup in Get.
            foreach (var (name, list) in new[] { ("onUploadSuccessDropboxPath", _done), ("onDownloadedLocalPath", _done), ("onFolderCreated", _done),
                ("onFolderDeleted", _done), ("onFileDeleted", _done), ("onUploadError", _errors), ("onDownloadError", _errors), ("onError", _errors) })
                if (c.GetType().GetField(name) != null) c.Get<UnityEngine.Events.UnityEvent<string>>(name).AddListener(list.Add);
            if (c is Mn_DropboxReceivePhoto photo) photo.onPhotoSpriteReady.AddListener(_sprites.Add);
            return c;
        }

        /// <summary>
        /// Counts build up over the whole test, so Wait(2) after Wait(1) waits for one more result,
        /// success or error alike. The test fails if RunUntil gives up at its 3000 limit.
        /// </summary>
        void Wait(int results) => Assert.True(EngineLoop.RunUntil(() => _done.Count + _errors.Count >= results, 3000));

        /// <summary>
        /// The leading '/' is trimmed because Path.Combine drops the earlier parts when a later one
        /// is rooted; for example, /a/b.png becomes DataDir/dropbox/a/b.png.
        /// </summary>
        string Stored(string dropboxPath) => Path.Combine(_server.DataDir, "dropbox", dropboxPath.TrimStart('/'));

        /// <summary>A file put in the account directly (what another device uploaded).</summary>
        byte[] Seed(string dropboxPath, byte[] data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Stored(dropboxPath)));
            File.WriteAllBytes(Stored(dropboxPath), data);
            return data;
        }

        static byte[] Png(int width, int height)
        {
            var tex = new Texture2D(width, height);
            // Pixel values depend on the index, so images of different sizes encode to different
            // bytes; the byte casts wrap past 255.
            tex.SetPixels32(Enumerable.Range(0, width * height).Select(i => new Color32((byte)i, (byte)(i * 7), 90, 255)).ToArray());
            return tex.EncodeToPNG();
        }

        /// <summary>
        /// Asks the server to expire its access tokens and returns how many it expired, blocking
        /// until the request completes.
        /// </summary>
        int ExpireTokens() => (int)JObject.Parse(s_Client.PostAsync(_server.Url + "/dropbox/expire_tokens", null).Result.Content.ReadAsStringAsync().Result)["expired"];

        [Fact]
        public void SendPhoto_UploadsATexture_AsPngInTheWorkingFolder()
        {
            var send = Dropbox<Mn_DropboxSendPhoto>();
            var progress = new List<float>();
            send.onUploadProgress.AddListener(progress.Add);
            var tex = new Texture2D(3, 2);
            tex.SetPixel(1, 1, Color.red);

            // One result is awaited. The uploaded path is the working folder plus the name with
            // .png added, and the stored bytes must equal the texture's own PNG encoding.
            send.UploadTexture(tex, "shot");
            Wait(1);

            Assert.Equal(new[] { _folder + "/shot.png" }, _done);
            Assert.Equal(tex.EncodeToPNG(), File.ReadAllBytes(Stored(_folder + "/shot.png")));
            Assert.Equal(1f, progress.Last());

            send.UploadTexture(tex, "café");
            Wait(2);
            Assert.Equal(_folder + "/café.png", _done[1]);
            Assert.True(File.Exists(Stored(_done[1])));
        }

        [Fact]
        public void SendPhoto_UploadsPngBytes_UnderASafeNameInTheOverrideFolder()
        {
            var send = Dropbox<Mn_DropboxSendPhoto>();
            send.SetWorkingFolderOverrideEnabled(true);
            // The override '/event//day1/' should lose its doubled and trailing slashes, and the
            // '/' inside 'guest/1.png' should become '_', giving .../event/day1/guest_1.png.
            send.SetWorkingFolderOverride(_folder + "/event//day1/");
            byte[] png = Png(4, 4);

            send.UploadPngBytes(png, "guest/1.png");
            Wait(1);

            Assert.Equal(new[] { _folder + "/event/day1/guest_1.png" }, _done);
            Assert.Equal(png, File.ReadAllBytes(Stored(_done[0])));
        }

        [Fact]
        public void SendPhoto_UploadsALocalPhoto_AndRefusesOtherFiles()
        {
            var send = Dropbox<Mn_DropboxSendPhoto>();
            string photo = Path.Combine(_local, "Photo.JPG"), text = Path.Combine(_local, "notes.txt");
            File.WriteAllBytes(photo, Png(2, 2));
            File.WriteAllText(text, "not a photo");

            // Both calls are awaited as two results: the .txt file yields one error, and the
            // upper-case .JPG is accepted and stored byte for byte.
            send.UploadLocalFile(text);
            send.UploadLocalFile(photo);
            Wait(2);

            Assert.Equal(new[] { _folder + "/Photo.JPG" }, _done);
            Assert.Contains("not an image file: .txt", Assert.Single(_errors));
            Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(Stored(_done[0])));
        }

        [Fact]
        public void SendVideo_UploadsALocalVideo_AndRefusesOtherFiles()
        {
            var send = Dropbox<Mn_DropboxSendVideo>();
            string video = Path.Combine(_local, "clip.mp4"), photo = Path.Combine(_local, "still.png");
            File.WriteAllBytes(video, Enumerable.Range(0, 5000).Select(i => (byte)(i * 31)).ToArray());
            File.WriteAllBytes(photo, Png(2, 2));

            // The same check for videos: the .png is refused with an error, and only clip.mp4 is
            // uploaded.
            send.UploadLocalVideo(photo);
            send.UploadLocalVideo(video);
            Wait(2);

            Assert.Equal(new[] { _folder + "/clip.mp4" }, _done);
            Assert.Contains("not a video file: .png", Assert.Single(_errors));
            Assert.Equal(File.ReadAllBytes(video), File.ReadAllBytes(Stored(_done[0])));
        }

        [Fact]
        public void ReceivePhoto_ByAbsoluteAndRelativePath_CachesTheBytes_AndMakesASpriteOfTheirSize()
        {
            var receive = Dropbox<Mn_DropboxReceivePhoto>();
            byte[] wide = Seed("/shared/wide.png", Png(5, 3)), tall = Seed(_folder + "/people/tall.png", Png(2, 6));

            // An absolute path is read outside the working folder and a relative one under it.
            // _done holds the local cached files, whose bytes match the seeded ones, and each
            // sprite has the image's pixel size.
            receive.DownloadPhotoAtAbsolutePath("/shared/wide.png");
            Wait(1);
            receive.DownloadPhotoAtRelativePath("people/tall.png");
            Wait(2);

            Assert.Empty(_errors);
            Assert.Equal(new[] { wide, tall }, _done.Select(File.ReadAllBytes));
            Assert.Equal(new[] { (5f, 3f), (2f, 6f) }, _sprites.Select(s => (s.rect.width, s.rect.height)));
        }

        [Fact]
        public void ReceivePhoto_AllPhotosOfTheWorkingFolder_AcrossListPages_SkipsOtherEntries()
        {
            var receive = Dropbox<Mn_DropboxReceivePhoto>();
            // Eleven names padded to two digits, so the expected order p01 to p11 is also their
            // string sort order. readme.txt and the nested sub/inner.png are expected to be
            // skipped.
            var photos = Enumerable.Range(1, 11).ToDictionary(i => $"p{i:D2}.png", i => Seed($"{_folder}/p{i:D2}.png", Png(i, 1)));
            Seed(_folder + "/readme.txt", new byte[] { 1 });
            Seed(_folder + "/sub/inner.png", Png(1, 1));

            receive.DownloadAllPhotosInWorkingFolderOnce();
            Wait(11);
            EngineLoop.Run(10);

            Assert.Empty(_errors);
            Assert.Equal(photos.Keys, _done.Select(Path.GetFileName));
            Assert.All(_done, path => Assert.Equal(photos[Path.GetFileName(path)], File.ReadAllBytes(path)));
            Assert.Equal(Enumerable.Range(1, 11).Select(i => (float)i), _sprites.Select(s => s.rect.width));
        }

        [Fact]
        public void ReceivePhoto_MissingFile_ReportsAnError_AndNoSprite()
        {
            var receive = Dropbox<Mn_DropboxReceivePhoto>();
            receive.DownloadPhotoAtRelativePath("absent.png");
            Wait(1);
            Assert.Contains("DownloadBytes error", Assert.Single(_errors));
            Assert.Empty(_sprites);
        }

        [Fact]
        public void ReceiveVideo_ByRelativePath_CachesIt_AndPreparesAChildVideoPlayer()
        {
            var receive = Dropbox<Mn_DropboxReceiveVideo>();
            var players = new List<VideoPlayer>();
            receive.onVideoPlayerReady.AddListener(players.Add);
            byte[] video = Seed(_folder + "/talk.mov", new byte[] { 0, 0, 0, 24, 102, 116, 121, 112 });

            receive.DownloadVideoAtRelativePath("talk.mov");
            Wait(1);

            Assert.Equal(video, File.ReadAllBytes(Assert.Single(_done)));
            var player = Assert.Single(players);
            // The spawned player is a child of the receiver, set to play the cached file's path by
            // URL, and does not play on awake.
            Assert.Equal((receive.transform, VideoSource.Url, _done[0], false), (player.transform.parent, player.source, player.url, player.playOnAwake));
        }

        [Fact]
        public void ReceiveVideo_AllVideosOfTheFolder_GoToTheLinkedPlayer()
        {
            var receive = Dropbox<Mn_DropboxReceiveVideo>();
            var linked = Host.Add<VideoPlayer>();
            // In UseLinked mode, downloads go to the given player: its URL ends on the last file,
            // b.webm. c.png is skipped, and no child player is spawned.
            receive.SetVideoPlayerSpawnMode(Mn_DropboxReceiveVideo.VideoPlayerSpawnMode.UseLinked);
            receive.SetLinkedVideoPlayer(linked);
            Seed(_folder + "/a.mp4", new byte[] { 1 });
            Seed(_folder + "/b.webm", new byte[] { 2 });
            Seed(_folder + "/c.png", Png(1, 1));

            receive.DownloadAllVideosInWorkingFolderOnce();
            Wait(2);
            EngineLoop.Run(10);

            Assert.Equal(new[] { "a.mp4", "b.webm" }, _done.Select(Path.GetFileName));
            Assert.Equal(_done[1], linked.url);
            Assert.Empty(receive.GetComponentsInChildren<VideoPlayer>());
        }

        [Fact]
        public void Folders_CreateListAndDelete()
        {
            var folders = Dropbox<Mn_DropboxFolders>();
            Seed(_folder + "/old/photo.png", new byte[] { 1, 2, 3 });
            DropboxApiClient.ListEntry[] listed = null;

            // A nested relative folder and an absolute one count as two results. The recursive
            // listing then shows paths relative to the test folder, in order, with the seeded
            // 3-byte file as the only non-folder entry.
            folders.CreateFolderRelative("new/inner");
            folders.CreateFolderAbsolute(_folder + "/other");
            Wait(2);
            folders.ListFolderAbsolute(_folder, true, entries => listed = entries);
            Assert.True(EngineLoop.RunUntil(() => listed != null, 3000));
            Assert.Equal(new[] { "/new", "/new/inner", "/old", "/old/photo.png", "/other" }, listed.Select(e => e.path_display.Substring(_folder.Length)));
            Assert.Equal(new[] { true, true, true, false, true }, listed.Select(e => e.is_folder));
            Assert.Equal(3, listed[3].size);

            // Three more results make five in total. Deleting the file and the folder succeeds,
            // and creating 'other' again, which already exists, is the single error; 'old'
            // remains, now empty.
            folders.DeleteFileRelative("old/photo.png");
            folders.DeleteFolderAbsolute(_folder + "/new");
            folders.CreateFolderRelative("other");
            Wait(5);

            Assert.Contains("CreateFolder error", Assert.Single(_errors));
            Assert.Equal(new[] { "old", "other" }, Directory.GetFileSystemEntries(Stored(_folder)).Select(Path.GetFileName).OrderBy(n => n));
            Assert.Empty(Directory.GetFileSystemEntries(Stored(_folder + "/old")));
        }

        [Fact]
        public void StaleToken_IsRefreshedOnce_AndTheCallGoesThrough()
        {
            var send = Dropbox<Mn_DropboxSendPhoto>();
            send.UploadPngBytes(Png(1, 1), "first.png");
            Wait(1);
            // The first upload obtained a token, and the server now invalidates it. The second
            // upload is expected to refresh and succeed without errors, and the final expiry count
            // of 1 shows a single live token at the end.
            ExpireTokens();

            send.UploadPngBytes(Png(2, 2), "second.png");
            Wait(2);

            Assert.Empty(_errors);
            Assert.True(File.Exists(Stored(_folder + "/second.png")));
            Assert.Equal(1, ExpireTokens());
        }

        [Fact]
        public void RefusedRefresh_ReportsTheError_AndUploadsNothing()
        {
            // A folder creation with the right secret gives one success. The upload with a wrong
            // secret adds two errors, a refresh refused with 401 and then no valid access token,
            // and nothing is stored.
            Dropbox<Mn_DropboxFolders>().CreateFolderRelative("made");
            Wait(1);
            Dropbox<Mn_DropboxSendPhoto>(appSecret: "wrong").UploadPngBytes(Png(1, 1), "refused.png");
            Wait(3);

            Assert.Equal(2, _errors.Count);
            Assert.Contains("OAuth refresh failed: HTTP/1.1 401", _errors[0]);
            Assert.Contains("UploadBytes: no valid access token", _errors[1]);
            Assert.False(File.Exists(Stored(_folder + "/refused.png")));
        }
    }
}

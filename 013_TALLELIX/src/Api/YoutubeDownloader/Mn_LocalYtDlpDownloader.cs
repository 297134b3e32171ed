/*
 * Downloads the audio of one video URL by running a local yt-dlp executable as a child process,
 * with ffmpeg when found, then passes the file path, the title and optionally a loaded AudioClip
 * to Inspector and C# listeners. Download checks the busy flag, the platform and the URL, then
 * starts DownloadRoutine. That routine resolves the tool paths and the output folder, then runs
 * yt-dlp three times in order (print id, print title, download) through RunProcessCoroutine. It
 * then scans the folder for the newest file whose name holds the id. RunProcessCoroutine polls the
 * child once per frame, draining output lines queued by reader threads and enforcing a per-run
 * timeout. The routine's finally block clears _isBusy and ends the loading UI on every exit path.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
using TALLELIX.DesignPattern.Singleton;
using TALLELIX.GameplaySystems.LoadingSystem;
using TALLELIX.GameplaySystem.AudioSystem;

namespace TALLELIX.Api.YoutubeDownloader
{
    /// <summary>
    /// _isBusy is an instance field, so it only blocks overlapping downloads on this one component.
    /// </summary>
    [DisallowMultipleComponent]
    public sealed class Mn_LocalYtDlpDownloader : MonoBehaviour
    {
        /// <summary>
        /// The chosen value controls three things: the yt-dlp arguments in BuildDownloadArgs, the
        /// extension FindFinalDownloadedFile requires, and the AudioType GuessAudioType picks.
        /// </summary>
        public enum OutputFormat
        {
            BestAudio = 0,  // usually m4a/opus/webm (depends)
            Mp3 = 1,        // requires ffmpeg
            Wav = 2,        // requires ffmpeg (recommended for Unity streaming + loopStart)
            Ogg = 3         // requires ffmpeg (vorbis)
        }

        /// <summary>
        /// SetUrl stores this trimmed, and Download refuses to start while it is empty or
        /// whitespace.
        /// </summary>
        [Header("Input")]
        [SerializeField] private string url = "";

        /// <summary>
        /// If either persistence flag below is on, this must be Wav or DownloadRoutine aborts
        /// before downloading.
        /// </summary>
        [Header("Format")]
        [SerializeField] private OutputFormat outputFormat = OutputFormat.Wav;

        /// <summary>
        /// This only matters for Mp3 and Ogg. A Wav request without ffmpeg is stopped in
        /// DownloadRoutine step 6, before BuildDownloadArgs could fall back.
        /// </summary>
        [Tooltip("If true and ffmpeg is missing, MP3/WAV/OGG requests fallback to BestAudio. NOTE: If you need WAV for DB, you should disable this.")]
        [SerializeField] private bool fallbackToBestAudioIfNoFfmpeg = false;

        /// <summary>
        /// This is read only when absoluteDownloadPath is empty. A rooted value is used as given, a
        /// non-empty relative value makes ResolveDownloadFolderAbsolute return
        /// persistentDataPath/Downloads, and an empty value makes it return null.
        /// </summary>
        [Header("Download Folder")]
        [Tooltip("Project-relative folder used when Absolute Download Path is empty. Example: Assets/TALLELIX/Code/Api/YoutubeDownloader/Downloads")]
        [SerializeField]
        private string projectRelativeDownloadPath =
            "Assets/TALLELIX/Code/Api/YoutubeDownloader/Downloads";

        [Tooltip("If set (absolute path), download goes here. Set it from other GameObject via SetAbsoluteDownloadPath(string).")]
        [SerializeField] private string absoluteDownloadPath = "";

        /// <summary>
        /// When this is false nothing here creates the folder, and FindFinalDownloadedFile returns
        /// null for a folder that does not exist.
        /// </summary>
        [Tooltip("If true, the selected folder will be created if it doesn't exist.")]
        [SerializeField] private bool createFolderIfMissing = true;

        /// <summary>
        /// When on, BuildDownloadArgs adds --restrict-filenames to the download arguments.
        /// </summary>
        [Header("Filename Safety")]
        [Tooltip("If true, avoids Unicode in filenames (recommended).")]
        [SerializeField] private bool restrictFileNames = true;

        /// <summary>
        /// Both templates in BuildDownloadArgs keep %(id)s in the name, which is what
        /// FindFinalDownloadedFile matches on.
        /// </summary>
        [Tooltip("If true, uses only the video ID as filename template (maximum robustness).")]
        [SerializeField] private bool useIdOnlyAsFileName = true;

        /// <summary>
        /// When false, StreamingAssets copies are ignored for both tools, and only the Tools~
        /// folder is checked.
        /// </summary>
        [Header("Tools resolution")]
        [Tooltip("If true, uses StreamingAssets tools when available (recommended for builds).")]
        [SerializeField] private bool preferStreamingAssetsTools = true;

        /// <summary>
        /// This limit applies to each yt-dlp run on its own, so one download can take up to three
        /// times this long. The Min attribute clamps only values edited in the Inspector.
        /// </summary>
        [Header("Runtime limits")]
        [SerializeField, Min(10)] private int timeoutSeconds = 600;

        /// <summary>
        /// DownloadRoutine also checks Application.isPlaying, so no clip is loaded outside Play
        /// Mode.
        /// </summary>
        [Header("Post-processing")]
        [Tooltip("In Play Mode, will attempt to load downloaded file into an AudioClip and invoke OnDownloadedClip.")]
        [SerializeField] private bool loadAsAudioClipInPlayMode = true;

        /// <summary>
        /// DownloadRoutine uses this flag and the next only to require WAV and ffmpeg, and to log
        /// that persistence is skipped.
        /// </summary>
        [Header("Persistence (Editor-first workflow)")]
        [Tooltip("If true, ALSO copies the downloaded WAV into Assets/Art/Sounds (Editor: imports it).")]
        [SerializeField] private bool alsoCopyIntoAssetsArtSounds = false;

        [Tooltip("If true, ALSO adds the imported AudioClip to SO_AudioDatabase (Editor only). Requires WAV.")]
        [SerializeField] private bool alsoSaveIntoAudioDatabase = false;

        [SerializeField] private SO_AudioDatabase audioDatabase = null;

        [Tooltip("Default values used when saving into SO_AudioDatabase.")]
        [SerializeField] private bool databaseDefaultLoop = false;
        [SerializeField] private E_AudioChannelType databaseDefaultChannelType = E_AudioChannelType.Master;

        [Tooltip("Optional: override destination inside Assets for persistent copy.")]
        [SerializeField] private string assetsArtSoundsFolder = "Assets/Art/Sounds";

        /// <summary>
        /// SafeStartLoading and SafeEndLoading read this with the same guards, so the calls stay
        /// paired as long as it is not changed mid-download.
        /// </summary>
        [Header("Loading UI")]
        [Tooltip("If true, calls Mn_LoadingManager.Instance.StartLoading/EndLoading around the process.")]
        [SerializeField] private bool useLoadingManager = true;

        /// <summary>
        /// This gates the Debug.Log output, the echo of each stdout line, the forwarding of stderr
        /// lines and the logged command line. The onLog and OnLog events still fire for every
        /// EmitLog call.
        /// </summary>
        [Header("Debug")]
        [SerializeField] private bool verboseLogs = false;

        /// <summary>
        /// Each Inspector event below is raised next to its C# counterpart. The file path has no C#
        /// event of its own and reaches code only through OnClipReady.
        /// </summary>
        [Header("Events (Inspector)")]
        [SerializeField] private StringEvent onDownloadedFile = new StringEvent();
        [SerializeField] private AudioClipEvent onDownloadedClip = new AudioClipEvent();
        [SerializeField] private StringEvent onDownloadedTitle = new StringEvent();
        [SerializeField] private StringEvent onLog = new StringEvent();
        [SerializeField] private StringEvent onError = new StringEvent();

        /// <summary>
        /// Concrete non-generic subclasses let Unity serialize these UnityEvents so they show in
        /// the Inspector.
        /// </summary>
        [Serializable] public sealed class StringEvent : UnityEngine.Events.UnityEvent<string> { }
        [Serializable] public sealed class AudioClipEvent : UnityEngine.Events.UnityEvent<AudioClip> { }

        // C# events
        public event Action<string> OnLog;
        public event Action<string> OnError;
        public event Action<AudioClip, string> OnClipReady; // clip + final downloaded file
        public event Action<string> OnTitleReady;

        /// <summary>
        /// Read-only access to the Inspector value. It has no setter.
        /// </summary>
        public string ProjectRelativeDownloadPath => projectRelativeDownloadPath;

        // ----------------------------
        // Public API for other scripts
        // ----------------------------
        public void SetUrl(string value)
        {
            // A null value becomes empty, so a later Download reports "URL is empty." rather than
            // throwing.
            url = (value ?? string.Empty).Trim();
        }

        public void SetFormat(string format)
        {
            // A null or blank string leaves the current format untouched and logs nothing. An
            // unrecognized string keeps the format and logs it.
            if (string.IsNullOrWhiteSpace(format))
            {
                return;
            }

            // Matching ignores case and surrounding spaces, so " MP3 " selects Mp3 and "Vorbis"
            // selects Ogg.
            switch (format.Trim().ToLowerInvariant())
            {
                case "best":
                case "bestaudio":
                case "best-audio":
                    outputFormat = OutputFormat.BestAudio;
                    break;

                case "mp3":
                    outputFormat = OutputFormat.Mp3;
                    break;

                case "wav":
                    outputFormat = OutputFormat.Wav;
                    break;

                case "ogg":
                case "vorbis":
                    outputFormat = OutputFormat.Ogg;
                    break;

                default:
                    EmitLog($"Unknown format '{format}', keeping '{outputFormat}'.");
                    break;
            }
        }

        public void SetAbsoluteDownloadPath(string absolutePath)
        {
            // The path is not checked here. ResolveDownloadFolderAbsolute later passes it through
            // Path.GetFullPath, which resolves a relative value against the process's current
            // directory.
            absoluteDownloadPath = (absolutePath ?? string.Empty).Trim();
            EmitLog($"Absolute download path set to: {absoluteDownloadPath}");
        }

        public void ClearAbsoluteDownloadPath()
        {
            // After this, ResolveDownloadFolderAbsolute falls through to the
            // projectRelativeDownloadPath rules.
            absoluteDownloadPath = "";
            EmitLog("Absolute download path cleared (will use projectRelativeDownloadPath).");
        }

        /// <summary>
        /// The checks run in this order: busy, platform, URL. Each rejection returns at once with a
        /// log or an error event, so callers learn the outcome only through those events.
        /// </summary>
        public void Download()
        {
            if (_isBusy)
            {
                EmitLog("Download ignored: already running.");
                return;
            }

            if (!IsProcessSupportedNow())
            {
                EmitError("This feature requires launching external processes. Supported only on Windows Editor/Standalone.");
                return;
            }

            if (string.IsNullOrWhiteSpace(url))
            {
                EmitError("URL is empty.");
                return;
            }

            // The routine runs as a coroutine on this MonoBehaviour, so all event callbacks it
            // raises happen on Unity's main thread.
            StartCoroutine(DownloadRoutine());
        }

        // ----------------------------
        // Implementation
        // ----------------------------
        private bool _isBusy;
        private System.Diagnostics.Process _currentProcess;

        /// <summary>
        /// Every yield break below leaves through the finally block, so the busy flag and the
        /// loading UI are always reset. Results are reported only through events, never returned.
        /// </summary>
        private IEnumerator DownloadRoutine()
        {
            // The busy flag is set on the first step the coroutine runs, and Download checks it
            // before starting a new coroutine.
            _isBusy = true;
            SafeStartLoading();

            string title = "";
            string id = "";
            string finalFileAbs = "";
            // Taken before any process runs. The file scan uses it to skip files written more than
            // three seconds before this moment.
            DateTime startUtc = DateTime.UtcNow;

            try
            {
                EmitLog("Starting download routine...");

                // 1) Resolve tools
                ToolsInfo tools = ResolveTools();
                // ResolveTools fails when the OS is not Windows or when no yt-dlp.exe exists in
                // either location.
                if (!tools.ok)
                {
                    EmitError(tools.error);
                    yield break;
                }

                // 2) Resolve output folder (absolute)
                string folderAbs = ResolveDownloadFolderAbsolute();
                // This is empty only when both the absolute path and projectRelativeDownloadPath
                // are blank.
                if (string.IsNullOrWhiteSpace(folderAbs))
                {
                    EmitError("Download folder resolution failed (empty).");
                    yield break;
                }

                // 3) Ensure folder exists
                if (createFolderIfMissing)
                {
                    try
                    {
                        // Any IO exception, such as an invalid path or denied access, aborts the
                        // routine with the exception message.
                        if (!Directory.Exists(folderAbs))
                        {
                            Directory.CreateDirectory(folderAbs);
                        }
                    }
                    catch (Exception e)
                    {
                        EmitError($"Cannot create folder '{folderAbs}': {e.Message}");
                        yield break;
                    }
                }

                // 4) Get video id (used for robust file matching)
                {
                    // Starting at -1 means a run that never reports an exit still counts as failed
                    // here.
                    int exit = -1;
                    string stdout = "";
                    yield return RunProcessCoroutine(
                        exePath: tools.ytDlpPath,
                        args: BuildPrintIdArgs(url),
                        timeoutSec: timeoutSeconds,
                        onStdoutFinal: (s) => stdout = s,
                        onStderrLine: (s) => { if (verboseLogs && !string.IsNullOrWhiteSpace(s)) EmitLog(s); },
                        onExit: (c) => exit = c
                    );

                    if (exit == 0)
                    {
                        // RunProcessCoroutine passes only the last non-empty stdout line, which
                        // for --print id is the id itself.
                        id = (stdout ?? "").Trim();
                    }
                }

                // The id is required. It names the output file and is the only key used to find it
                // afterwards.
                if (string.IsNullOrWhiteSpace(id))
                {
                    EmitError("Failed to retrieve video id (yt-dlp).");
                    yield break;
                }

                // 5) Get title (best-effort, independent from output format)
                {
                    int exit = -1;
                    string stdout = "";
                    yield return RunProcessCoroutine(
                        exePath: tools.ytDlpPath,
                        args: BuildTitleArgs(url),
                        timeoutSec: timeoutSeconds,
                        onStdoutFinal: (s) => stdout = s,
                        onStderrLine: (s) => { if (verboseLogs && !string.IsNullOrWhiteSpace(s)) EmitLog(s); },
                        onExit: (c) => exit = c
                    );

                    // A failed title run yields an empty string here instead of an error, so the
                    // routine continues.
                    title = (exit == 0) ? (stdout ?? "").Trim() : "";
                }

                // For example, if the title run exits with code 1, listeners receive the id as the
                // title.
                if (string.IsNullOrWhiteSpace(title))
                {
                    // If title fails, still proceed; use id for safety
                    title = id;
                }

                // 6) If persistence requested, enforce WAV (ffmpeg required)
                bool needsWav =
                    (outputFormat == OutputFormat.Wav) ||
                    alsoSaveIntoAudioDatabase ||
                    alsoCopyIntoAssetsArtSounds;

                // For example, Mp3 with alsoCopyIntoAssetsArtSounds on makes needsWav true while
                // the format is not Wav, so the routine stops here.
                if (needsWav && outputFormat != OutputFormat.Wav)
                {
                    EmitError("Persistence/Database requires WAV. Set Output Format = Wav.");
                    yield break;
                }

                // Because Wav always sets needsWav, a Wav request without ffmpeg always stops
                // here.
                if (needsWav && !tools.hasFfmpeg)
                {
                    EmitError("ffmpeg.exe missing: cannot produce WAV, therefore cannot persist/import/save into database.");
                    yield break;
                }

                // 7) Download (deterministic output template uses %(id)s)
                {
                    // A timeout or a start failure in RunProcessCoroutine also reports -1, so both
                    // land in the failure branch below.
                    int dlExit = -1;

                    yield return RunProcessCoroutine(
                        exePath: tools.ytDlpPath,
                        args: BuildDownloadArgs(url, folderAbs, id, tools.ffmpegPath, tools.hasFfmpeg),
                        timeoutSec: timeoutSeconds,
                        onStdoutFinal: (_) => { },
                        onStderrLine: (s) => { if (verboseLogs && !string.IsNullOrWhiteSpace(s)) EmitLog(s); },
                        onExit: (c) => dlExit = c
                    );

                    // yt-dlp's last stderr line has already been logged by RunProcessCoroutine for
                    // any non-zero exit code.
                    if (dlExit != 0)
                    {
                        EmitError($"Download failed (exit code {dlExit}).");
                        yield break;
                    }
                }

                // 8) Find final file (scan by id to be extension-agnostic)
                // After the ffmpeg fallback the file is BestAudio's, whatever format was asked for.
                OutputFormat downloadedFormat = (!tools.hasFfmpeg && fallbackToBestAudioIfNoFfmpeg) ? OutputFormat.BestAudio : outputFormat;
                // The scan uses the format actually downloaded, so with the ffmpeg fallback it
                // accepts any extension rather than demanding .mp3 or .ogg.
                finalFileAbs = FindFinalDownloadedFile(folderAbs, id, startUtc, downloadedFormat);
                if (string.IsNullOrWhiteSpace(finalFileAbs) || !File.Exists(finalFileAbs))
                {
                    finalFileAbs = FindFinalDownloadedFile(folderAbs, id, DateTime.MinValue, downloadedFormat);
                    if (string.IsNullOrWhiteSpace(finalFileAbs) || !File.Exists(finalFileAbs))
                    {
                        EmitError($"Downloaded file not found after completion. Folder='{folderAbs}', id='{id}'.");
                        yield break;
                    }
                }

                // 9) Notify file/title
                onDownloadedFile?.Invoke(finalFileAbs);
                // The title reaches both its events before any clip loading starts, so listeners
                // get it even if loading later fails.
                onDownloadedTitle?.Invoke(title);
                OnTitleReady?.Invoke(title);

                // 10) Optional AudioClip load (Play Mode)
                if (Application.isPlaying && loadAsAudioClipInPlayMode)
                {
                    // This stays null if TryLoadAudioClip fails. In that case it has already
                    // emitted an error, and the routine still ends with the "Done" log.
                    AudioClip loaded = null;
                    yield return TryLoadAudioClip(finalFileAbs, downloadedFormat, (clip) => loaded = clip);

                    if (loaded != null)
                    {
                        onDownloadedClip?.Invoke(loaded);
                        OnClipReady?.Invoke(loaded, finalFileAbs);
                    }
                }

                // No copy into Assets and no database write happens in this routine. These flags
                // only add this log line.
                if (alsoCopyIntoAssetsArtSounds || alsoSaveIntoAudioDatabase)
                {
                    EmitLog("Persistence into Assets/Art/Sounds and AudioDatabase is Editor-only (skipping in build).");
                }

                EmitLog($"Done. Title='{title}', File='{finalFileAbs}'");
            }
            finally
            {
                // This runs on every yield break and on normal completion, so the next Download
                // call is accepted afterwards.
                SafeEndLoading();
                _isBusy = false;
                _currentProcess = null;
            }
        }

        /// <summary>
        /// When ok is false only error is meaningful. When ok is true, ffmpegPath may be null, with
        /// hasFfmpeg false.
        /// </summary>
        private struct ToolsInfo
        {
            public bool ok;
            public string error;
            public string ytDlpPath;
            public string ffmpegPath;
            public bool hasFfmpeg;
        }

        /// <summary>
        /// Each tool is looked up on its own: StreamingAssets first if allowed, then Tools~. For
        /// example, with the preference on and only ffmpeg.exe in StreamingAssets, ffmpeg comes
        /// from StreamingAssets and yt-dlp from Tools~.
        /// </summary>
        private ToolsInfo ResolveTools()
        {
            string platformFolder = GetPlatformFolderName();
            if (string.IsNullOrWhiteSpace(platformFolder))
            {
                return new ToolsInfo { ok = false, error = "Unsupported OS for local tools resolution." };
            }

            // A) StreamingAssets (recommended for builds)
            string saRoot = Path.Combine(Application.streamingAssetsPath, "TALLELIX", "YoutubeDownloader", "tools", platformFolder);
            // The file names end in .exe because GetPlatformFolderName only resolves Windows
            // platforms.
            string saYtdlp = Path.Combine(saRoot, "yt-dlp.exe");
            string saFfmpeg = Path.Combine(saRoot, "ffmpeg.exe");

            // B) Project Tools~ (author-time fallback)
            //  Example:
            //   - Assets/TALLELIX/Code/Api/YoutubeDownloader/Tools~/win/yt-dlp.exe
            string toolsTildeRoot = FindToolsTildeRoot();
            // FindToolsTildeRoot always returns a path, so these three strings are always built.
            // Whether the files exist is tested below.
            string tildeRoot = string.IsNullOrWhiteSpace(toolsTildeRoot) ? "" : Path.Combine(toolsTildeRoot, platformFolder);
            string tildeYtdlp = string.IsNullOrWhiteSpace(tildeRoot) ? "" : Path.Combine(tildeRoot, "yt-dlp.exe");
            string tildeFfmpeg = string.IsNullOrWhiteSpace(tildeRoot) ? "" : Path.Combine(tildeRoot, "ffmpeg.exe");

            string ytdlpPath = null;
            string ffmpegPath = null;

            // Prefer StreamingAssets if user asked and it's available
            if (preferStreamingAssetsTools && File.Exists(saYtdlp)) ytdlpPath = saYtdlp;
            else if (!string.IsNullOrWhiteSpace(tildeYtdlp) && File.Exists(tildeYtdlp)) ytdlpPath = tildeYtdlp;

            // ffmpeg is optional. Missing here only clears hasFfmpeg, and DownloadRoutine decides
            // whether that is fatal.
            if (preferStreamingAssetsTools && File.Exists(saFfmpeg)) ffmpegPath = saFfmpeg;
            else if (!string.IsNullOrWhiteSpace(tildeFfmpeg) && File.Exists(tildeFfmpeg)) ffmpegPath = tildeFfmpeg;

            // Reached when neither location held yt-dlp.exe. The error text lists both expected
            // locations.
            if (string.IsNullOrWhiteSpace(ytdlpPath) || !File.Exists(ytdlpPath))
            {
                return new ToolsInfo
                {
                    ok = false,
                    error =
                        "yt-dlp.exe is missing.\n" +
                        $"Expected in Tools~: <project>/Assets/TALLELIX/Code/Api/YoutubeDownloader/Tools~/{platformFolder}/yt-dlp.exe\n" +
                        $"Or in StreamingAssets: StreamingAssets/TALLELIX/YoutubeDownloader/tools/{platformFolder}/yt-dlp.exe"
                };
            }

            // The ok result reports whether ffmpeg was found along with its path. The download
            // step uses this to decide on conversion.
            bool hasFfmpeg = !string.IsNullOrWhiteSpace(ffmpegPath) && File.Exists(ffmpegPath);

            return new ToolsInfo
            {
                ok = true,
                ytDlpPath = ytdlpPath,
                ffmpegPath = ffmpegPath,
                hasFfmpeg = hasFfmpeg
            };
        }

        /// <summary>
        /// Any non-Windows platform yields null, which ResolveTools turns into an "Unsupported OS"
        /// error.
        /// </summary>
        private static string GetPlatformFolderName()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    return "win";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Application.dataPath points to the Assets folder in the Editor and to the player's data
        /// folder in a build, so the candidate differs between the two.
        /// </summary>
        private string FindToolsTildeRoot()
        {
            // AssetDatabase and Resources are not used.
            // We compute a stable path from Application.dataPath:
            //   dataPath = <project>/Assets
            // So Tools~ would be:
            //   <project>/Assets/TALLELIX/Code/Api/YoutubeDownloader/Tools~
            string candidate = Path.Combine(Application.dataPath, "TALLELIX", "Code", "Api", "YoutubeDownloader", "Tools~");
            // Both branches return the same candidate. Callers check the files inside it with
            // File.Exists.
            if (Directory.Exists(candidate))
            {
                return candidate;
            }

            return candidate;
        }

        /// <summary>
        /// For example, with absoluteDownloadPath empty and the default "Assets/TALLELIX/..."
        /// value, which is not rooted, the result is persistentDataPath/Downloads.
        /// </summary>
        private string ResolveDownloadFolderAbsolute()
        {
            // Priority: absoluteDownloadPath -> projectRelativeDownloadPath (rooted as absolute) -> fallback persistentDataPath/Downloads
            string path;

            if (!string.IsNullOrWhiteSpace(absoluteDownloadPath))
            {
                try
                {
                    // GetFullPath normalizes the path, for instance removing "..", and throws on
                    // malformed input. The catch keeps the raw string, which may then fail at
                    // CreateDirectory.
                    path = Path.GetFullPath(absoluteDownloadPath);
                }
                catch
                {
                    path = absoluteDownloadPath;
                }
            }
            else if (!string.IsNullOrWhiteSpace(projectRelativeDownloadPath) && Path.IsPathRooted(projectRelativeDownloadPath))
            {
                // In case someone typed an absolute path into projectRelativeDownloadPath.
                try
                {
                    path = Path.GetFullPath(projectRelativeDownloadPath);
                }
                catch
                {
                    path = projectRelativeDownloadPath;
                }
            }
            else
            {
                if (string.IsNullOrWhiteSpace(projectRelativeDownloadPath))
                {
                    // Null makes DownloadRoutine stop with "Download folder resolution failed
                    // (empty)."
                    return null;
                }

                path = Path.Combine(Application.persistentDataPath, "Downloads");

            }
            return path;
        }

        /// <summary>
        /// The URL is placed after "--", so a value starting with '-' is read as a URL and not as
        /// an option. EscapeArg keeps its quotes and backslashes intact on the command line.
        /// </summary>
        private static string BuildPrintIdArgs(string videoUrl)
        {
            // "--print id" prints video id (and triggers no download); --no-playlist keeps a
            // link that also names a playlist to this one video, as the download step does.
            // Output is plain on stdout normally.
            return $"--encoding utf-8 --quiet --no-warnings --no-progress --no-playlist --skip-download --print \"%(id)s\" -- \"{EscapeArg(videoUrl)}\"";
        }

        private static string BuildTitleArgs(string videoUrl)
        {
            // Identical to the id query except for the printed field. --encoding utf-8 matches the
            // UTF-8 stdout decoding in RunProcessCoroutine, so non-ASCII titles arrive intact.
            return $"--encoding utf-8 --quiet --no-warnings --no-progress --no-playlist --skip-download --print \"%(title)s\" -- \"{EscapeArg(videoUrl)}\"";
        }

        /// <summary>
        /// For Wav with id-only names and ffmpeg found, this produces: --encoding utf-8
        /// --no-playlist --no-warnings --no-progress --windows-filenames --restrict-filenames -o
        /// "&lt;folder&gt;\%(id)s.%(ext)s" --ffmpeg-location "&lt;tools&gt;\win" -x --no-keep-video
        /// --audio-format wav -- "&lt;url&gt;".
        /// </summary>
        private string BuildDownloadArgs(string videoUrl, string folderAbs, string id, string ffmpegAbs, bool hasFfmpeg)
        {
            // Deterministic filename:
            //  - Each output format wants a specific audio container.
            //  - We key the final artifact by video id so we can find it later.
            OutputFormat fmt = outputFormat;

            // Convert formats require ffmpeg
            bool convertNeeded = (fmt == OutputFormat.Mp3 || fmt == OutputFormat.Wav || fmt == OutputFormat.Ogg);
            // Only Mp3 and Ogg can reach the fallback here, because DownloadRoutine already stops
            // Wav requests that lack ffmpeg.
            if (convertNeeded && !hasFfmpeg)
            {
                if (fallbackToBestAudioIfNoFfmpeg)
                {
                    fmt = OutputFormat.BestAudio;
                    EmitLog("ffmpeg missing -> fallback to BestAudio.");
                }
                else
                {
                    // We keep the requested format but the caller must react (we already blocked WAV conversion cases earlier)
                    fmt = outputFormat;
                }
            }

            string basePattern;
            // Both patterns are joined under the absolute folder, so yt-dlp writes straight into
            // the directory that FindFinalDownloadedFile scans.
            if (useIdOnlyAsFileName)
            {
                // Keep it strictly id-based to avoid any filename edge cases.
                basePattern = Path.Combine(folderAbs, "%(id)s.%(ext)s");
            }
            else
            {
                // Still include id. Avoid ':' and other chars by design.
                basePattern = Path.Combine(folderAbs, "%(title).200s [%(id)s].%(ext)s");
            }

            var sb = new StringBuilder();

            // UTF 8 output
            sb.Append("--encoding utf-8 ");

            // Don't bring playlists unintentionally
            sb.Append("--no-playlist ");

            // Reduce noise
            sb.Append("--no-warnings --no-progress ");

            // Windows filename safety
            sb.Append("--windows-filenames ");

            if (restrictFileNames)
            {
                sb.Append("--restrict-filenames ");
            }

            // Output template
            sb.Append("-o \"" + EscapeArg(basePattern) + "\" ");

            // Audio selection / conversion
            if (fmt == OutputFormat.BestAudio)
            {
                // "bestaudio/best" asks for an audio-only stream and falls back to the best
                // combined stream when none exists. The file keeps its source container.
                sb.Append("-f bestaudio/best ");
            }
            else
            {
                // Conversion requested (MP3/WAV/OGG) -> requires ffmpeg for -x --audio-format
                if (hasFfmpeg && !string.IsNullOrWhiteSpace(ffmpegAbs))
                {
                    // Point yt-dlp at the resolved ffmpeg folder
                    string ffDir = Path.GetDirectoryName(ffmpegAbs);
                    // Passing the directory lets yt-dlp find ffmpeg there rather than relying on
                    // PATH.
                    if (!string.IsNullOrWhiteSpace(ffDir))
                    {
                        sb.Append("--ffmpeg-location \"" + EscapeArg(ffDir) + "\" ");
                    }
                }

                // Use convert path
                sb.Append("-x ");
                // --no-keep-video removes the pre-conversion download, so only the converted file
                // with the id remains for the scan.
                sb.Append("--no-keep-video ");

                switch (fmt)
                {
                    case OutputFormat.Mp3:
                        sb.Append("--audio-format mp3 --audio-quality 0 ");
                        break;

                    // FindFinalDownloadedFile requires the ".wav" extension for this format.
                    case OutputFormat.Wav:
                        sb.Append("--audio-format wav ");
                        // NOTE: --audio-quality does not apply to wav
                        break;

                    // The value passed to yt-dlp is "vorbis", while FindFinalDownloadedFile looks
                    // for ".ogg" files for Ogg.
                    case OutputFormat.Ogg:
                        sb.Append("--audio-format vorbis --audio-quality 0 ");
                        break;
                }
            }

            // URL last
            sb.Append($"-- \"{EscapeArg(videoUrl)}\"");

            // The URL is always the last token, after every option.
            return sb.ToString();
        }

        /// <summary>
        /// Returns the newest top-level file whose name contains the id, has the format's extension
        /// when one is set, isn't a temp artifact, and was written no earlier than three seconds
        /// before startedUtc. Returns null otherwise.
        /// </summary>
        private static string FindFinalDownloadedFile(string folderAbs, string id, DateTime startedUtc, OutputFormat fmt)
        {
            // A blank folder or id, or a missing folder, returns null without scanning.
            if (string.IsNullOrWhiteSpace(folderAbs) || string.IsNullOrWhiteSpace(id) || !Directory.Exists(folderAbs))
            {
                return null;
            }

            // Extension preference: match selected output format
            string wantedExt = null;
            // BestAudio leaves the extension open, since its container depends on the source
            // stream.
            switch (fmt)
            {
                case OutputFormat.Wav: wantedExt = ".wav"; break;
                case OutputFormat.Mp3: wantedExt = ".mp3"; break;
                case OutputFormat.Ogg: wantedExt = ".ogg"; break;
                default: wantedExt = null; break;
            }

            string bestPath = null;
            DateTime bestStamp = DateTime.MinValue;

            try
            {
                // Subfolders are not searched, matching the output template, which writes directly
                // into the folder.
                string[] files = Directory.GetFiles(folderAbs, "*", SearchOption.TopDirectoryOnly);

                for (int i = 0; i < files.Length; i++)
                {
                    string p = files[i];
                    string name = Path.GetFileName(p);

                    if (string.IsNullOrWhiteSpace(name)) continue;

                    // Exclude partial / temp artifacts
                    if (name.EndsWith(".part", StringComparison.OrdinalIgnoreCase)) continue;
                    // Names ending in .part, .ytdl or .tmp are skipped, so in-progress or leftover
                    // pieces are never returned.
                    if (name.EndsWith(".ytdl", StringComparison.OrdinalIgnoreCase)) continue;
                    if (name.EndsWith(".tmp", StringComparison.OrdinalIgnoreCase)) continue;

                    // Must contain the id
                    if (name.IndexOf(id, StringComparison.OrdinalIgnoreCase) < 0) continue;

                    // If a specific extension is expected, respect it; otherwise accept any file
                    if (!string.IsNullOrWhiteSpace(wantedExt))
                    {
                        // For example, with Wav and both "abc.wav" and "abc.webm" present, only
                        // "abc.wav" qualifies.
                        if (!name.EndsWith(wantedExt, StringComparison.OrdinalIgnoreCase)) continue;
                    }

                    // Freshness check: favor files written after start
                    DateTime stamp = File.GetLastWriteTimeUtc(p);
                    // The three-second slack lets a file stamped just before the start time still
                    // count. For example, a 12:00:00 start accepts a file written at 11:59:58.
                    if (stamp < startedUtc.AddSeconds(-3)) continue;

                    // The comparison is strict, so among files with equal timestamps the first one
                    // listed wins.
                    if (stamp > bestStamp)
                    {
                        bestStamp = stamp;
                        bestPath = p;
                    }
                }
            }
            catch
            {
                // Any IO or argument exception during the scan is reported as "not found" rather
                // than thrown.
                return null;
            }

            if (string.IsNullOrWhiteSpace(bestPath)) return null;

            // GetFullPath normalizes the chosen path. If it throws, the path is returned as
            // listed.
            try { return Path.GetFullPath(bestPath); } catch { return bestPath; }
        }

        /// <summary>
        /// onExit is invoked exactly once on every path, with -1 for a missing executable, a start
        /// failure or a timeout. onStdoutFinal is invoked only after a normal exit, with the last
        /// non-empty stdout line. onStderrLine is invoked for each stderr line, on the main thread.
        /// </summary>
        private IEnumerator RunProcessCoroutine(
            string exePath,
            string args,
            int timeoutSec,
            Action<string> onStdoutFinal,
            Action<string> onStderrLine,
            Action<int> onExit)
        {
            int exitCode = -1;

            // This guards against a bad path before Process.Start is attempted, still reporting -1
            // through onExit.
            if (string.IsNullOrWhiteSpace(exePath) || !File.Exists(exePath))
            {
                EmitError($"Executable not found: {exePath}");
                onExit?.Invoke(exitCode);
                yield break;
            }

            // OutputDataReceived and ErrorDataReceived fire on background threads. The queues
            // carry lines to this coroutine so events and Unity calls run on the main thread.
            var stdoutQueue = new ConcurrentQueue<string>();
            var stderrQueue = new ConcurrentQueue<string>();

            System.Diagnostics.Process p = null;

            string startErrorLocal = null;

            try
            {
                // UseShellExecute must be false for redirected streams. The working directory is
                // the tool's own folder, so the tool can find files next to it.
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = exePath,
                    Arguments = args,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                    CreateNoWindow = true,
                    WorkingDirectory = Path.GetDirectoryName(exePath) ?? Environment.CurrentDirectory,

                    // UTF-8:
                    StandardOutputEncoding = Encoding.UTF8,
                    StandardErrorEncoding = Encoding.UTF8
                };

                // EnableRaisingEvents is set on the process, which the loop below still polls
                // through HasExited rather than waiting for an event.
                p = new System.Diagnostics.Process
                {
                    StartInfo = psi,
                    EnableRaisingEvents = true
                };

                _currentProcess = p;

                p.OutputDataReceived += (_, e) =>
                {
                    // Empty lines and the null that marks end of stream are not queued.
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        stdoutQueue.Enqueue(e.Data);
                    }
                };

                p.ErrorDataReceived += (_, e) =>
                {
                    if (!string.IsNullOrEmpty(e.Data))
                    {
                        stderrQueue.Enqueue(e.Data);
                    }
                };

                if (verboseLogs)
                {
                    EmitLog($"Starting: {Path.GetFileName(exePath)} {args}");
                }

                // Start returning false without throwing is treated the same as an exception: the
                // process is disposed and -1 is reported.
                if (!p.Start())
                {
                    startErrorLocal = "Process failed to start.";
                }
                else
                {
                    // Asynchronous reading starts only after Start. Reading both streams keeps the
                    // child from blocking on a full pipe.
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine();
                }
            }
            catch (Exception e)
            {
                startErrorLocal = e.Message;
            }

            if (!string.IsNullOrEmpty(startErrorLocal))
            {
                SafeDisposeProcess(p);
                _currentProcess = null;

                EmitError($"Process start error: {startErrorLocal}");
                onExit?.Invoke(exitCode);
                yield break;
            }

            // realtimeSinceStartup ignores Time.timeScale, so a paused or slowed game does not
            // extend the timeout.
            float start = Time.realtimeSinceStartup;
            string lastStdout = "";
            string lastStderr = "";

            // Each pass drains both queues, checks the timeout, then yields one frame.
            while (p != null && !p.HasExited)
            {
                while (stdoutQueue.TryDequeue(out var s))
                {
                    lastStdout = s ?? "";
                    if (verboseLogs) EmitLog(lastStdout);
                }

                while (stderrQueue.TryDequeue(out var s))
                {
                    lastStderr = s ?? "";
                    onStderrLine?.Invoke(lastStderr);
                }

                // For example, with timeoutSec 600 the first frame after 600 real seconds kills
                // the child, emits the timeout error and reports -1.
                if (Time.realtimeSinceStartup - start > timeoutSec)
                {
                    // The kill is tried before disposal, and SafeDisposeProcess kills the process
                    // itself if it is still running.
                    TryKillProcessTreeWindows(p);
                    EmitError($"Process timeout after {timeoutSec}s.");
                    SafeDisposeProcess(p);
                    _currentProcess = null;
                    onExit?.Invoke(exitCode);
                    yield break;
                }

                // Yielding null resumes the loop on the next frame, so the game keeps running
                // while the tool works.
                yield return null;
            }

            // HasExited can turn true before the reader threads have queued the last lines;
            // WaitForExit() waits for them, then both queues are drained once more before the
            // final stdout line and exit code are read.
            p?.WaitForExit();
            while (stdoutQueue.TryDequeue(out var s))
            {
                lastStdout = s ?? "";
                if (verboseLogs) EmitLog(lastStdout);
            }

            while (stderrQueue.TryDequeue(out var s))
            {
                lastStderr = s ?? "";
                onStderrLine?.Invoke(lastStderr);
            }

            // Reading ExitCode can throw, and any failure there is treated as -1.
            try { exitCode = p != null ? p.ExitCode : -1; }
            catch { exitCode = -1; }

            // Only the final stderr line is logged for a failed run, regardless of verboseLogs, to
            // give the error event some context.
            if (exitCode != 0 && !string.IsNullOrWhiteSpace(lastStderr))
            {
                EmitLog(lastStderr);
            }

            // The stdout line is delivered before the exit code, so callers that check the code
            // see their stdout variable already set.
            onStdoutFinal?.Invoke(lastStdout);
            onExit?.Invoke(exitCode);

            SafeDisposeProcess(p);
            // The field is cleared only if it still refers to this run's process.
            if (_currentProcess == p) _currentProcess = null;
        }

        /// <summary>
        /// The kill runs only if the process is still alive, and disposal releases its handle.
        /// Exceptions from both steps are discarded.
        /// </summary>
        private static void SafeDisposeProcess(System.Diagnostics.Process p)
        {
            if (p == null) return;
            try { if (!p.HasExited) p.Kill(); } catch { }
            try { p.Dispose(); } catch { }
        }

        /// <summary>
        /// taskkill /T also ends child processes that yt-dlp started, such as ffmpeg, and /F forces
        /// it. The call is not awaited. If it cannot launch, only the main process is killed.
        /// </summary>
        private static void TryKillProcessTreeWindows(System.Diagnostics.Process p)
        {
            if (p == null) return;

            try
            {
                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "taskkill",
                    Arguments = $"/PID {p.Id} /T /F",
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardOutput = false,
                    RedirectStandardError = false
                };

                System.Diagnostics.Process.Start(psi);
            }
            catch
            {
                try { p.Kill(); } catch { }
            }
        }

        /// <summary>
        /// onLoaded is always invoked exactly once, with null on a missing file, a failed request
        /// or a parse error.
        /// </summary>
        private IEnumerator TryLoadAudioClip(string filePath, OutputFormat fmt, Action<AudioClip> onLoaded)
        {
            if (string.IsNullOrWhiteSpace(filePath) || !File.Exists(filePath))
            {
                onLoaded?.Invoke(null);
                yield break;
            }

            string uri = "file:///" + filePath.Replace("\\", "/");
            AudioType audioType = GuessAudioType(filePath, fmt);

            // The using block disposes the request on every exit path, including the early yield
            // break.
            using (UnityWebRequest req = UnityWebRequestMultimedia.GetAudioClip(uri, audioType))
            {
                yield return req.SendWebRequest();

                if (req.result != UnityWebRequest.Result.Success)
                {
                    EmitError($"AudioClip load failed: {req.error}");
                    onLoaded?.Invoke(null);
                    yield break;
                }

                AudioClip clip = null;
                try
                {
                    // Parse errors are caught and reported, so clip stays null and the callback
                    // below still runs.
                    clip = DownloadHandlerAudioClip.GetContent(req);
                }
                catch (Exception e)
                {
                    EmitError($"AudioClip parse failed: {e.Message}");
                }

                onLoaded?.Invoke(clip);
            }
        }

        /// <summary>
        /// Extension and format are checked together, Wav first, then Ogg, then Mp3. For example,
        /// an ".m4a" file with BestAudio gives UNKNOWN, and Unity must then infer the type.
        /// </summary>
        private static AudioType GuessAudioType(string filePath, OutputFormat fmt)
        {
            string ext = (Path.GetExtension(filePath) ?? "").ToLowerInvariant();

            if (ext == ".wav" || fmt == OutputFormat.Wav) return AudioType.WAV;
            if (ext == ".ogg" || fmt == OutputFormat.Ogg) return AudioType.OGGVORBIS;
            if (ext == ".mp3" || fmt == OutputFormat.Mp3) return AudioType.MPEG;

            return AudioType.UNKNOWN;
        }

        /// <summary>
        /// Each character in the platform's invalid file-name set becomes '_', then the result is
        /// trimmed and cut to 120 characters. For example, "a/b" gives "a_b", and a blank input
        /// gives "".
        /// </summary>
        private static string MakeSafeFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return "";

            char[] invalid = Path.GetInvalidFileNameChars();
            var sb = new StringBuilder(name.Length);

            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                bool bad = false;

                for (int k = 0; k < invalid.Length; k++)
                {
                    if (c == invalid[k]) { bad = true; break; }
                }

                sb.Append(bad ? '_' : c);
            }

            string cleaned = sb.ToString().Trim();
            if (cleaned.Length > 120) cleaned = cleaned.Substring(0, 120).Trim();
            return cleaned;
        }

        /// <summary>
        /// Backslashes are counted and only doubled when they precede a quote or the end of the
        /// string, which the caller closes with a quote. For example, C:\dir\ gives C:\dir\\, and
        /// say "hi" gives say \"hi\".
        /// </summary>
        private static string EscapeArg(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";

            // Windows argument quoting: backslashes before a quote (or the closing quote) are doubled.
            var sb = new StringBuilder(s.Length + 8);
            int backslashes = 0;
            foreach (char ch in s)
            {
                if (ch == '\\') { backslashes++; continue; }
                if (ch == '"') { sb.Append('\\', backslashes * 2 + 1); sb.Append('"'); }
                else { sb.Append('\\', backslashes); sb.Append(ch); }
                backslashes = 0;
            }
            sb.Append('\\', backslashes * 2);
            return sb.ToString();
        }

        /// <summary>
        /// This is the same Windows-only set as GetPlatformFolderName, so Download rejects other
        /// platforms before any tool lookup.
        /// </summary>
        private bool IsProcessSupportedNow()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.WindowsEditor:
                case RuntimePlatform.WindowsPlayer:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Skipped outside Play Mode. Any exception from the singleton is swallowed so the download
        /// goes ahead without UI.
        /// </summary>
        private void SafeStartLoading()
        {
            if (!useLoadingManager) return;
            if (!Application.isPlaying) return;

            try
            {
                if (Mn_LoadingManager.Instance != null)
                {
                    Mn_LoadingManager.Instance.StartLoading();
                }
            }
            catch
            {
                // If LoadingManager is not a singleton or not implemented that way, this will just be ignored.
            }
        }

        /// <summary>
        /// Uses the same guards as SafeStartLoading, so an EndLoading call only happens where a
        /// StartLoading call could have.
        /// </summary>
        private void SafeEndLoading()
        {
            if (!useLoadingManager) return;
            if (!Application.isPlaying) return;

            try
            {
                if (Mn_LoadingManager.Instance != null)
                {
                    Mn_LoadingManager.Instance.EndLoading();
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// A null message becomes empty. The Unity console gets it only when verboseLogs is on, but
        /// both log events always receive it.
        /// </summary>
        private void EmitLog(string msg)
        {
            msg = msg ?? "";
            if (verboseLogs) Debug.Log($"[Mn_LocalYtDlpDownloader] {msg}", this);
            onLog?.Invoke(msg);
            OnLog?.Invoke(msg);
        }

        /// <summary>
        /// Errors always go to the Unity console, whatever verboseLogs is set to, and then to both
        /// error events.
        /// </summary>
        private void EmitError(string msg)
        {
            msg = msg ?? "";
            Debug.LogError($"[Mn_LocalYtDlpDownloader] {msg}", this);
            onError?.Invoke(msg);
            OnError?.Invoke(msg);
        }
    }
}

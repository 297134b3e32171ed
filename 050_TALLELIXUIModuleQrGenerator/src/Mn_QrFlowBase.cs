/*
 * Turns a URL built from baseUrl and the link builder's parameters into a QR code shown on a
 * RawImage, and can save that image as a PNG file. Generate cancels any running pass. A coroutine
 * then builds the long URL, hands it to the subclass's ResolveFinalUrl, and waits up to
 * resolveTimeoutSeconds for a success or error callback. A resolved URL is stored in finalUrl and
 * sent to a QR image web service. The returned texture is copied into a readable, point-filtered
 * Texture2D, becomes CurrentTexture and is shown, and only then do the URL events fire. The PNG
 * export reads CurrentTexture, or the RawImage texture when there is none, and writes it under
 * persistentDataPath.
 */
#region Usings
using System;
using System.Collections;
using System.IO;

using UnityEngine;
using UnityEngine.UI;

using TALLELIX.Api.PhpConnectionSystem;
using TALLELIX.UIModule.RawImagePreserveAspect;
using TALLELIX.UtilitySystems.CopyPasteSystem;
#endregion

namespace TALLELIX.UIModule.QrGenerator
{
    /// <summary>
    /// Base condivisa:
    /// - costruzione link (QrLinkBuilder)
    /// - renderer QR (PNG remoto tramite api.qrserver.com; ZXing locale / SVG ricadono sul PNG remoto)
    /// - gestione final URL + timeouts + eventi base
    /// - pipeline PNG export (salvataggio su disco)
    ///
    /// Le 2 facce concrete implementano ResolveFinalUrl():
    /// - Direct: finalUrl = longUrl (no PHP)
    /// - ShortLink: finalUrl = short URL restituito dal PHP
    /// </summary>
    [DisallowMultipleComponent]
    public abstract class Mn_QrFlowBase : MonoBehaviour
    {
        #region Inspector

        [HeaderAttribute("References")]
        [SerializeField] protected Mn_QrLinkBuilder linkBuilder;

        [HeaderAttribute("UI Target")]
        [SerializeField] protected RawImage qrCodeImage;

        /// <summary>
        /// Written only by GenerateRoutine, after a successful resolve and trim, just before
        /// rendering starts, so it holds the URL of the latest resolve even if the image download
        /// then fails.
        /// </summary>
        [TooltipAttribute("URL finale effettiva usata per generare il QR (read-only).")]
        [SerializeField, CopyPaste, ReadOnlyInInspector]
        protected string finalUrl;

        [HeaderAttribute("URL")]
        [SerializeField] protected string baseUrl = "https://qr-target.example";

        [HeaderAttribute("Start Behaviour")]
        [SerializeField] protected bool generateOnStart = false;

        /// <summary>
        /// Minimum edge length in pixels sent to the QR service; SuggestQrPixelSizeFromRawImage can
        /// raise it but never lowers it below this value.
        /// </summary>
        [HeaderAttribute("Qualità / Dimensioni")]
        [TooltipAttribute("Risoluzione base richiesta/rasterizzata (px). Verrà aumentata se la RawImage è più grande.")]
        [SerializeField] protected int qrSize = 2048;

        /// <summary>
        /// All three modes render through the remote PNG coroutine in StartQrRendering; LocalZXing
        /// and RemoteSvg only add a warning first.
        /// </summary>
        [HeaderAttribute("Renderer")]
        [SerializeField] protected QrRendererMode rendererMode = QrRendererMode.LocalZXing;

        [HeaderAttribute("Layout")]
        [SerializeField] protected bool resizeRawImageToQrTexture = false;

        /// <summary>
        /// Measured with Time.realtimeSinceStartup, so the wait ignores Time.timeScale and keeps
        /// counting while the game is paused.
        /// </summary>
        [HeaderAttribute("Timeouts")]
        [TooltipAttribute("Timeout massimo (secondi) per ottenere la final URL (short link o long link).")]
        [SerializeField, Min(1f)] protected float resolveTimeoutSeconds = 10f;

        [HeaderAttribute("Eventi globali")]
        public UnityEngine.Events.UnityEvent<string> onFinalUrlGenerated;
        /// <summary>
        /// Raised with baseUrl, right after onFinalUrlGenerated, once a QR texture has been
        /// applied.
        /// </summary>
        public UnityEngine.Events.UnityEvent<string> onBaseUrlGenerated;

        [HeaderAttribute("Debug")]
        [SerializeField] protected bool debug = false;

        [HeaderAttribute("PNG Download / Save")]
        [TooltipAttribute("Nome file di default (interno). Verrà aggiunta .png se mancante.")]
        [SerializeField] private string defaultPngFileName = "qr_code.png";

        [TooltipAttribute("Cartella relativa usata per il salvataggio su disco nei build non-WebGL.")]
        [SerializeField] protected string localSaveFolderName = "TALLELIX_QR";

        [TooltipAttribute("Su Windows: apre Esplora risorse selezionando il file appena salvato.")]
        [SerializeField] protected bool revealInWindowsExplorer = true;

        [TooltipAttribute("Su Android: dopo aver salvato in persistentDataPath, prova anche ad aggiungere alla Galleria (MediaStore).")]
        [SerializeField] protected bool androidAlsoAddToGallery = true;

        public UnityEngine.Events.UnityEvent<string> onPngSavedOrDownloaded;
        public UnityEngine.Events.UnityEvent<string> onPngSaveError;

        #endregion

        #region Runtime

        /// <summary>
        /// Handle of the GenerateRoutine coroutine, kept so CancelCurrent can stop an overlapping
        /// pass; the image-download coroutine it starts is not stored here.
        /// </summary>
        private Coroutine _running;

        /// <summary>
        /// Set by the resolve callbacks and polled by the WaitUntil in GenerateRoutine; each pass
        /// resets all three before calling ResolveFinalUrl.
        /// </summary>
        private bool _resolveCompleted = false;
        private string _resolveError = null;
        private string _resolvedFinalUrl = null;

        /// <summary>
        /// Owned by this component: ApplyAsCurrentTexture destroys the previous texture when a new
        /// one replaces it.
        /// </summary>
        public Texture2D CurrentTexture { get; private set; }

        #endregion

        #region Abstract

        /// <summary>
        /// Implementations must eventually call exactly one of onSuccess or onError, either
        /// synchronously or later; if neither arrives within resolveTimeoutSeconds, the pass is
        /// dropped and OnResolveCancelled runs.
        /// </summary>
        protected abstract void ResolveFinalUrl(string longUrl, Action<string> onSuccess, Action<string> onError);

        #endregion

        #region Public API

        /// <summary>
        /// Blank input is ignored. For example " my/qr " is trimmed to "my/qr", the invalid '/'
        /// becomes '_', and ".png" is appended, giving "my_qr.png".
        /// </summary>
        public void SetDefaultPngFileName(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName)) return;
            var f = SanitizeFileName(fileName.Trim());
            if (!f.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) f += ".png";
            defaultPngFileName = f;
        }

        public string GetDefaultPngFileName() => defaultPngFileName;

        #endregion

        #region Unity lifecycle

        /// <summary>
        /// Unity calls this in the editor when the component is added or reset; it fills empty
        /// references from children, inactive ones included.
        /// </summary>
        protected virtual void Reset()
        {
            if (qrCodeImage == null) qrCodeImage = GetComponentInChildren<RawImage>(true);
            if (linkBuilder == null) linkBuilder = GetComponentInChildren<Mn_QrLinkBuilder>(true);
        }

        protected virtual void Start()
        {
            if (generateOnStart) Generate();
        }

        /// <summary>
        /// Disabling stops the pending pass so a late resolve result cannot start rendering on a
        /// disabled component.
        /// </summary>
        protected virtual void OnDisable()
        {
            CancelCurrent();
        }

        /// <summary>
        /// OnResolveCancelled runs even when no coroutine is active, so overrides must tolerate
        /// being called with nothing pending.
        /// </summary>
        private void CancelCurrent()
        {
            if (_running != null)
            {
                StopCoroutine(_running);
                _running = null;
            }
            OnResolveCancelled();
        }

        #endregion

        #region Public runtime API

        /// <summary>
        /// Without the active-and-enabled check, StartCoroutine would fail on an inactive object.
        /// CancelCurrent runs before the new coroutine starts, so any callback it fires from the
        /// old resolve lands before GenerateRoutine resets the shared result fields.
        /// </summary>
        public void Generate()
        {
            // evita doppie generazioni sovrapposte
            if (!isActiveAndEnabled) return;
            CancelCurrent();
            _running = StartCoroutine(GenerateRoutine());
        }

        /// <summary>
        /// Parameters only affect the next Generate, because the long URL is built at the start of
        /// GenerateRoutine.
        /// </summary>
        public void AddOrUpdateParam(string key, string value)
        {
            if (linkBuilder == null)
            {
                Debug.LogError($"[{GetType().Name}] Missing linkBuilder.", this);
                return;
            }
            linkBuilder.AddOrUpdateParam(key, value);
        }

        /// <summary>
        /// A blank value keeps the current base URL; nothing is regenerated until Generate is
        /// called.
        /// </summary>
        public void ChangeBaseUrl(string newBaseUrl)
        {
            baseUrl = string.IsNullOrWhiteSpace(newBaseUrl) ? baseUrl : newBaseUrl.Trim();
        }

        #endregion

        #region Core flow

        /// <summary>
        /// Any missing reference, empty URL, timeout or resolve error ends the pass with a logged
        /// error; the image and events are then left unchanged.
        /// </summary>
        private IEnumerator GenerateRoutine()
        {
            if (qrCodeImage == null)
            {
                Debug.LogError($"[{GetType().Name}] Missing qrCodeImage.", this);
                yield break;
            }
            if (linkBuilder == null)
            {
                Debug.LogError($"[{GetType().Name}] Missing linkBuilder.", this);
                yield break;
            }
            if (string.IsNullOrWhiteSpace(baseUrl))
            {
                Debug.LogError($"[{GetType().Name}] baseUrl is empty.", this);
                yield break;
            }

            // 1) longUrl
            string longUrl = linkBuilder.BuildFinalUrl(baseUrl);
            // Lets the link builder publish the parameter values used for this URL, before the
            // resolve starts.
            linkBuilder.FireParamEvents();

            if (debug) Debug.Log($"[{GetType().Name}] LongUrl: {longUrl}", this);

            // 2) resolve finalUrl (ad es. short link via PHP o direct)
            _resolveCompleted = false;
            _resolveError = null;
            _resolvedFinalUrl = null;

            // The callbacks only record the outcome; the coroutine inspects it after the wait, so
            // a synchronous callback (as in the direct flow) and a late asynchronous one are
            // handled the same way.
            ResolveFinalUrl(
                longUrl,
                onSuccess: (u) =>
                {
                    _resolvedFinalUrl = u;
                    _resolveCompleted = true;
                },
                onError: (e) =>
                {
                    _resolveError = e;
                    _resolveCompleted = true;
                }
            );

            float t0 = Time.realtimeSinceStartup;
            yield return new WaitUntil(() => _resolveCompleted || (Time.realtimeSinceStartup - t0) >= resolveTimeoutSeconds);

            // On timeout the subclass is told to drop its pending request, so a response arriving
            // later is not reported into a newer pass.
            if (!_resolveCompleted)
            {
                // il PHP (o la risoluzione) potrebbe ancora tornare dopo: lo “cancello” lato mio
                OnResolveCancelled();
                Debug.LogError($"[{GetType().Name}] ResolveFinalUrl timeout after {resolveTimeoutSeconds:0.0}s.", this);
                yield break;
            }

            if (!string.IsNullOrWhiteSpace(_resolveError))
            {
                Debug.LogError($"[{GetType().Name}] ResolveFinalUrl error: {_resolveError}", this);
                yield break;
            }

            if (string.IsNullOrWhiteSpace(_resolvedFinalUrl))
            {
                Debug.LogError($"[{GetType().Name}] finalUrl is empty.", this);
                yield break;
            }

            // Stored trimmed, and the same trimmed string is used for rendering and for
            // onFinalUrlGenerated.
            finalUrl = _resolvedFinalUrl.Trim();
            if (debug) Debug.Log($"[{GetType().Name}] FinalUrl: {finalUrl}", this);

            // 3) genera QR da finalUrl
            StartQrRendering(finalUrl);
            yield break;
        }

        protected virtual void OnResolveCancelled()
        {
            // default: nulla. Nelle sotto-classi può servire cleanup (listener PHP).
        }

        private void StartQrRendering(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                Debug.LogError($"[{GetType().Name}] StartQrRendering: url is empty.", this);
                return;
            }

            // An enum value outside the three cases starts no rendering and logs nothing.
            switch (rendererMode)
            {
                case QrRendererMode.RemotePng:
                    StartCoroutine(GenerateQRCode_RemotePng(url));
                    break;

                case QrRendererMode.LocalZXing:
                    Debug.LogWarning($"[{GetType().Name}] LocalZXing selected but TALLELIX_ZXING not defined. Fallback RemotePng.", this);
                    StartCoroutine(GenerateQRCode_RemotePng(url));
                    break;

                case QrRendererMode.RemoteSvg:
                    Debug.LogWarning($"[{GetType().Name}] RemoteSvg selected but TALLELIX_VECTORGRAPHICS not defined. Fallback RemotePng.", this);
                    StartCoroutine(GenerateQRCode_RemotePng(url));
                    break;
            }
        }

        #endregion

        #region Renderer: Remote PNG

        private IEnumerator GenerateQRCode_RemotePng(string url)
        {
            // Requests at least qrSize pixels, or more when the on-screen RawImage is larger, so
            // the code does not need upscaling.
            int reqSize = Mathf.Max(qrSize, SuggestQrPixelSizeFromRawImage(qrCodeImage));
            string sizeParam = $"{reqSize}x{reqSize}";
            string encoded = UnityEngine.Networking.UnityWebRequest.EscapeURL(url);

            // The URL is escaped so its own '&' and '=' stay inside the data parameter. ecc=H asks
            // for the highest error-correction level, and margin=1 keeps a thin quiet border.
            string qrUrl = "https://api.qrserver.com/v1/create-qr-code/?size=" + sizeParam + "&ecc=H&margin=1&data=" + encoded;

            // The texture is requested non-readable, which is why MakeReadable copies it through
            // the GPU before it is used.
            using (var www = UnityEngine.Networking.UnityWebRequestTexture.GetTexture(qrUrl, nonReadable: true))
            {
                yield return www.SendWebRequest();

                if (www.result == UnityEngine.Networking.UnityWebRequest.Result.Success)
                {
                    var raw = UnityEngine.Networking.DownloadHandlerTexture.GetContent(www);
                    var tex = MakeReadable(raw);
                    // The downloaded texture is only a source for the copy, and is destroyed here
                    // so it is not leaked.
                    if (raw != null) Destroy(raw);

                    ForceCrispTexture(tex);

                    // The previous CurrentTexture is destroyed when it is replaced.
                    ApplyAsCurrentTexture(tex);
                    FireEvents(url);
                    yield break;
                }

                // On failure the previous QR stays displayed and no events fire; the error is only
                // logged as a warning.
                Debug.LogWarning($"[{GetType().Name}] ❌ RemotePng error: {www.error}", this);
            }
        }

        /// <summary>
        /// Point filtering keeps the module edges hard when the texture is scaled on screen;
        /// clamping stops edge pixels wrapping to the opposite side.
        /// </summary>
        private static void ForceCrispTexture(Texture2D tex)
        {
            if (tex == null) return;
            tex.filterMode = FilterMode.Point;     // niente sfocatura
            tex.wrapMode = TextureWrapMode.Clamp;  // niente bleed ai bordi
            tex.anisoLevel = 0;                    // irrilevante a screen-space, ma no fuzzy
        }

        #endregion

        #region Texture apply + events

        private void ApplyAsCurrentTexture(Texture2D tex)
        {
            // The identity check avoids destroying the texture that is being applied when the same
            // one is passed again.
            if (CurrentTexture != null && CurrentTexture != tex) Destroy(CurrentTexture);
            CurrentTexture = tex;
            if (qrCodeImage == null) return;

            // Se stai applicando una Texture2D già “crisp”, assicuriamoci anche qui
            if (CurrentTexture != null) ForceCrispTexture(CurrentTexture);


            qrCodeImage.texture = CurrentTexture;

            // Sizes the RectTransform to the texture's pixel dimensions, for example 2048 by 2048,
            // relative to its current anchors.
            if (resizeRawImageToQrTexture)
            {
                var rt = qrCodeImage.rectTransform;
                if (rt != null && CurrentTexture != null)
                {
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, CurrentTexture.width);
                    rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, CurrentTexture.height);
                }
            }

            // When the RawImage is the aspect-preserving subclass, aspect preservation is forced
            // on and its mesh is rebuilt for the new texture.
            var mnRaw = qrCodeImage as RawImagePreserveAspect.Mn_RawImagePreserveAspect;
            if (mnRaw != null)
            {
                mnRaw.preserveAspect = true;
                mnRaw.SetVerticesDirty();
            }
        }

        /// <summary>
        /// Called only after a texture has been applied, so listeners can rely on the image being
        /// on screen.
        /// </summary>
        private void FireEvents(string url)
        {
            onFinalUrlGenerated?.Invoke(url);
            onBaseUrlGenerated?.Invoke(baseUrl);
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Blits the GPU-only texture into a temporary render target and reads it back into a new
        /// CPU-side RGBA32 texture without mipmaps. The previously active render texture is
        /// restored and the temporary one released. The caller owns the result.
        /// </summary>
        private static Texture2D MakeReadable(Texture2D src)
        {
            if (src == null) return null;

            var rt = RenderTexture.GetTemporary(src.width, src.height, 0, RenderTextureFormat.ARGB32);
            Graphics.Blit(src, rt);

            var prev = RenderTexture.active;
            RenderTexture.active = rt;

            var tex = new Texture2D(src.width, src.height, TextureFormat.RGBA32, mipChain: false, linear: false);
            tex.ReadPixels(new Rect(0, 0, rt.width, rt.height), 0, 0);
            tex.Apply(updateMipmaps: false, makeNoLongerReadable: false);

            RenderTexture.active = prev;
            RenderTexture.ReleaseTemporary(rt);
            return tex;
        }

        /// <summary>
        /// Takes the larger rect side times the canvas scale factor, rounds up, and snaps to 512,
        /// 1024, 2048 or 4096. For example a 300x400 rect at scale 1.5 gives 600, which snaps to
        /// 1024, and then max(1024, 2048) returns 2048 with the default qrSize. Values above 4096
        /// are kept as they are.
        /// </summary>
        private int SuggestQrPixelSizeFromRawImage(RawImage img)
        {
            if (img == null) return qrSize;

            float wPx = Mathf.Abs(img.rectTransform.rect.width);
            float hPx = Mathf.Abs(img.rectTransform.rect.height);

            float scaleFactor = 1f;
            var canvas = img.canvas;
            if (canvas != null) scaleFactor = canvas.scaleFactor;

            int suggested = Mathf.CeilToInt(Mathf.Max(wPx, hPx) * scaleFactor);

            if (suggested <= 512) suggested = 512;
            else if (suggested <= 1024) suggested = 1024;
            else if (suggested <= 2048) suggested = 2048;
            else if (suggested <= 4096) suggested = 4096;

            return Mathf.Max(suggested, qrSize);
        }

        #endregion

        #region PNG Export / Save

        /// <summary>
        /// Intended for UI buttons: saves using the stored default name.
        /// </summary>
        public void DownloadCurrentQrAsPng()
        {
            DownloadCurrentQrAsPng_Internal(defaultPngFileName);
        }

        public void DownloadCurrentQrAsPng(string fileName)
        {
            var name = string.IsNullOrWhiteSpace(fileName) ? defaultPngFileName : fileName;
            DownloadCurrentQrAsPng_Internal(name);
        }

        /// <summary>
        /// The PNG goes to persistentDataPath/localSaveFolderName/name. An existing file with that
        /// name is overwritten. Every failure is reported once through FailPng instead of throwing.
        /// </summary>
        private void DownloadCurrentQrAsPng_Internal(string fileName)
        {
            try
            {
                var safe = SanitizeFileName(string.IsNullOrWhiteSpace(fileName) ? "qr_code.png" : fileName);
                if (!safe.EndsWith(".png", StringComparison.OrdinalIgnoreCase)) safe += ".png";

                // Prefers the owned CurrentTexture; the RawImage's texture is used when it has
                // been set in some other way.
                Texture src =
                    (CurrentTexture != null) ? CurrentTexture :
                    (qrCodeImage != null ? qrCodeImage.texture : null);

                if (src == null) { FailPng("No QR texture available (generate first)."); return; }

                var readable = CopyToReadableTexture2D(src);
                if (readable == null) { FailPng("Could not create readable Texture2D copy."); return; }

                // IMPORTANT: assicura crisp anche nell'export
                ForceCrispTexture(readable);

                byte[] bytes = readable.EncodeToPNG();
                // A result shorter than 16 bytes cannot be a usable PNG, so it is treated as an
                // empty encode.
                if (bytes == null || bytes.Length < 16)
                {
                    Destroy(readable);
                    FailPng("PNG bytes are empty.");
                    return;
                }

                string baseDir = Application.persistentDataPath;
                string qrDir = System.IO.Path.Combine(baseDir, localSaveFolderName);
                // CreateDirectory does nothing when the folder already exists, so this is safe to
                // repeat on every save.
                System.IO.Directory.CreateDirectory(qrDir);

                string fullPath = System.IO.Path.Combine(qrDir, safe);
                System.IO.File.WriteAllBytes(fullPath, bytes);

                if (debug) Debug.Log($"[{GetType().Name}] PNG saved: {fullPath}", this);

                if (revealInWindowsExplorer)
                    TryRevealInWindowsExplorer(fullPath);

                // Fires with the absolute path of the written file, after the optional Explorer
                // reveal.
                onPngSavedOrDownloaded?.Invoke(fullPath);

                Destroy(readable);
            }
            catch (Exception ex)
            {
                FailPng("Exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Logs only in debug mode, but always raises onPngSaveError with the message.
        /// </summary>
        private void FailPng(string msg)
        {
            if (debug) Debug.LogWarning($"[{GetType().Name}] PNG export failed: {msg}", this);
            onPngSaveError?.Invoke(msg);
        }

        /// <summary>
        /// Each character the platform forbids in file names becomes '_'; a blank name falls back
        /// to "qr_code.png".
        /// </summary>
        private static string SanitizeFileName(string name)
        {
            if (string.IsNullOrWhiteSpace(name)) return "qr_code.png";
            foreach (char c in System.IO.Path.GetInvalidFileNameChars()) name = name.Replace(c, '_');
            return name.Trim();
        }

        /// <summary>
        /// Works for any Texture, including non-readable ones, by blitting into a temporary ARGB32
        /// render target. Sizes are clamped to at least 2 pixels. The finally block restores the
        /// active render texture and releases the temporary one even if a step throws.
        /// </summary>
        private static Texture2D CopyToReadableTexture2D(Texture src)
        {
            if (src == null) return null;

            int w = Mathf.Max(2, src.width);
            int h = Mathf.Max(2, src.height);

            var rt = RenderTexture.GetTemporary(w, h, 0, RenderTextureFormat.ARGB32);
            var prevRT = RenderTexture.active;

            try
            {
                Graphics.Blit(src, rt);

                RenderTexture.active = rt;
                var readable = new Texture2D(w, h, TextureFormat.RGBA32, false, false);
                readable.ReadPixels(new Rect(0, 0, w, h), 0, 0);
                readable.Apply(updateMipmaps: false, makeNoLongerReadable: false);

                return readable;
            }
            finally
            {
                RenderTexture.active = prevRT;
                RenderTexture.ReleaseTemporary(rt);
            }
        }

        /// <summary>
        /// Starts Explorer with /select so the new file is highlighted. Forward slashes are turned
        /// into backslashes for the path argument. Any failure is swallowed so a missing Explorer
        /// never turns a completed save into an error.
        /// </summary>
        private static void TryRevealInWindowsExplorer(string fullPath)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(fullPath)) return;

                var psi = new System.Diagnostics.ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = "/select,\"" + fullPath.Replace("/", "\\") + "\"",
                    UseShellExecute = true
                };
                System.Diagnostics.Process.Start(psi);
            }
            catch { /* ignore */ }
        }

        #endregion

        #region inspector PNG menu API (optional)
        /// <summary>
        /// Read-only accessors for the current URLs and renderer mode.
        /// </summary>
        public string GetFinalUrl() => finalUrl;
        public string GetBaseUrl() => baseUrl;
        public QrRendererMode GetRendererMode() => rendererMode;

        #endregion
    }
}

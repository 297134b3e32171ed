/*
 * Receives a photo as a base64 string through OnPhotoCaptured, decodes it into a reused Texture2D,
 * wraps it in a Sprite shown on snapshotImage and raises the snapshot events. The latest texture,
 * sprite and base64 string sit in private fields shared by Confirm, RotateSnapshot90CW and the
 * getters. RotateSnapshot90CW replaces all three with rotated versions so they keep describing the
 * same picture. Confirm reports whichever of the stored sprite and string exist. The setup and
 * pick methods here only log, and TakeOrRetake only logs a warning.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;


namespace TALLELIX.Api.PhotoWebGL
{
    [AddComponentMenu("TALLELIX/WebGL Photo (One-Button + Confirm)")]
    public class Mn_WebGLPhoto : MonoBehaviour
    {
        [Header("Target UI (obbligatorio)")]
        [Tooltip("Dove proiettare la foto scattata (Sprite).")]
        public Image snapshotImage;

        [Header("Preferenze fotocamera")]
        [Tooltip("Su mobile, prova a usare la camera posteriore.")]
        public bool preferBackCamera = true;
        [Tooltip("Risoluzione desiderata (il browser può adattarla).")]
        public int idealWidth = 1280;
        public int idealHeight = 720;

        [Header("Eventi scatto (come prima)")]
        public UnityEvent<Texture2D> OnSnapshotTexture;
        public UnityEvent<string> OnSnapshotBase64;
        public UnityEvent<string> OnError;

        [Header("Eventi conferma (NUOVI)")]
        public UnityEvent<Sprite> OnConfirmSprite;
        public UnityEvent<string> OnConfirmBase64;

        // Ultima foto (ruotata) mantenuta per “Conferma”
        private Texture2D _lastTexture;
        /// <summary>
        /// Stays null when snapshotImage is unassigned, because OnPhotoCaptured builds a sprite
        /// only when there is an Image to show it on.
        /// </summary>
        private Sprite _lastSprite;
        private string _lastBase64;

        // === Stub in Editor/Standalone ===
        private static void PhotoBridge_Setup(string r, int p, int w, int h)
        {
            Debug.Log("[Mn_WebGLPhoto][Stub] Setup");
        }

        private static void PhotoBridge_PickImage()
        {
            // Nessuna immagine in Editor: lasciamo che sia l'utente a decidere quando usare il pulsante.
            Debug.Log("[Mn_WebGLPhoto][Stub] PickImage");
        }
        /// <summary>
        /// Setting preserveAspect here keeps the target Image from stretching the photo before any
        /// capture has happened.
        /// </summary>
        void Awake()
        {
            // Assicura aspect corretto
            if (snapshotImage != null)
            {
                snapshotImage.preserveAspect = true;
            }
        }

        // ========= PUBLIC: mappa su UX a 2 bottoni =========
        // 1) Bottone unico "Fai foto" / "Ripeti"
        public void TakeOrRetake()
        {
            
            Debug.LogWarning("[Mn_WebGLPhoto] La camera funziona in build WebGL (HTTPS). In Editor vedi solo questo messaggio.");
        }

        // 2) Bottone "Conferma"
        public void Confirm()
        {
            // Preferisci Sprite se disponibile, altrimenti Base64 se già allineati
            bool confirmed = false;

            // The two checks are independent, so after a normal capture both OnConfirmSprite and
            // OnConfirmBase64 fire.
            if (_lastSprite != null)
            {
                confirmed = true;
                OnConfirmSprite?.Invoke(_lastSprite);
            }

            if (!string.IsNullOrEmpty(_lastBase64))
            {
                confirmed = true;
                OnConfirmBase64?.Invoke(_lastBase64);
            }

            // OnError is raised only when there is neither a sprite nor a base64 string.
            if (!confirmed)
            {
                OnError?.Invoke("Nessuna foto da confermare.");
            }
        }
        // ========= Callback da JS =========
        public void OnPhotoCaptured(string base64)
        {
            try
            {
                // The string is stored before decoding, so if decoding fails it already holds the
                // new value while the texture and sprite still hold the previous photo.
                _lastBase64 = base64;

                var bytes = Convert.FromBase64String(base64);
                // One texture is reused across captures; LoadImage resizes it to the decoded
                // image, so the 2x2 starting size never shows.
                if (_lastTexture == null)
                {
                    _lastTexture = new Texture2D(2, 2, TextureFormat.RGBA32, false, false);
                }

                // Passing false keeps the pixels readable on the CPU, which RotateTexture90CW
                // needs for GetPixels32 and EncodeToPNG.
                if (!_lastTexture.LoadImage(bytes, false))
                {
                    throw new Exception("LoadImage fallita");
                }

                // Aggiorna UI
                if (snapshotImage != null)
                {
                    if (_lastSprite != null)
                    {
                        // Only the previous sprite is destroyed; its texture is the same reused
                        // object and stays alive.
                        Destroy(_lastSprite);
                    }
                    // The rect spans the whole texture with a centred pivot at 100 pixels per
                    // unit, so a 1280x720 photo becomes a 1280x720 sprite.
                    _lastSprite = Sprite.Create(
                        _lastTexture,
                        new Rect(0, 0, _lastTexture.width, _lastTexture.height),
                        new Vector2(0.5f, 0.5f),
                        100f);
                    snapshotImage.sprite = _lastSprite;
                    snapshotImage.preserveAspect = true;
                }
                // Eventi “di scatto”
                OnSnapshotTexture?.Invoke(_lastTexture);
                OnSnapshotBase64?.Invoke(base64);
            }
            catch (Exception ex)
            {
                // Invalid base64 and a failed LoadImage both land here, and no snapshot events are
                // raised for that capture.
                OnError?.Invoke("Errore decodifica foto: " + ex.Message);
            }
        }
        public void OnPhotoError(string message)
        {
            OnError?.Invoke(message);
        }

        // ===== Utility pubbliche extra =====
        public Texture2D GetLastTexture() => _lastTexture;
        /// <summary>
        /// These return the stored objects themselves, so a later capture or rotation can destroy
        /// the sprite or texture a caller is holding.
        /// </summary>
        public Sprite GetLastSprite() => _lastSprite;
        public string GetLastBase64() => _lastBase64;

        /// <summary>
        /// Only the displayed image is cleared; the stored photo remains, so Confirm still reports
        /// it afterwards.
        /// </summary>
        public void ClearSnapshot()
        {
            if (snapshotImage) snapshotImage.sprite = null;
        }

        public void RotateSnapshot90CW()
        {
            if (_lastTexture == null)
            {
                OnError?.Invoke("Nessuna foto da ruotare.");
                return;
            }

            // Crea texture ruotata
            Texture2D rotated = RotateTexture90CW(_lastTexture);

            // Libera la precedente (non la Sprite UI perché la ricreiamo)
            Texture2D oldTex = _lastTexture;
            Sprite oldSprite = _lastSprite;

            _lastTexture = rotated;

            // Aggiorna lo Sprite
            if (_lastSprite != null)
            {
                Destroy(_lastSprite);
            }

            _lastSprite = Sprite.Create(
                rotated,
                new Rect(0, 0, rotated.width, rotated.height),
                new Vector2(0.5f, 0.5f),
                100f
            );

            if (snapshotImage)
            {
                snapshotImage.sprite = _lastSprite;
                snapshotImage.preserveAspect = true;
            }

            // Ricodifica base64 (PNG) per coerenza
            try
            {
                // The string becomes PNG whatever format arrived from the browser; if encoding
                // throws, it keeps the pre-rotation string while the texture is already rotated.
                var bytes = rotated.EncodeToPNG();
                _lastBase64 = Convert.ToBase64String(bytes);
                // Notifica eventi di update (stessi del callback JS)
                OnSnapshotTexture?.Invoke(rotated);
                OnSnapshotBase64?.Invoke(_lastBase64);
            }
            catch (Exception e)
            {
                OnError?.Invoke("Errore Encode PNG: " + e.Message);
            }

            // Cleanup
            if (oldSprite != null) Destroy(oldSprite);
            if (oldTex != null && oldTex != rotated) Destroy(oldTex);
        }

        private static Texture2D RotateTexture90CW(Texture2D src)
        {
            int w = src.width;
            // Width and height swap, so a 1280x720 photo becomes 720x1280.
            int h = src.height;

            Color32[] srcPixels = src.GetPixels32();
            Color32[] dstPixels = new Color32[srcPixels.Length];

            // Nuova dimensione: (w x h) -> (h x w)
            int newW = h;
            int newH = w;

            // Copia pixel con mapping: (x, y) -> (y, w-1 - x)
            for (int y = 0; y < h; y++)
            {
                int rowSrc = y * w;
                for (int x = 0; x < w; x++)
                {
                    // Row y of the source becomes column y of the result, so for w=4, h=3 the
                    // source pixel (x=1, y=0) lands at (0, 2); pixel rows start at the bottom, as
                    // GetPixels32 returns them.
                    int newX = y;
                    int newY = (w - 1) - x;
                    // Destination rows are newW wide; for w=4, h=3, newW is 3, so source pixel (1,
                    // 0) at index 1 goes to index 2*3+0 = 6.
                    int dstIndex = newY * newW + newX;
                    dstPixels[dstIndex] = srcPixels[rowSrc + x];
                }
            }

            var dst = new Texture2D(newW, newH, TextureFormat.RGBA32, false, false);
            dst.wrapMode = src.wrapMode;
            dst.filterMode = src.filterMode;
            dst.name = src.name + "_rotCW";
            dst.SetPixels32(dstPixels);
            // Uploading without making the texture non-readable keeps it readable, so the rotation
            // can be repeated on its own result.
            dst.Apply(false, false);
            return dst;
        }
    }
}

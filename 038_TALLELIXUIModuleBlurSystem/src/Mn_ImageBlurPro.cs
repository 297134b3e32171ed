/*
 * Swaps the material of a UI Graphic, or failing that a SpriteRenderer, on the same GameObject for
 * a private material built from a blur shader. It then feeds the public blur settings into that
 * material as shader floats, a direction vector and one keyword per blur type. OnEnable and
 * OnValidate detect the target and apply, then do a full write. LateUpdate rewrites the values
 * only when a setting differs from the last written snapshot. OnDisable and OnDestroy put the
 * original material back and destroy the private one, so enable and disable cycles do not
 * accumulate materials.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TALLELIX.UIModule.BlurSystem
{
    public enum BlurType { Gaussian, Box, Kawase, Directional }

    [ExecuteAlways]
    [DisallowMultipleComponent]
    public class Mn_ImageBlurPro : MonoBehaviour
    {
        [Header("Mode")]
        public BlurType blurType = BlurType.Gaussian;

        [Header("Shader (assegna via Inspector)")]
        [SerializeField] private Shader universalShader;

        [Header("Strength & Quality")]
        [Range(0f, 48f)]
        [Tooltip("Raggio in texel (molto alto consentito).")]
        public float radius = 12f;

        [Range(1, 8)]
        [Tooltip("Quante volte ripetere il blur; aumenta molto l'intensità.")]
        public int iterations = 3;

        [Range(0.5f, 4f)]
        [Tooltip("Scala dei campioni: >1 aumenta la distanza tra tap (più forte ma più granuloso).")]
        public float sampleScale = 1f;

        [Header("Directional")]
        [Range(0f, 180f)]
        [Tooltip("Usato solo se BlurType = Directional (gradi).")]
        public float angleDeg = 0f;

        [Header("Alpha")]
        public bool preserveAlpha = true;

        [Header("Auto-Assign")]
        public bool autoApply = true;

        /* Internals */
        private Graphic _uiGraphic;
        private SpriteRenderer _spriteRenderer;
        /// <summary>
        /// Material created by Apply and owned by this component; null whenever nothing is applied,
        /// which makes every shader write a no-op.
        /// </summary>
        private Material _runtimeMat;
        /// <summary>
        /// Materials captured at Apply so Restore can put back exactly what was there before, even
        /// if that was null.
        /// </summary>
        private Material _originalUIMat;
        private Material _originalSpriteMat;
        /// <summary>
        /// Guards Apply against running twice, which would capture the blur material itself as the
        /// "original".
        /// </summary>
        private bool _applied;

        private static readonly int ID_Radius        = Shader.PropertyToID("_Radius");
        private static readonly int ID_Iterations    = Shader.PropertyToID("_Iterations");
        private static readonly int ID_SampleScale   = Shader.PropertyToID("_SampleScale");
        private static readonly int ID_PreserveAlpha = Shader.PropertyToID("_PreserveAlpha");
        private static readonly int ID_Dir           = Shader.PropertyToID("_Dir");

        // Stamp per capire quando ri-sincronizzare SOLO se necessario
        private float _radiusPrev, _sampleScalePrev, _angleDegPrev;
        private int _iterationsPrev;
        private bool _preserveAlphaPrev;
        private BlurType _typePrev;

        /* ---------------- Unity ---------------- */
        private void Reset()
        {
            DetectTargets();
        }

        private void OnEnable()
        {
            // Targets must be found before Apply, because Apply chooses its branch from these
            // cached references.
            DetectTargets();
            if (autoApply) Apply();
            // primo sync
            ForceUpdateParams();
        }

        private void OnDisable()
        {
            Restore();
        }

        private void OnDestroy()
        {
            Restore();
        }

        private void OnValidate()
        {
            // OnValidate also fires on disabled or inactive objects; skipping them stops an
            // inspector edit from creating a material that OnDisable would never clean up.
            if (!isActiveAndEnabled) return;
            DetectTargets();
            if (autoApply && !_applied) Apply();
            // forza aggiornamento per vedere subito le modifiche in previsualizzazione
            ForceUpdateParams();
        }

        // Ottimizzazione LateUpdate: aggiorna solo se i parametri sono cambiati
        private void LateUpdate()
        {
            UpdateParamsIfChanged();
            // Runs every frame whether or not a value changed, so the UI mesh is rebuilt with the
            // current material.
            MarkUIMaterialDirty();
        }

        /* ---------------- Detect ---------------- */
        private void DetectTargets()
        {
            // Only looks up a reference that is still null, so repeated calls from Reset, OnEnable
            // and OnValidate are cheap.
            if (_uiGraphic == null)      _uiGraphic      = GetComponent<Graphic>();
            if (_spriteRenderer == null) _spriteRenderer = GetComponent<SpriteRenderer>();
        }

        /* ---------------- Apply ---------------- */
        [ContextMenu("Apply")]
        public void Apply()
        {
            if (_applied) return;

            // An inspector-assigned shader wins; the name lookup is only a fallback and fails if
            // the shader is not in the build.
            var shader = universalShader != null
                ? universalShader
                : Shader.Find("TALLELIX/Effects/UniversalBlurPro");

            if (shader == null)
            {
                Debug.LogError("[Mn_ImageBlurPro] Shader universale mancante.");
                return;
            }

            // A Graphic takes priority. If the object has both a Graphic and a SpriteRenderer,
            // only the Graphic gets the blur.
            if (_uiGraphic != null)
            {
                // The UI path uses the Graphic's material property, while the sprite path below
                // swaps sharedMaterial so no per-renderer copy is created.
                _originalUIMat = _uiGraphic.material;
                _runtimeMat    = new Material(shader) { hideFlags = HideFlags.HideAndDontSave };
                _uiGraphic.material = _runtimeMat;
                _applied = true;

                // Primo “timbro” così il controllo di cambi parte allineato
                ForceUpdateParams();
                return;
            }

            if (_spriteRenderer != null)
            {
                _originalSpriteMat = _spriteRenderer.sharedMaterial;
                _runtimeMat        = new Material(shader) { hideFlags = HideFlags.HideAndDontSave };
                _spriteRenderer.sharedMaterial = _runtimeMat;
                _applied = true;

                ForceUpdateParams();
                return;
            }

            Debug.LogWarning("[Mn_ImageBlurPro] Nessun componente compatibile trovato (serve Image/RawImage o SpriteRenderer).");
        }

        [ContextMenu("Restore")]
        public void Restore()
        {
            if (_applied)
            {
                // Restores only when Apply actually succeeded, so a failed Apply never overwrites
                // the renderer's material with null.
                if (_uiGraphic != null)      _uiGraphic.material      = _originalUIMat;
                if (_spriteRenderer != null) _spriteRenderer.sharedMaterial = _originalSpriteMat;
            }

            if (_runtimeMat != null)
            {
                // Destroy is deferred and allowed only in play mode; in the editor, under
                // ExecuteAlways, the material must go through DestroyImmediate.
                if (Application.isPlaying) Destroy(_runtimeMat);
                else DestroyImmediate(_runtimeMat);
            }

            _runtimeMat = null;
            _originalUIMat = _originalSpriteMat = null;
            // Resetting the flag lets a later OnEnable or Apply build a fresh material.
            _applied = false;
        }

        /* --------------- Parametri → Shader --------------- */

        private void SyncKeywords(bool force = false)
        {
            if (_runtimeMat == null) return;

            // Runs before StampParams, so _typePrev still holds the previously written type at
            // this point. Clearing all four keywords first guarantees exactly one variant is
            // active.
            if (force || _typePrev != blurType)
            {
                // Seleziona modello
                _runtimeMat.DisableKeyword("BLUR_GAUSSIAN");
                _runtimeMat.DisableKeyword("BLUR_BOX");
                _runtimeMat.DisableKeyword("BLUR_KAWASE");
                _runtimeMat.DisableKeyword("BLUR_DIRECTIONAL");

                switch (blurType)
                {
                    case BlurType.Gaussian:    _runtimeMat.EnableKeyword("BLUR_GAUSSIAN");    break;
                    case BlurType.Box:         _runtimeMat.EnableKeyword("BLUR_BOX");         break;
                    case BlurType.Kawase:      _runtimeMat.EnableKeyword("BLUR_KAWASE");      break;
                    case BlurType.Directional: _runtimeMat.EnableKeyword("BLUR_DIRECTIONAL"); break;
                }
            }
        }

        private bool ParamsChanged()
        {
            // Exact float comparison: any inspector nudge, however small, counts as a change and
            // triggers a full rewrite.
            return _radiusPrev != radius
                || _iterationsPrev != iterations
                || _sampleScalePrev != sampleScale
                || _preserveAlphaPrev != preserveAlpha
                || _angleDegPrev != angleDeg
                || _typePrev != blurType;
        }

        private void StampParams()
        {
            _radiusPrev  = radius;
            _iterationsPrev = iterations;
            _sampleScalePrev  = sampleScale;
            _preserveAlphaPrev = preserveAlpha;
            _angleDegPrev  = angleDeg;
            _typePrev = blurType;
        }

        // Primo sync “forte”: scrive tutto a prescindere
        private void ForceUpdateParams()
        {
            if (_runtimeMat == null) return;

            // Writes every value regardless of the snapshot, because the float snapshot fields
            // start at 0 and would otherwise look "unchanged" for zero settings.
            SyncKeywords(force: true);

            _runtimeMat.SetFloat(ID_Radius,        Mathf.Max(0f, radius));
            // Clamps repeat the inspector ranges for values set from code: radius never negative,
            // iterations 1 to 8, sampleScale at least 0.25.
            _runtimeMat.SetFloat(ID_Iterations,    Mathf.Clamp(iterations, 1, 8));
            _runtimeMat.SetFloat(ID_SampleScale,   Mathf.Max(0.25f, sampleScale));
            _runtimeMat.SetFloat(ID_PreserveAlpha, preserveAlpha ? 1f : 0f);

            // The angle becomes a unit vector; for example 0° gives (1, 0) and 90° gives roughly
            // (0, 1). The 0 to 180 range covers every axis, since a blur along an axis is
            // symmetric.
            float a = angleDeg * Mathf.Deg2Rad;
            _runtimeMat.SetVector(ID_Dir, new Vector2(Mathf.Cos(a), Mathf.Sin(a)));

            StampParams();
        }

        // Aggiorna solo se qualcosa è cambiato
        private void UpdateParamsIfChanged()
        {
            if (_runtimeMat == null) return;

            if (!ParamsChanged()) return;

            // Non-forced, so keywords are rewritten only when the blur type itself changed.
            SyncKeywords(force: false);

            _runtimeMat.SetFloat(ID_Radius,        Mathf.Max(0f, radius));
            _runtimeMat.SetFloat(ID_Iterations,    Mathf.Clamp(iterations, 1, 8));
            _runtimeMat.SetFloat(ID_SampleScale,   Mathf.Max(0.25f, sampleScale));
            _runtimeMat.SetFloat(ID_PreserveAlpha, preserveAlpha ? 1f : 0f);

            float a = angleDeg * Mathf.Deg2Rad;
            _runtimeMat.SetVector(ID_Dir, new Vector2(Mathf.Cos(a), Mathf.Sin(a)));

            StampParams();
        }

        /* ----- trigger repaint ----- */
        private void MarkUIMaterialDirty()
        {
            // SpriteRenderers need no such call; only UI graphics must be told to rebuild with the
            // material.
            if (_uiGraphic != null)
                _uiGraphic.SetMaterialDirty();
        }
    }
}

/*
 * Lets the user resize and move a UI RectTransform by rewriting its anchors as 0..1 fractions of
 * its parent's rect, with sizeDelta zeroed so the rect fills the anchor box exactly. Handle
 * components raise onMoveAnchor with their index and screen position. SetCanEdit subscribes
 * OnHandlerDrag to these events, and OnHandlerDrag converts the point to parent-local and then
 * percent coordinates, moves the edges that index names, clamps and un-flips them, and can enforce
 * a locked width/height ratio. Dragging the area itself goes through OnBeginDrag, which snapshots
 * the anchors and pointer, and then OnDrag, which shifts both anchors and pushes the box back
 * inside the parent. _parentBounds must be refreshed before any percent conversion, and
 * widthText/heightText are refreshed after each change.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace TALLELIX.UIModule.AreaHandlesSystem
{
    /// <summary>
    /// Gestisce il ridimensionamento di un RectTransform tramite maniglie:
    /// - 4 maniglie angolari (indici 0..3)
    /// - 4 maniglie laterali (indici 4..7)
    ///
    /// Questa classe è costruita per il flusso reale del sistema:
    /// ogni handle richiama OnHandlerDrag(byte handlerIndex, Vector2 screenPosition).
    /// 
    /// [OPZIONALE] Keep Aspect (Photoshop-like)
    /// - Se keepAspect = true, cattura il rapporto W/H corrente (se non già catturato o impostato).
    /// - Poi durante il drag forza sempre lo stesso rapporto, in base alla maniglia trascinata.
    /// - Off di default.
    /// 
    /// [OPZIONALE] keepAspect modificabile a runtime
    /// - Getter/Setter per cambiare il comportamento di aspect ratio mantenuto
    /// </summary>
    [DisallowMultipleComponent]
    [ExecuteAlways]
    public class Mn_ResizableArea : MonoBehaviour, IDragHandler, IBeginDragHandler
    {
        // Tooltip per chiarire il comportamento a runtime (attiva/disattiva mantenimento aspect ratio)
        [Tooltip("Se true, mantiene la proporzione durante resize (Shift Photoshop).")]
        [SerializeField] private bool keepAspect = false;

        /// <summary>
        /// Target whose anchors are rewritten; EnsureRefs fills it from this object when left
        /// empty.
        /// </summary>
        [Header("References")]
        [SerializeField] private RectTransform rectTransform;

        /// <summary>
        /// Indices are written by AssignHandleIndices and must match the cases 0..3 in
        /// OnHandlerDrag and ApplyKeepAspect.
        /// </summary>
        [Header("Corner Handles (Required)  [0]=LD [1]=RD [2]=LU [3]=RU")]
        [SerializeField] private Mn_AnchorHandles rectHandlesLD;
        [SerializeField] private Mn_AnchorHandles rectHandlesRD;
        [SerializeField] private Mn_AnchorHandles rectHandlesLU;
        [SerializeField] private Mn_AnchorHandles rectHandlesRU;

        /// <summary>
        /// Optional: every wiring method skips null handles, and WarnMissingHandlesIfAny only logs
        /// a warning when one is missing.
        /// </summary>
        [Header("Side Handles (Optional)  [4]=L [5]=R [6]=U [7]=D")]
        [SerializeField] private Mn_AnchorHandles rectHandleL;
        [SerializeField] private Mn_AnchorHandles rectHandleR;
        [SerializeField] private Mn_AnchorHandles rectHandleU;
        [SerializeField] private Mn_AnchorHandles rectHandleD;

        /// <summary>
        /// Rounded size strings rewritten by UpdateSizeTexts; they are serialized, so they show in
        /// the inspector.
        /// </summary>
        [Header("Read Only (auto-updated)")]
        [SerializeField] private string widthText;
        [SerializeField] private string heightText;

        /// <summary>
        /// autoEditable is applied through SetCanEdit in play mode, and SetCanEdit writes its
        /// argument back here. resizable gates only whole-area moves (OnBeginDrag/OnDrag), not
        /// handle drags.
        /// </summary>
        [Header("Settings")]
        [SerializeField] private bool autoEditable = true;
        [SerializeField] private bool resizable = true;

        /// <summary>
        /// The ratio is measured in anchor fractions (width fraction / height fraction), not
        /// pixels, because both capture and enforcement work on anchorMin/anchorMax.
        /// </summary>
        [Tooltip("Se > 0 usa questo aspect fisso (es. 1 = quadrato). Se <= 0 cattura dall'area attuale quando abiliti keepAspect.")]
        [SerializeField] private float lockedAspectRatio = -1f; // <=0 = auto-lock from current shape

        /// <summary>
        /// Its local space and rect define what 0 and 1 mean for every anchor computed here.
        /// </summary>
        private RectTransform _parentRectTransform;
        private Canvas _canvas;
        /// <summary>
        /// Left null for an overlay canvas, which is what ScreenPointToLocalPointInRectangle
        /// expects in that mode.
        /// </summary>
        private Camera _uiCamera;

        /// <summary>
        /// [0] = parent rect min and [1] = parent rect max, in parent local space; only x and y are
        /// used.
        /// </summary>
        private readonly Vector3[] _parentBounds = new Vector3[2];

        /// <summary>
        /// Snapshot taken at drag start; OnDrag offsets from these values rather than from the
        /// current anchors, so per-frame movements never pile up.
        /// </summary>
        private Vector2 _beginDragAnchorMin;
        private Vector2 _beginDragAnchorMax;
        private Vector2 _beginDragScreenPos;

        // Used only for keepAspect
        private bool _aspectCaptured;
        // True while lockedAspectRatio holds a ratio captured from the area, not one set by hand.
        private bool _aspectAutoCaptured;

        // =========================
        // Unity lifecycle
        // =========================

        private void Awake()
        {
            // Handles get their indices here, and again in OnEnable, so the index is correct
            // before any drag can arrive.
            EnsureRefs();
            ResolveCanvasCamera();
            AssignHandleIndices();
        }

        private void Start()
        {
            EnsureRefs();
            ResolveCanvasCamera();

            // Guarded so that, in edit mode under ExecuteAlways, handle objects are not toggled on
            // load.
            if (Application.isPlaying)
            {
                SetCanEdit(autoEditable);
            }

            // Parent bounds must be cached before any percent conversion, otherwise
            // LocalPositionToParentPercent reads zero bounds.
            RecalculateParentBoundsReference();

            // Runs after the bounds refresh, so an enabled keepAspect takes its ratio from the
            // starting anchors.
            if (keepAspect)
            {
                CaptureAspectIfNeeded();
            }

            UpdateSizeTexts();
        }

        /// <summary>
        /// On the first activation this runs before Start, so SetCanEdit can run twice; its
        /// detach-first step keeps a single subscription per handle.
        /// </summary>
        private void OnEnable()
        {
            EnsureRefs();
            ResolveCanvasCamera();
            AssignHandleIndices();

            if (Application.isPlaying)
            {
                SetCanEdit(autoEditable);
            }

            UpdateSizeTexts();
        }

        /// <summary>
        /// Unsubscribing means a disabled area ignores handle drags; OnEnable subscribes again
        /// through SetCanEdit.
        /// </summary>
        private void OnDisable()
        {
            if (!Application.isPlaying) return;
            DetachAllHandleListeners();
        }

        private void Update()
        {
            // UI-only: niente update per-frame forzato.
        }

        /// <summary>
        /// Keeps the size strings in step with changes that come from layout or parent resizing
        /// rather than from drags.
        /// </summary>
        private void OnRectTransformDimensionsChange()
        {
            UpdateSizeTexts();
        }

        // =========================
        // Public API
        // =========================

        public void SetCanEdit(bool canEdit)
        {
            // Handle objects are shown or hidden even in edit mode; only the event wiring is
            // limited to play mode.
            autoEditable = canEdit;
            SetHandlesActive(canEdit);

            if (!Application.isPlaying) return;

            // Adding a delegate twice would run OnHandlerDrag twice per drag. Removing an absent
            // one does nothing, so detaching first makes repeated calls safe to stack.
            DetachAllHandleListeners();
            if (!canEdit) return;

            AttachHandleListener(rectHandlesLD);
            AttachHandleListener(rectHandlesRD);
            AttachHandleListener(rectHandlesLU);
            AttachHandleListener(rectHandlesRU);

            AttachHandleListener(rectHandleL);
            AttachHandleListener(rectHandleR);
            AttachHandleListener(rectHandleU);
            AttachHandleListener(rectHandleD);

            WarnMissingHandlesIfAny();
        }

        /// <summary>
        /// [OPZIONALE] Keep aspect on/off (Photoshop-like).
        /// </summary>
        public bool GetKeepAspect() => keepAspect;

        /// <summary>
        /// [OPZIONALE] Keep aspect on/off with optional runtime capture.
        /// [OPZIONALE] Se il valore cambia e true -> cattura l'aspect corrente dall'area attuale.
        /// </summary>
        public void SetKeepAspect(bool value)
        {
            // An unchanged value returns early, so turning keepAspect on again while it is already
            // on does not re-measure the ratio.
            if (keepAspect == value) return;

            keepAspect = value;
            if (keepAspect)
            {
                CaptureAspectIfNeeded();
            }
            else
            {
                // Clearing the flag forces a fresh decision on the next enable. A manually set
                // positive ratio survives and is reused, while an auto-captured one is reset so
                // the area's shape at that moment is measured.
                _aspectCaptured = false;
                if (_aspectAutoCaptured) // nessun aspect manuale impostato
                {
                    _aspectAutoCaptured = false;
                    // Resetta lockedAspectRatio a -1 per rilanciare l'auto-lock alla prossima cattura
                    lockedAspectRatio = -1f;
                }
            }
            UpdateSizeTexts();
        }

        /// <summary>
        /// [OPZIONALE] Imposta manualmente l'aspect ratio da mantenere.
        /// </summary>
        public void SetLockedAspectRatio(float aspect)
        {
            // Only a positive value counts as captured. Zero or a negative value makes the next
            // CaptureAspectIfNeeded measure the area instead. Nothing moves until the next handle
            // drag.
            lockedAspectRatio = aspect;
            _aspectAutoCaptured = false;
            _aspectCaptured = aspect > 0f;
        }

        public string GetWidthText() => widthText;
        public string GetHeightText() => heightText;

        // =========================
        // Handle wiring
        // =========================

        private void AssignHandleIndices()
        {
            // The index is what OnHandlerDrag switches on: 0..3 move two edges (a corner), 4..7
            // move one edge (a side).
            if (rectHandlesLD != null) rectHandlesLD.SetCornerIndex(0);
            if (rectHandlesRD != null) rectHandlesRD.SetCornerIndex(1);
            if (rectHandlesLU != null) rectHandlesLU.SetCornerIndex(2);
            if (rectHandlesRU != null) rectHandlesRU.SetCornerIndex(3);

            if (rectHandleL != null) rectHandleL.SetCornerIndex(4);
            if (rectHandleR != null) rectHandleR.SetCornerIndex(5);
            if (rectHandleU != null) rectHandleU.SetCornerIndex(6);
            if (rectHandleD != null) rectHandleD.SetCornerIndex(7);
        }

        /// <summary>
        /// Each enabled handle's drag event is routed into OnHandlerDrag with that handle's index.
        /// </summary>
        private void AttachHandleListener(Mn_AnchorHandles handle)
        {
            if (handle == null) return;
            handle.onMoveAnchor += OnHandlerDrag;
        }

        private void DetachHandleListener(Mn_AnchorHandles handle)
        {
            if (handle == null) return;
            handle.onMoveAnchor -= OnHandlerDrag;
        }

        private void DetachAllHandleListeners()
        {
            DetachHandleListener(rectHandlesLD);
            DetachHandleListener(rectHandlesRD);
            DetachHandleListener(rectHandlesLU);
            DetachHandleListener(rectHandlesRU);

            DetachHandleListener(rectHandleL);
            DetachHandleListener(rectHandleR);
            DetachHandleListener(rectHandleU);
            DetachHandleListener(rectHandleD);
        }

        /// <summary>
        /// Hiding the handle GameObjects also stops them receiving pointer events.
        /// </summary>
        private void SetHandlesActive(bool active)
        {
            if (rectHandlesLD != null) rectHandlesLD.gameObject.SetActive(active);
            if (rectHandlesRD != null) rectHandlesRD.gameObject.SetActive(active);
            if (rectHandlesLU != null) rectHandlesLU.gameObject.SetActive(active);
            if (rectHandlesRU != null) rectHandlesRU.gameObject.SetActive(active);

            if (rectHandleL != null) rectHandleL.gameObject.SetActive(active);
            if (rectHandleR != null) rectHandleR.gameObject.SetActive(active);
            if (rectHandleU != null) rectHandleU.gameObject.SetActive(active);
            if (rectHandleD != null) rectHandleD.gameObject.SetActive(active);
        }

        /// <summary>
        /// Missing handles only produce warnings; the rest of the wiring keeps working with
        /// whichever handles exist.
        /// </summary>
        private void WarnMissingHandlesIfAny()
        {
            if (rectHandlesLD == null || rectHandlesRD == null || rectHandlesLU == null || rectHandlesRU == null)
            {
                Debug.LogWarning("[Mn_ResizableArea] Missing corner handle reference(s) => corner resize may not work.", this);
            }

            if (rectHandleL == null || rectHandleR == null || rectHandleU == null || rectHandleD == null)
            {
                Debug.LogWarning("[Mn_ResizableArea] Missing side handle reference(s) => side resize may not work.", this);
            }
        }

        // =========================
        // Main resize core
        // =========================

        private void OnHandlerDrag(byte handleIndex, Vector2 screenPosition)
        {
            // Pipeline: screen point → parent-local point → 0..1 fraction → replace the edges
            // named by the index → clamp/un-flip → optional aspect fit → write anchors.
            if (rectTransform == null || _parentRectTransform == null) return;

            // Refreshed on every drag so a parent that changed size since the last drag still maps
            // correctly.
            RecalculateParentBoundsReference();

            Vector2 anchorMin = rectTransform.anchorMin;
            Vector2 anchorMax = rectTransform.anchorMax;

            // Example: for a parent rect from x=-400 to 400 and a pointer at local x=200,
            // InverseLerp gives 0.75, which becomes the new edge fraction.
            Vector2 localPos = TranslatePositionToRect(screenPosition);
            Vector2 anchorPos = LocalPositionToParentPercent(localPos);

            // Corners set one x edge and one y edge, and sides set a single edge. An index outside
            // 0..7 returns before anything is written.
            switch (handleIndex)
            {
                case 0: // LD
                    anchorMin.x = anchorPos.x;
                    anchorMin.y = anchorPos.y;
                    break;

                case 1: // RD
                    anchorMax.x = anchorPos.x;
                    anchorMin.y = anchorPos.y;
                    break;

                case 2: // LU
                    anchorMin.x = anchorPos.x;
                    anchorMax.y = anchorPos.y;
                    break;

                case 3: // RU
                    anchorMax.x = anchorPos.x;
                    anchorMax.y = anchorPos.y;
                    break;

                case 4: // L
                    anchorMin.x = anchorPos.x;
                    break;

                case 5: // R
                    anchorMax.x = anchorPos.x;
                    break;

                case 6: // U
                    anchorMax.y = anchorPos.y;
                    break;

                case 7: // D
                    anchorMin.y = anchorPos.y;
                    break;

                default:
                    return;
            }

            // Swapping keeps min <= max when a handle is dragged past the opposite edge. Example:
            // after an LD drag, anchorMin.x=0.8 and anchorMax.x=0.6 become 0.6 and 0.8.
            ClampAndFixInversion(ref anchorMin, ref anchorMax);

            // keepAspect applied only if enabled
            if (keepAspect)
            {
                // Capturing here covers keepAspect switched on in the inspector after Start. The
                // second clamp is needed because the aspect fit can push edges outside 0..1.
                CaptureAspectIfNeeded();
                ApplyKeepAspect(ref anchorMin, ref anchorMax, handleIndex);
                ClampAndFixInversion(ref anchorMin, ref anchorMax);
            }

            // The anchor box now defines the rect; the sizeDelta reset below removes any pixel
            // offset so the rect matches it exactly.
            rectTransform.anchorMin = anchorMin;
            rectTransform.anchorMax = anchorMax;

            // Azzeramento sizeDelta dopo modifica anchor
            rectTransform.sizeDelta = Vector2.zero;

            UpdateSizeTexts();
        }

        /// <summary>
        /// Clampa i valori ancoraggio tra 0 e 1 prima di modificare l'ancore,
        /// inoltre corregge l'inversione per evitare che il rettangolo "si ribalti".
        /// </summary>
        private void ClampAndFixInversion(ref Vector2 anchorMin, ref Vector2 anchorMax)
        {
            // Keeps every anchor within the parent's 0..1 range.
            anchorMin.x = Mathf.Clamp01(anchorMin.x);
            anchorMin.y = Mathf.Clamp01(anchorMin.y);
            anchorMax.x = Mathf.Clamp01(anchorMax.x);
            anchorMax.y = Mathf.Clamp01(anchorMax.y);

            // A swap on each axis independently, so flipping horizontally does not disturb the y
            // edges.
            if (anchorMin.x > anchorMax.x)
            {
                (anchorMin.x, anchorMax.x) = (anchorMax.x, anchorMin.x);
            }

            if (anchorMin.y > anchorMax.y)
            {
                (anchorMin.y, anchorMax.y) = (anchorMax.y, anchorMin.y);
            }
        }

        // =========================
        // Keep Aspect (Photoshop-like)
        // =========================

        private void CaptureAspectIfNeeded()
        {
            // Captures at most once until SetKeepAspect(false) or SetLockedAspectRatio clears the
            // flag.
            if (_aspectCaptured) return;

            // A positive ratio, set by hand or in the inspector, is kept as is.
            if (lockedAspectRatio > 0f)
            {
                _aspectCaptured = true;
                return;
            }

            // Cattura dal bounding normalizzato corrente dell'area.
            Vector2 size = rectTransform.anchorMax - rectTransform.anchorMin;
            // The floor prevents a division by zero on a degenerate box. Example: x from 0.1 to
            // 0.5 and y from 0.2 to 0.4 give 0.4 / 0.2 = 2.
            float w = Mathf.Max(0.000001f, size.x);
            float h = Mathf.Max(0.000001f, size.y);

            lockedAspectRatio = w / h;
            // Both sizes are floored above zero, so the ratio is positive and this marks it
            // captured. It is also flagged as automatic so that disabling keepAspect can discard
            // it.
            _aspectCaptured = lockedAspectRatio > 0f;
            _aspectAutoCaptured = _aspectCaptured;
        }

        private void ApplyKeepAspect(ref Vector2 anchorMin, ref Vector2 anchorMax, byte handleIndex)
        {
            // With no positive ratio, the anchors pass through unchanged.
            float targetAspect = lockedAspectRatio;
            if (targetAspect <= 0.000001f) return;

            switch (handleIndex)
            {
                // Each corner case keeps the opposite corner fixed, fits the dragged corner to the
                // ratio, and writes it back into the same anchor components it was read from.
                case 0: // LD -> fisso RU
                    {
                        Vector2 fixedCorner = new Vector2(anchorMax.x, anchorMax.y);
                        Vector2 movedCorner = new Vector2(anchorMin.x, anchorMin.y);
                        movedCorner = AdjustCornerToAspect(fixedCorner, movedCorner, targetAspect);
                        anchorMin = movedCorner;
                        break;
                    }
                case 1: // RD -> fisso LU
                    {
                        Vector2 fixedCorner = new Vector2(anchorMin.x, anchorMax.y);
                        Vector2 movedCorner = new Vector2(anchorMax.x, anchorMin.y);
                        movedCorner = AdjustCornerToAspect(fixedCorner, movedCorner, targetAspect);
                        anchorMax.x = movedCorner.x;
                        anchorMin.y = movedCorner.y;
                        break;
                    }
                case 2: // LU -> fisso RD
                    {
                        Vector2 fixedCorner = new Vector2(anchorMax.x, anchorMin.y);
                        Vector2 movedCorner = new Vector2(anchorMin.x, anchorMax.y);
                        movedCorner = AdjustCornerToAspect(fixedCorner, movedCorner, targetAspect);
                        anchorMin.x = movedCorner.x;
                        anchorMax.y = movedCorner.y;
                        break;
                    }
                case 3: // RU -> fisso LD
                    {
                        Vector2 fixedCorner = new Vector2(anchorMin.x, anchorMin.y);
                        Vector2 movedCorner = new Vector2(anchorMax.x, anchorMax.y);
                        movedCorner = AdjustCornerToAspect(fixedCorner, movedCorner, targetAspect);
                        anchorMax = movedCorner;
                        break;
                    }
                // Side handles keep the width and recompute the height around the vertical centre.
                // Example: width 0.4 and ratio 2 give height 0.2, so a centre of 0.5 becomes y
                // from 0.4 to 0.6.
                case 4: // L -> mantiene W semplice: adegua H sul centro
                case 5: // R -> idem
                    {
                        Vector2 center = (anchorMin + anchorMax) * 0.5f;
                        float currW = Mathf.Max(0.000001f, anchorMax.x - anchorMin.x);
                        float targetH = currW / targetAspect;

                        anchorMin.y = center.y - targetH * 0.5f;
                        anchorMax.y = center.y + targetH * 0.5f;
                        break;
                    }
                // Top/bottom handles keep the height and recompute the width around the horizontal
                // centre. Example: height 0.3 and ratio 2 give width 0.6.
                case 6: // U -> mantiene H semplice: adegua W sul centro
                case 7: // D -> idem
                    {
                        Vector2 center = (anchorMin + anchorMax) * 0.5f;
                        float currH = Mathf.Max(0.000001f, anchorMax.y - anchorMin.y);
                        float targetW = currH * targetAspect;

                        anchorMin.x = center.x - targetW * 0.5f;
                        anchorMax.x = center.x + targetW * 0.5f;
                        break;
                    }
            }
        }

        /// <summary>
        /// Restituisce un corner "moved" corretto su target aspect mantenendo fixed.
        /// Il mantenimento aspect non flippa il rettangolo.
        /// </summary>
        private Vector2 AdjustCornerToAspect(Vector2 fixedCorner, Vector2 movedCorner, float aspect)
        {
            // The offset from the fixed corner to the dragged corner is the box the fit must stay
            // within.
            float dx = movedCorner.x - fixedCorner.x;
            float dy = movedCorner.y - fixedCorner.y;

            // A zero offset is treated as positive so that Sign never returns 0.
            float signX = Mathf.Sign(dx == 0f ? 1f : dx);
            float signY = Mathf.Sign(dy == 0f ? 1f : dy);

            float absX = Mathf.Abs(dx);
            float absY = Mathf.Abs(dy);

            // Dragging onto the fixed corner leaves the point as it is.
            if (absX < 0.000001f && absY < 0.000001f)
                return movedCorner;

            // Only the axis that is too long is shortened, so neither axis ever grows. Example:
            // fixed (0.2, 0.2), dragged (0.8, 0.5) and ratio 1: 0.6/0.3 = 2 > 1, so absX becomes
            // 0.3, giving (0.5, 0.5). When dy is 0, the width is cut to 0 as well.
            if ((absX / Mathf.Max(0.000001f, absY)) > aspect)
            {
                absX = absY * aspect;
            }
            else
            {
                absY = absX / aspect;
            }

            // The signs keep the fitted corner on the dragged side of the fixed corner, so the
            // rectangle never flips.
            return new Vector2(fixedCorner.x + absX * signX,
                               fixedCorner.y + absY * signY);
        }

        // =========================
        // Optional: direct Begin/Drag move on RectTransform itself
        // =========================

        public void OnBeginDrag(PointerEventData eventData)
        {
            // The start anchors and pointer are recorded only when whole-area moving is allowed.
            if (!resizable) return;
            if (rectTransform == null) return;

            _beginDragAnchorMin = rectTransform.anchorMin;
            _beginDragAnchorMax = rectTransform.anchorMax;
            _beginDragScreenPos = eventData.position;
        }

        /// <summary>
        /// Moves the whole area without resizing it, by adding the same percent delta to both
        /// anchors.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (!resizable) return;
            if (rectTransform == null || _parentRectTransform == null) return;

            RecalculateParentBoundsReference();

            // Both points go through the current camera and bounds on each drag. Example: begin
            // 0.3, current 0.45, delta 0.15, so x anchors of 0.1..0.5 become 0.25..0.65.
            Vector2 localBegin = TranslatePositionToRect(_beginDragScreenPos);
            Vector2 localCurrent = TranslatePositionToRect(eventData.position);

            Vector2 beginPercent = LocalPositionToParentPercent(localBegin);
            Vector2 currentPercent = LocalPositionToParentPercent(localCurrent);
            Vector2 delta = currentPercent - beginPercent;

            Vector2 anchorMin = _beginDragAnchorMin + delta;
            Vector2 anchorMax = _beginDragAnchorMax + delta;

            // Pushes the box back inside the parent without changing its size.
            CalculateAnchorCorrection(ref anchorMin, ref anchorMax);

            rectTransform.anchorMin = anchorMin;
            rectTransform.anchorMax = anchorMax;
            rectTransform.sizeDelta = Vector2.zero;

            UpdateSizeTexts();
        }

        /// <summary>
        /// Corregge le coordinate di ancoraggio per rimanere dentro il padre.
        /// </summary>
        private void CalculateAnchorCorrection(ref Vector2 anchorMin, ref Vector2 anchorMax)
        {
            // Example: anchorMin.x=-0.1 and anchorMax.x=0.3 give left.x=0.1, so the box becomes
            // 0..0.4 with its width kept.
            Vector2 left = Vector2.zero;
            Vector2 right = Vector2.zero;

            if (anchorMin.x < 0f) left.x = -anchorMin.x;
            if (anchorMin.y < 0f) left.y = -anchorMin.y;
            if (anchorMax.x > 1f) right.x = anchorMax.x - 1f;
            if (anchorMax.y > 1f) right.y = anchorMax.y - 1f;

            anchorMin += left;
            anchorMax += left;
            anchorMin -= right;
            anchorMax -= right;
        }

        // =========================
        // References / caching
        // =========================

        private void EnsureRefs()
        {
            // The parent fallback uses GetComponentInParent, which checks this object itself
            // first.
            if (rectTransform == null)
                rectTransform = GetComponent<RectTransform>();

            if (_parentRectTransform == null)
            {
                _parentRectTransform = transform.parent as RectTransform;
                if (_parentRectTransform == null)
                    _parentRectTransform = GetComponentInParent<RectTransform>();
            }
        }

        private void ResolveCanvasCamera()
        {
            // The nearest Canvas decides the camera: a non-overlay canvas uses its worldCamera, or
            // Camera.main when that is unset.
            _canvas = GetComponentInParent<Canvas>();
            if (_canvas != null && _canvas.renderMode != RenderMode.ScreenSpaceOverlay)
            {
                _uiCamera = _canvas.worldCamera != null ? _canvas.worldCamera : Camera.main;
            }
            else
            {
                _uiCamera = null;
            }
        }

        /// <summary>
        /// A zero-width or zero-height parent is widened to a one-unit span around its position, so
        /// InverseLerp always gets a non-zero range.
        /// </summary>
        private void RecalculateParentBoundsReference()
        {
            if (_parentRectTransform == null) return;

            var b = _parentRectTransform.rect;
            _parentBounds[0] = b.min;
            _parentBounds[1] = b.max;

            if (Mathf.Abs(_parentBounds[1].x - _parentBounds[0].x) < 0.000001f)
            {
                _parentBounds[0].x -= 0.5f;
                _parentBounds[1].x += 0.5f;
            }

            if (Mathf.Abs(_parentBounds[1].y - _parentBounds[0].y) < 0.000001f)
            {
                _parentBounds[0].y -= 0.5f;
                _parentBounds[1].y += 0.5f;
            }
        }

        /// <summary>
        /// Converte una posizione schermo del cursore in coordinate locali (rect del parent).
        /// </summary>
        private Vector2 TranslatePositionToRect(Vector2 screenPos)
        {
            // The returned hit flag is ignored; localPos is expressed in the parent's local space.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _parentRectTransform,
                screenPos,
                _uiCamera,
                out Vector2 localPos
            );
            return localPos;
        }

        /// <summary>
        /// Converte una posizione locale in percentuale 0..1 rispetto ai bounds del parent.
        /// </summary>
        private Vector2 LocalPositionToParentPercent(Vector2 localPosition)
        {
            Vector2 min = _parentBounds[0];
            Vector2 max = _parentBounds[1];

            // InverseLerp clamps to 0..1, so a pointer outside the parent pins the value at the
            // nearest edge.
            float x = Mathf.InverseLerp(min.x, max.x, localPosition.x);
            float y = Mathf.InverseLerp(min.y, max.y, localPosition.y);

            return new Vector2(x, y);
        }

        // =========================
        // UI Texts
        // =========================

        private void UpdateSizeTexts()
        {
            // With no rect, both strings fall back to "0".
            if (rectTransform == null)
            {
                widthText = "0";
                heightText = "0";
                return;
            }

            // rect sizes are in local units; RoundToInt turns, for example, 99.6 into "100".
            float width = rectTransform.rect.width;
            float height = rectTransform.rect.height;

            widthText = Mathf.RoundToInt(width).ToString();
            heightText = Mathf.RoundToInt(height).ToString();
        }
    }
}

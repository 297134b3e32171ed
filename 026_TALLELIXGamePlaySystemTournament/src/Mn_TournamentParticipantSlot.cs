/*
 * Drives one participant box of a tournament bracket. It stores a name, an availability flag and a
 * pass state, and it picks the background sprite and opacity from them. Slots made by
 * TournamentUIFactory are bound with BindMeta to a manager and to their round and position, then
 * reset with ClearName. A click is forwarded to the manager with those two indices. Every public
 * setter ends by calling ApplyVisual, so the image matches the fields right after each call, and
 * ExecuteAlways makes Awake and OnEnable refresh it in edit mode too.
 */
#region Imports
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
#endregion
namespace TALLELIX.GamePlaySystem.TournamentSystem
{
    [ExecuteAlways]
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Image))]
    public class Mn_TournamentParticipantSlot :
        MonoBehaviour,
        IPointerClickHandler
    {
        /// <summary>
        /// Stored in place of any null or blank name; SetName treats it as no player.
        /// </summary>
        public const string EMPTY_NAME = " ";

        #region UI
        [Header("UI")]
        [SerializeField] 
        private Image background;

        [Header("Sprites (NO colors change)")]
        [SerializeField]
        private Sprite defaultSprite;

        [SerializeField]
        private Sprite passedSprite;

        [SerializeField]
        private Sprite notPassedSprite;
        #endregion

        #region Runtime Data
        [SerializeField, Header("Runtime Data (read by your TextUpdater)")]
        public string playerName = EMPTY_NAME;
        public bool IsAvailable => this.isAvailable;
        #endregion

        #region State
        /// <summary>
        /// Set by SetAvailable and ClearName; ApplyVisual does not read it, so changing it has no
        /// visual effect.
        /// </summary>
        [SerializeField, Header("State (debug)")]
        private bool isAvailable = true;

        [SerializeField]
        private bool hasPlayer = false;

        [SerializeField]
        private E_TournamentSlotState currentState 
            = E_TournamentSlotState.Default;

        /// <summary>
        /// When true, the background is drawn at 0.35 alpha. SetName with a real name resets it to
        /// false, and ClearName leaves it unchanged.
        /// </summary>
        [SerializeField]
        private bool willNeverHavePlayer;

        public bool HasPlayer => this.hasPlayer;
        public E_TournamentSlotState CurrentState => this.currentState;
        #endregion

        #region Internals
        /// <summary>
        /// These stay unset until BindMeta runs; while the manager is null, clicks are ignored.
        /// </summary>
        private Mn_TournamentManager _mgr;
        private int _roundIndex;
        private int _indexInRound;
        #endregion

        #region Unity
        private void Awake()
        {
            this.EnsureRefs();
            this.ApplyVisual(force: true);
        }

        private void OnEnable()
        {
            this.EnsureRefs();
            this.ApplyVisual(force: true);
        }
        #endregion

        #region Refs
        private void EnsureRefs()
        {
            // Falls back to the Image on this object, which RequireComponent guarantees, so a
            // prefab with this field left empty still renders.
            if (this.background == null)
            {
                this.background = 
                    this.GetComponent<Image>();
            }
        }
        #endregion

        #region Bind
        public void BindMeta(Mn_TournamentManager mgr, int roundIndex, int indexInRound)
        {
            this._mgr = mgr;
            this._roundIndex = roundIndex;
            this._indexInRound = indexInRound;
        }
        #endregion

        #region State API
        public void SetAvailable(bool v)
        {
            this.isAvailable = v;
            this.ApplyVisual(force: true);
        }

        public void SetName(string n)
        {
            // Blank or null input becomes EMPTY_NAME. Otherwise the name is trimmed, so "  Ann "
            // is stored as "Ann" and sets hasPlayer.
            this.playerName = string.IsNullOrWhiteSpace(n) ? EMPTY_NAME : n.Trim();
            this.hasPlayer = !string.IsNullOrWhiteSpace(this.playerName) &&
                             this.playerName != EMPTY_NAME;

            if (this.hasPlayer)
                this.willNeverHavePlayer = false;

            this.ApplyVisual(force: true);
        }

        public void ClearName(bool join)
        {
            // Full reset used right after instantiation: the name and pass state go back to blank
            // and Default, and join decides availability.
            this.playerName = EMPTY_NAME;
            this.hasPlayer = false;
            this.isAvailable = join;
            this.currentState = E_TournamentSlotState.Default;
            this.ApplyVisual(force: true);
        }

        public void SetDefault()
        {
            this.currentState = 
                E_TournamentSlotState.Default;
            this.ApplyVisual(force: true);
        }

        public void SetPassed()
        {
            this.currentState = 
                E_TournamentSlotState.Passed;
            this.ApplyVisual(force: true);
        }

        public void SetNotPassed()
        {
            this.currentState = 
                E_TournamentSlotState.NotPassed;
            this.ApplyVisual(force: true);
        }
        #endregion

        #region Future support
        public void SetWillNeverHavePlayer(bool value)
        {
            this.willNeverHavePlayer = value;
            this.ApplyVisual(force: true);
        }

        private void ApplyVisual(bool force)
        {
            this.EnsureRefs();
            if (this.background == null) return;

            // Passed and NotPassed each use their own sprite and fall back to defaultSprite when
            // theirs is unassigned; Default uses defaultSprite.
            Sprite target =
                (this.currentState == E_TournamentSlotState.Passed) 
                ? 
                (this.passedSprite != null ? this.passedSprite : this.defaultSprite)
                :
                (this.currentState == E_TournamentSlotState.NotPassed) 
                ? 
                (this.notPassedSprite != null ? this.notPassedSprite : this.defaultSprite)
                :
                this.defaultSprite;

            if (this.background.sprite != target)
                this.background.sprite = target;

            // Only alpha changes, so the tint set on the Image is kept: 0.35 for a slot that will
            // never hold a player, 1 otherwise.
            Color c = this.background.color;
            if (this.willNeverHavePlayer)
            {
                c.a = 0.35f;
            }
            else
            {
                c.a = 1f;
            }
            this.background.color = c;

            // Marks the graphic for rebuild, so the new sprite and alpha are redrawn on the next
            // canvas update.
            this.background.SetVerticesDirty();
            this.background.SetMaterialDirty();
        }
        #endregion

        #region Click
        public void OnPointerClick(PointerEventData eventData)
        {
            // Unbound slots ignore clicks. Bound slots pass their round and position so the
            // manager can tell which slot was chosen.
            if (this._mgr == null) return;

            this._mgr.TryClickSelectWinner(
                this._roundIndex,
                this._indexInRound
            );
        }
        #endregion
    }
}

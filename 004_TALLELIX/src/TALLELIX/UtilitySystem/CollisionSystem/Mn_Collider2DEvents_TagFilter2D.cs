/*
 * Forwards Unity's 2D collision and trigger callbacks to UnityEvents assigned in the Inspector. An
 * event fires only when interaction is enabled and the other object's tag passes an allow list.
 * Each of the six callbacks runs the same checks, the enabled flag, a null argument and then
 * IsAllowed, before invoking its matching event. The allow list can be replaced, extended or
 * trimmed at runtime. An empty list lets everything through or nothing, depending on
 * emptyListMeansAllowAll.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections.Generic;

namespace TALLELIX.UtilitySystem.CollisionSystem
{
    public class Mn_Collider2DEvents_TagFilter2D : MonoBehaviour
    {
        #region Events

        /// <summary>
        /// These concrete subclasses give the generic UnityEvent a non-generic type that Unity can
        /// serialize and show in the Inspector.
        /// </summary>
        [System.Serializable]
        public class Collision2DEvent : UnityEvent<Collision2D> { }

        [System.Serializable]
        public class Trigger2DEvent : UnityEvent<Collider2D> { }

        [Header("Collision Events (2D)")]
        [SerializeField] private Collision2DEvent onCollisionEnter2D = new Collision2DEvent();
        [SerializeField] private Collision2DEvent onCollisionStay2D = new Collision2DEvent();
        [SerializeField] private Collision2DEvent onCollisionExit2D = new Collision2DEvent();

        [Header("Trigger Events (2D)")]
        [SerializeField] private Trigger2DEvent onTriggerEnter2D = new Trigger2DEvent();
        [SerializeField] private Trigger2DEvent onTriggerStay2D = new Trigger2DEvent();
        [SerializeField] private Trigger2DEvent onTriggerExit2D = new Trigger2DEvent();

        #endregion

        #region Tag Filter

        [Header("Tag Filter")]
        [Tooltip("Only objects whose tag is in this list will invoke events.")]
        [SerializeField] private List<string> allowedTags = new List<string>() { "Player" };

        [Tooltip("If allowedTags is empty: true => allow all, false => allow none.")]
        [SerializeField] private bool emptyListMeansAllowAll = true;

        [Tooltip("If true, tags not defined in Tag Manager will log warnings (CompareTag throws).")]
        [SerializeField] private bool logUndefinedTags = false;

        #endregion

        #region State

        [Header("State")]
        [SerializeField] private bool interactionEnabled = true;
        public bool InteractionEnabled => interactionEnabled;

        /// <summary>
        /// Turning this off only silences the events; the physics callbacks still arrive and return
        /// at the first check.
        /// </summary>
        public void SetInteraction(bool enabled) => interactionEnabled = enabled;

        #endregion

        #region Public API (for events)

        /// <summary>
        /// Exposes the same list object, so later changes made through the methods below show up
        /// through this view.
        /// </summary>
        public IReadOnlyList<string> AllowedTags => allowedTags;

        public void ClearAllowedTags()
        {
            if (allowedTags == null) allowedTags = new List<string>();
            allowedTags.Clear();
        }

        /// <summary>
        /// Example: [" Enemy ", "", null] becomes ["Enemy"]. Blank entries are dropped and the rest
        /// are trimmed, but duplicates are not removed here.
        /// </summary>
        public void SetAllowedTags(IEnumerable<string> tags)
        {
            if (allowedTags == null) allowedTags = new List<string>();
            allowedTags.Clear();
            if (tags == null) return;

            foreach (var t in tags)
            {
                if (string.IsNullOrWhiteSpace(t)) continue;
                allowedTags.Add(t.Trim());
            }
        }

        public void AddAllowedTag(string tag)
        {
            if (string.IsNullOrWhiteSpace(tag)) return;
            if (allowedTags == null) allowedTags = new List<string>();

            tag = tag.Trim();
            // The tag is trimmed before the duplicate check, so " Player" and "Player" count as
            // the same entry.
            if (!allowedTags.Contains(tag))
                allowedTags.Add(tag);
        }

        public void RemoveAllowedTag(string tag)
        {
            if (string.IsNullOrWhiteSpace(tag)) return;
            if (allowedTags == null) return;

            // List.Remove deletes only the first entry equal to the trimmed tag.
            allowedTags.Remove(tag.Trim());
        }

        #endregion

        #region Filtering

        /// <summary>
        /// With emptyListMeansAllowAll on, ClearAllowedTags makes every non-null object pass. With
        /// it off, clearing blocks all events.
        /// </summary>
        private bool IsAllowed(GameObject go)
        {
            if (go == null) return false;

            // Empty list rule
            if (allowedTags == null || allowedTags.Count == 0)
                return emptyListMeansAllowAll;

            for (int i = 0; i < allowedTags.Count; i++)
            {
                var tag = allowedTags[i];
                // Null or empty entries are skipped. Whitespace-only entries are not skipped and
                // reach CompareTag.
                if (string.IsNullOrEmpty(tag)) continue;

                try
                {
                    if (go.CompareTag(tag)) return true;
                }
                catch
                {
                    // If CompareTag throws, for example for a tag missing from the Tag Manager,
                    // the exception is swallowed and the next entry is still checked.
                    if (logUndefinedTags)
                        Debug.LogWarning($"{nameof(Mn_Collider2DEvents_TagFilter2D)}: Tag '{tag}' is not defined in Tag Manager.", this);
                }
            }

            // A non-empty list with no match, or with only skipped or failing entries, rejects the
            // object.
            return false;
        }

        #endregion

        #region Unity Physics Callbacks (2D)

        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (!interactionEnabled) return;
            if (collision == null) return;
            if (!IsAllowed(collision.gameObject)) return;

            // The null-conditional call also covers an event field left null, so the callback does
            // not throw.
            onCollisionEnter2D?.Invoke(collision);
        }

        private void OnCollisionStay2D(Collision2D collision)
        {
            if (!interactionEnabled) return;
            if (collision == null) return;
            if (!IsAllowed(collision.gameObject)) return;

            onCollisionStay2D?.Invoke(collision);
        }

        private void OnCollisionExit2D(Collision2D collision)
        {
            if (!interactionEnabled) return;
            if (collision == null) return;
            if (!IsAllowed(collision.gameObject)) return;

            onCollisionExit2D?.Invoke(collision);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (!interactionEnabled) return;
            if (other == null) return;
            if (!IsAllowed(other.gameObject)) return;

            onTriggerEnter2D?.Invoke(other);
        }

        private void OnTriggerStay2D(Collider2D other)
        {
            if (!interactionEnabled) return;
            if (other == null) return;
            if (!IsAllowed(other.gameObject)) return;

            onTriggerStay2D?.Invoke(other);
        }

        private void OnTriggerExit2D(Collider2D other)
        {
            if (!interactionEnabled) return;
            if (other == null) return;
            if (!IsAllowed(other.gameObject)) return;

            onTriggerExit2D?.Invoke(other);
        }

        #endregion
    }
}

/*
 * Test harness that wires ten UI buttons to AnchorUtility.SetAnchor, with each button applying one
 * anchor mode to a single target RectTransform. Listeners are added in OnEnable and removed in
 * OnDisable, so each enable cycle registers them once. All ten buttons must be assigned in the
 * Inspector, since a missing one throws in OnEnable.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TALLELIX.LibrariesExtensions.AnchorLibrary
{
    public class Mn_AnchorLibraryTest : MonoBehaviour
    {
        /// <summary>
        /// Each listener reads this at click time, so reassigning it redirects later clicks; if it
        /// is null, SetAnchor only logs an error.
        /// </summary>
        [SerializeField] private RectTransform targetRectTransform;
        
        /// <summary>
        /// The upper and lower buttons map to the Top and Bottom enum values.
        /// </summary>
        [Header("Buttons")]
        [SerializeField] private Button upperLeftButton;
        [SerializeField] private Button upperCenterButton;
        [SerializeField] private Button upperRightButton;
        [SerializeField] private Button lowerLeftButton;
        [SerializeField] private Button lowerCenterButton;
        [SerializeField] private Button lowerRightButton;
        [SerializeField] private Button middleLeftButton;
        [SerializeField] private Button middleCenterButton;
        [SerializeField] private Button middleRightButton;
        [SerializeField] private Button matchRectTransformButton;

        private void OnEnable()
        {
            // Each lambda is a new delegate, so without the removal in OnDisable a disable and
            // re-enable would make one click run SetAnchor twice.
            upperLeftButton.onClick.AddListener(() => { AnchorUtility.SetAnchor(targetRectTransform, E_AnchorPosition.TopLeft); });
            upperCenterButton.onClick.AddListener(() => { AnchorUtility.SetAnchor(targetRectTransform, E_AnchorPosition.TopCenter); });
            upperRightButton.onClick.AddListener(() => { AnchorUtility.SetAnchor(targetRectTransform, E_AnchorPosition.TopRight); });
            
            lowerLeftButton.onClick.AddListener(() => { AnchorUtility.SetAnchor(targetRectTransform, E_AnchorPosition.BottomLeft); });
            lowerCenterButton.onClick.AddListener(() => { AnchorUtility.SetAnchor(targetRectTransform, E_AnchorPosition.BottomCenter); });
            lowerRightButton.onClick.AddListener(() => { AnchorUtility.SetAnchor(targetRectTransform, E_AnchorPosition.BottomRight); });
            
            middleLeftButton.onClick.AddListener(() => { AnchorUtility.SetAnchor(targetRectTransform, E_AnchorPosition.MiddleLeft); });
            middleCenterButton.onClick.AddListener(() => { AnchorUtility.SetAnchor(targetRectTransform, E_AnchorPosition.MiddleCenter); });
            middleRightButton.onClick.AddListener(() => { AnchorUtility.SetAnchor(targetRectTransform, E_AnchorPosition.MiddleRight); });
            
            matchRectTransformButton.onClick.AddListener(() => { AnchorUtility.SetAnchor(targetRectTransform, E_AnchorPosition.MatchRectTransform); });
        }

        private void OnDisable()
        {
            // RemoveAllListeners clears every listener added from script to these events, not only
            // the ones added in OnEnable.
            upperLeftButton.onClick.RemoveAllListeners();
            upperCenterButton.onClick.RemoveAllListeners();
            upperRightButton.onClick.RemoveAllListeners();
            
            lowerLeftButton.onClick.RemoveAllListeners();
            lowerCenterButton.onClick.RemoveAllListeners();
            lowerRightButton.onClick.RemoveAllListeners();
            
            middleLeftButton.onClick.RemoveAllListeners();
            middleCenterButton.onClick.RemoveAllListeners();
            middleRightButton.onClick.RemoveAllListeners();
            
            matchRectTransformButton.onClick.RemoveAllListeners();
        }
    }
}

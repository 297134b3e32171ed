/*
 * Nine fixed anchor spots on a three-by-three grid, plus a mode converting current edges into
 * anchors.
 */
namespace TALLELIX.LibrariesExtensions.AnchorLibrary
{
    public enum E_AnchorPosition
    {
        TopLeft,
        TopCenter,
        TopRight,
        MiddleLeft,
        MiddleCenter,
        MiddleRight,
        BottomLeft,
        BottomCenter,
        BottomRight,
        MatchRectTransform,
    }
}

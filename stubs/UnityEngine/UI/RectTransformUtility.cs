// Stand-in of the Unity engine API: RectTransformUtility. Screen space is the canvas plane: a screen point is the world
// point (x, y) on the rect's plane, as on a Screen Space Overlay canvas; a camera, when given, is not used (nothing renders).
namespace UnityEngine
{
    public static class RectTransformUtility
    {
        static Vector3 OnPlane(RectTransform rect, Vector2 screenPoint) => new Vector3(screenPoint.x, screenPoint.y, rect.position.z);

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(OnPlane(rect, screenPoint));
            return true;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint) => RectangleContainsScreenPoint(rect, screenPoint, null);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local);
            var r = rect.rect;
            return local.x >= r.xMin && local.x <= r.xMax && local.y >= r.yMin && local.y <= r.yMax;
        }

        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);
    }
}

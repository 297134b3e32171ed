// Stand-in of the Unity engine API: CanvasGroup (alpha and blocksRaycasts as plain state).
namespace UnityEngine
{
    [DisallowMultipleComponent]
    public sealed class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;

        public float alpha { get => m_Alpha; set => m_Alpha = Mathf.Clamp01(value); }
        public bool blocksRaycasts { get; set; } = true;
    }
}

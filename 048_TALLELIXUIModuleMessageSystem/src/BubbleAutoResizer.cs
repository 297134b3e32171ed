using UnityEngine;
using TMPro;

/// <summary>
/// Runs in edit mode too, so the bubble width updates in the editor while text is typed, not only
/// in Play Mode.
/// </summary>
[ExecuteAlways] // запускается, даже когда НЕ в Play Mode
public class BubbleAutoResizer : MonoBehaviour
{
    [Header("Collegamenti")]
    public RectTransform bubbleRect; // il RectTransform dello sfondo
    public TMP_Text targetText;      // il testo da misurare

    [Header("Configurazione")]
    public float paddingLeft = 20f;
    public float paddingRight = 20f;
    /// <summary>
    /// If minWidth exceeds maxWidth, Mathf.Clamp gives unreliable results; keep min at or below
    /// max.
    /// </summary>
    public float minWidth = 100f;
    public float maxWidth = 500f;

    [Header("Espansione")]
    public ExpandDirection expandFrom = ExpandDirection.Right;

    public enum ExpandDirection
    {
        Center,
        Right,
        Left
    }

    void Update()
    {
        // With either link unassigned the component does nothing, and the bubble keeps its last
        // size.
        if (bubbleRect == null || targetText == null) return;

        // Forza il calcolo della larghezza preferita del testo
        targetText.ForceMeshUpdate();

        // Calcola larghezza ideale
        float newWidth = Mathf.Clamp(
            targetText.preferredWidth + paddingLeft + paddingRight,
            minWidth,
            maxWidth
        );

        // Applica larghezza
        Vector2 size = bubbleRect.sizeDelta;
        size.x = newWidth;
        bubbleRect.sizeDelta = size;

        // Applica ancoraggio e position in base alla direzione
        Vector2 pivot = bubbleRect.pivot;
        Vector2 pos = bubbleRect.anchoredPosition;

        // Each case zeroes the x position, so the pivot side stays fixed at the anchor. Right uses
        // pivot 0, so the bubble grows rightward from its left edge; Left uses pivot 1.
        switch (expandFrom)
        {
            case ExpandDirection.Center:
                pivot.x = 0.5f;
                pos.x = 0;
                break;
            case ExpandDirection.Right:
                pivot.x = 0f;
                pos.x = 0;
                break;
            case ExpandDirection.Left:
                pivot.x = 1f;
                pos.x = 0;
                break;
        }

        bubbleRect.pivot = pivot;
        bubbleRect.anchoredPosition = pos;
    }
}

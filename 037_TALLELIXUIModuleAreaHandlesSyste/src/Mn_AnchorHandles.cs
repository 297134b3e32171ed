using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace TALLELIX.UIModule.AreaHandlesSystem
{
    /// <summary>
    /// Handle applicato al centro dei 4 cerchietti (maniglie d'angolo).
    /// Questo script serve per gestire il trascinamento delle 4 maniglie angolari.
    /// Trasmette il calcolo delle percentuali di ancoraggio a Mn_ResizableArea.
    /// </summary>
    [DisallowMultipleComponent]
    public class Mn_AnchorHandles : MonoBehaviour, IDragHandler
    {
        // Indice che identifica quale maniglia angolare è questa
        // 0 = Left Down, 1 = Right Down, 2 = Left Up, 3 = Right Up
        [SerializeField, HideInInspector] private byte cornerIndex = 0;

        /// <summary>
        /// Action che viene invocata quando la maniglia viene trascinata.
        /// Parametri: (indice maniglia, posizione schermo corrente)
        /// </summary>
        public Action<byte, Vector2> onMoveAnchor;

        /// <summary>
        /// Imposta l'indice della maniglia angolare.
        /// </summary>
        public void SetCornerIndex(byte index) => cornerIndex = index;

        /// <summary>
        /// Restituisce l'indice della maniglia angolare.
        /// </summary>
        public byte GetCornerIndex() => cornerIndex;

        /// <summary>
        /// Quando l'utente trascina la maniglia, notifica a Mn_ResizableArea
        /// di ricalcolare le percentuali di ancoraggio.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            // A null event is ignored; otherwise the handle's index and screen position are
            // forwarded unchanged, so all geometry is computed by whichever listener is attached.
            if (eventData == null) return;

            // Notifica l'evento con l'indice e la posizione schermo corrente
            onMoveAnchor?.Invoke(cornerIndex, eventData.position);

            // Segnala che l'evento è stato consumato
            eventData.Use();
        }
    }
}

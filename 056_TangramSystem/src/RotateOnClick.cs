/*
 * Tells a short press from a hold. After HandleOnMouseDown, Update counts time and, once holdTime
 * is reached, fires onHoldEvent and resets. A release before then rotates the object a quarter
 * turn, unless its Mn_TangramElement is snapped, and then releases that element's tiles.
 */
using UnityEngine;
using UnityEngine.Events;
using TALLELIX.UIModule.TangramSystem;

public class RotateOnClick : MonoBehaviour
{
    [SerializeField]
    private float holdTime = 0.1f; // Tempo necessario per considerare l'evento come hold
    private float timer = 0f;
    private bool isHolding = false;
    private bool isClicking = false;

    public UnityEvent onHoldEvent; // Evento da invocare dopo il tempo di hold

    void Update()
    {
        if (isClicking)
        {
            timer += Time.deltaTime;
            if (timer >= holdTime)
            {
                onHoldEvent?.Invoke();
                ResetState();
            }
        }
    }

    public void HandleOnMouseDown()
    {
        isClicking = true;
        isHolding = true;
        timer = 0f;
    }

    public void HandleOnMouseUp()
    {
        // A hold that already fired has reset isHolding, so the later release does nothing. A
        // release without a prior press also does nothing.
        if (isHolding && timer < holdTime)
        {
            RotateObject();
        }
        ResetState();
    }

    private void RotateObject()
    {
        if(this.GetComponent<Mn_TangramElement>().IsSnappedToGrid() )
        {
            return;
        }

        transform.Rotate(0, 0, 90);
        this.GetComponent<Mn_TangramElement>().ReleaseTiles();
    }

    private void ResetState()
    {
        isClicking = false;
        isHolding = false;
        timer = 0f;
    }
}

/*
 * Counts calls to IncreaseCounter upward from startingCounter and invokes onCounterReached only on
 * the call where the count exactly equals finalCounter.
 */
using UnityEngine;

public class Mn_Counter : MonoBehaviour
{
    [SerializeField]
    private int finalCounter;
    [SerializeField]
    private int startingCounter;

    [SerializeField] public UnityEngine.Events.UnityEvent onCounterReached;
    public void IncreaseCounter()
    {
        startingCounter++;
        if ( startingCounter == finalCounter)
        {
            onCounterReached.Invoke();
        }
    }
}

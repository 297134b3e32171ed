/*
 * Runs the sibling activation component's forward change, waits a serialized number of seconds,
 * then runs its reverse. It raises one event before the change and one after the reverse.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.UtilitySystem.ActivationSystem
{
    [RequireComponent(typeof(Mn_GameObjectActivation))]
    public class Mn_TimeGameObjectActivation : MonoBehaviour
    {
        private Mn_GameObjectActivation gameObjectActivation;
        
        [SerializeField] private float changeTime;
        
        [SerializeField] public UnityEvent onStartTimer;
        [SerializeField] public UnityEvent onEndTimer;

        private void Awake()
        {
            gameObjectActivation = GetComponent<Mn_GameObjectActivation>();
        }

        public void ApplyModification()
        {
            StartCoroutine(ExecuteTimerCoroutine());
        }

        private IEnumerator ExecuteTimerCoroutine()
        {
            onStartTimer.Invoke();   
            gameObjectActivation.ApplyModification();
            
            // WaitForSeconds counts scaled time. Each call starts its own coroutine, so two calls
            // one second apart with changeTime 3 reverse at 3 and 4 seconds.
            yield return new WaitForSeconds(changeTime);
            
            gameObjectActivation.ApplyReverseModification();
            onEndTimer.Invoke();
        }
    }
}

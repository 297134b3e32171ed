/*
 * Drives a set of Mn_State children. Awake hides every child of statesParent and enters
 * startingState. Update forwards the frame delta to the current state, and ChangeState runs exit,
 * swap and enter in order. Named events raised through InvokeStateEvent go to the events
 * controller, where state conditions listen for them to trigger transitions.
 */
using TALLELIX.UtilitySystems.EventSystem;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.DesignPattern.StateMachine
{
	public class Mn_StateMachine : MonoBehaviour
	{ 
		[SerializeField] private GameObject statesParent;
		[SerializeField] private Mn_State startingState;
		[SerializeField] public Mn_ZeroParametersController eventsController;
		private MonoBehaviour obj;

		[SerializeField] public UnityEvent<Mn_State> stateChanged;
    
		private Mn_State currentState;

		private void Awake()
		{
			foreach (Transform child in statesParent.transform)
			{
				child.gameObject.SetActive(false);
			}
			ChangeState(startingState);
		}
		
		public void Initialize(MonoBehaviour _obj)
		{
			obj = _obj;
		}
		
		private void Update()
		{
			currentState?.OnUpdateState(Time.deltaTime);
		}
     
		/// <summary>
		/// newState must be non-null. Exit runs before deactivation, and activation runs before
		/// InitState and OnEnterState. Passing the current state exits it and then re-enters it.
		/// </summary>
		public virtual void ChangeState(Mn_State newState)
		{
			if (currentState != null)
			{
				currentState.OnExitState();
				currentState.gameObject.SetActive(false);
			}
			currentState = newState;
			currentState.gameObject.SetActive(true);
			currentState.InitState(this);
			currentState.OnEnterState();
			stateChanged?.Invoke(currentState);
		}

		public MonoBehaviour GetObj()
		{
			return obj;
		}
		
		public Mn_State GetCurrentState()
		{
			return currentState;
		}
		
		public void InvokeStateEvent(string eventName)
		{
			eventsController.InvokeEvent(eventName);
		}
	}
}

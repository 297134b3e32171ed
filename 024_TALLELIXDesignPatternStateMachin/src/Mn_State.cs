/*
 * A state component that holds a list of event-driven transitions and raises UnityEvents on enter,
 * update and exit. Entering subscribes each ChangeStateCondition and exiting unsubscribes them.
 * Conditions added through AddCondition, or by a change in the list's size, trigger a
 * resubscription so the new set is live.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.DesignPattern.StateMachine
{
	public class Mn_State : MonoBehaviour
	{ 
    
		[SerializeField] private List<ChangeStateCondition> changeStateConditions = new List<ChangeStateCondition>();
    
		protected Mn_StateMachine stateMachineRef;
		[SerializeField] public UnityEvent<Mn_State> stateEntered;
		[SerializeField] public UnityEvent<Mn_State> stateUpdated;
		[SerializeField] public UnityEvent<Mn_State> stateExited;
		private int previousConditionsCount;
		
		public virtual void InitState(Mn_StateMachine mnStateMachine)
		{
			stateMachineRef = mnStateMachine;
			// This is reset on every entry, since ChangeState calls InitState each time, and it is
			// the baseline that CheckForNewConditions compares against.
			previousConditionsCount = changeStateConditions.Count;
		}

		public virtual void OnEnterState()
		{
			AbleConditions();
			stateEntered?.Invoke(this);
		}

		public virtual void OnUpdateState(float deltaTime)
		{
			stateUpdated?.Invoke(this);
		}

		public virtual void OnExitState()
		{
			DisableConditions();
			stateExited?.Invoke(this);
		}
		
		private void AbleConditions()
		{
			foreach (var item in changeStateConditions)
			{
				item.AbleCondition(stateMachineRef, this);
			}
		}

		private void DisableConditions()
		{
			foreach (var item in changeStateConditions)
			{
				item.DisableCondition();
			}
		}
		
		/// <summary>
		/// Disabling before enabling means already-subscribed conditions are removed first rather
		/// than having a second subscription stacked on top.
		/// </summary>
		private void ReSubscribeConditions()
		{
			DisableConditions();
			AbleConditions();
		}
		
		public void AddCondition(string changeStateEventName, Mn_State newMnState)
		{
			var condition = new ChangeStateCondition(changeStateEventName, newMnState);
			changeStateConditions.Add(condition);
			ReSubscribeConditions();
		}
		
		/// <summary>
		/// Unity only calls this while the state's GameObject is active, which ChangeState limits
		/// to the current state.
		/// </summary>
		private void Update()
		{
			CheckForNewConditions();
		}
		
		private void CheckForNewConditions()
		{
			if (changeStateConditions.Count != previousConditionsCount)
			{
				ReSubscribeConditions();
				previousConditionsCount = changeStateConditions.Count;
			}
		}
	}
}

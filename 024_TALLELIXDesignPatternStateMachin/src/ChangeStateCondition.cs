/*
 * Links a named event to a target state. Once armed with a machine and its owning state, it
 * listens on the machine's events controller. When that event fires while the owner is still the
 * current state, it switches the machine to the target state. Mn_State arms its conditions on
 * enter and disarms them on exit.
 */
using System;
using TALLELIX.UtilitySystems.CopyPasteSystem;
using UnityEngine;
using UnityEngine.Events;

namespace TALLELIX.DesignPattern.StateMachine
{
	[Serializable]
	public class ChangeStateCondition
	{
		[CopyPaste]
		[SerializeField] private string changeStateEventName;
		[SerializeField] private Mn_State newMnState;

		private Mn_StateMachine stateMachineRef;
		private Mn_State stateRef;
		
		public ChangeStateCondition(string changeStateEventName, Mn_State newMnState)
		{
			this.changeStateEventName = changeStateEventName;
			this.newMnState = newMnState;
		}

		/// <summary>
		/// The refs are stored even when null, but subscribing is skipped then, so OnConditionMet
		/// is never registered for this instance.
		/// </summary>
		public void AbleCondition(Mn_StateMachine mnStateMachine, Mn_State mnState)
		{
			stateMachineRef = mnStateMachine;
			stateRef = mnState;
			if (stateMachineRef == null || stateRef == null)
			{
				return;
			}
			stateMachineRef.eventsController.SubScribeToEvent(changeStateEventName, OnConditionMet);
		}
		
		public void DisableCondition()
		{
			if (changeStateEventName == null || newMnState == null || stateMachineRef == null)
			{
				return;
			}
			stateMachineRef.eventsController.UnSubscribeToEvent(changeStateEventName, OnConditionMet);
		}

		/// <summary>
		/// This check makes a condition act only while its owning state is current, even if it was
		/// subscribed while another state was active.
		/// </summary>
		public bool CanChangeState()
		{
			return stateMachineRef.GetCurrentState() == stateRef;
		}
		
		public void OnConditionMet()
		{
			if (CanChangeState())
			{
				stateMachineRef.ChangeState(newMnState);
			}
		}
	}
}

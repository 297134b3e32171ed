/*
 * Tests the state machine. States are children of a shared parent and log their enter, update and
 * exit events into one list, and the machine changes state either directly or through named events
 * matched against the current state's conditions. The events controller comes from the event
 * system tests.
 */
using System.Collections.Generic;
using TALLELIX.DesignPattern.StateMachine;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P024_StateMachineTests : EngineTest
    {
        /// <summary>
        /// xUnit makes a new instance of the class for each test, so this shared log starts empty
        /// every time.
        /// </summary>
        readonly List<string> log = new List<string>();

        Mn_State State(string name, Transform parent)
        {
            var s = Host.Add<Mn_State>(name, parent);
            s.stateEntered.AddListener(x => log.Add("enter " + x.name));
            s.stateUpdated.AddListener(x => log.Add("update " + x.name));
            s.stateExited.AddListener(x => log.Add("exit " + x.name));
            return s;
        }

        /// <summary>
        /// The states parent, starting state and events controller are set before the machine is
        /// activated.
        /// </summary>
        Mn_StateMachine Machine(Mn_State start, GameObject states)
        {
            var machine = Host.Add<Mn_StateMachine>().Set("statesParent", states).Set("startingState", start)
                .Set("eventsController", P063_EventSystemTests.EventsController());
            machine.gameObject.SetActive(true);
            return machine;
        }

        [Fact]
        public void ChangeState_RaisesEnterUpdateExit_AndActivatesOnlyTheCurrentState()
        {
            var states = new GameObject("States");
            var idle = State("Idle", states.transform);
            var walk = State("Walk", states.transform);
            // Walk starts out active, yet the expected log has no Walk event before the change,
            // and only Walk is active afterwards.
            walk.gameObject.SetActive(true);
            var machine = Machine(idle, states);
            machine.stateChanged.AddListener(x => log.Add("changed " + x.name));
            // One step gives Idle its single update before the change.
            EngineLoop.Step();
            machine.ChangeState(walk);
            Assert.Equal(new[] { "enter Idle", "update Idle", "exit Idle", "enter Walk", "changed Walk" }, log);
            Assert.Same(walk, machine.GetCurrentState());
            Assert.True(walk.gameObject.activeSelf && !idle.gameObject.activeSelf);
        }

        [Fact]
        public void Conditions_FireOnlyFromTheCurrentState_IncludingAddedOnes()
        {
            var states = new GameObject("States");
            var idle = State("Idle", states.transform);
            var walk = State("Walk", states.transform);
            var jump = State("Jump", states.transform);
            idle.Set("changeStateConditions", new List<ChangeStateCondition> { new ChangeStateCondition("move", walk) });
            walk.Set("changeStateConditions", new List<ChangeStateCondition> { new ChangeStateCondition("move", idle) });
            var machine = Machine(idle, states);

            // Idle has no "jump" condition, so this event leaves the state unchanged.
            machine.InvokeStateEvent("jump");
            Assert.Same(idle, machine.GetCurrentState());
            machine.InvokeStateEvent("move");
            Assert.Same(walk, machine.GetCurrentState());
            machine.InvokeStateEvent("move");
            Assert.Same(idle, machine.GetCurrentState());

            // Conditions added at run time count too: "move" takes Idle to Walk, then Walk's added
            // "jump" leads to Jump.
            walk.AddCondition("jump", jump);
            idle.AddCondition("jump", jump);
            machine.InvokeStateEvent("move");
            machine.InvokeStateEvent("jump");
            Assert.Same(jump, machine.GetCurrentState());
            // Walk was entered twice, once by the first "move" and once by the "move" just before
            // "jump".
            Assert.Equal(2, log.FindAll(l => l == "enter Walk").Count);
        }
    }
}

/*
 * Checks a component that activates, deactivates or toggles lists of GameObjects, and a timed form
 * that applies the change and reverses it after changeTime. Activation builds one group for each
 * activation type, each holding one object, and stores them in the component's targets.
 */
using System.Collections.Generic;
using TALLELIX.UtilitySystem.ActivationSystem;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P059_ActivationTests : EngineTest
    {
        GameObject on, off, flip;

        Mn_GameObjectActivation Activation(Mn_GameObjectActivation activation)
        {
            // "On" starts inactive while "Off" and "Flip" start active, so applying changes all
            // three.
            on = new GameObject("On"); on.SetActive(false);
            off = new GameObject("Off");
            flip = new GameObject("Flip");
            S_ChangeActivationObjects Group(E_ActivationType type, GameObject obj) =>
                new S_ChangeActivationObjects { activationType = type, objectsToChange = new List<GameObject> { obj } };
            return activation.Set("targets", new List<S_ChangeActivationObjects>
                { Group(E_ActivationType.Activate, on), Group(E_ActivationType.Deactivate, off), Group(E_ActivationType.Change, flip) });
        }

        void AssertStates(bool applied)
        {
            // When applied, On is active and Off and Flip are not; otherwise all three are back in
            // their starting states.
            Assert.Equal(new[] { applied, !applied, !applied }, new[] { on.activeSelf, off.activeSelf, flip.activeSelf });
        }

        [Fact]
        public void ApplyAndReverse()
        {
            var activation = Activation(Host.Add<Mn_GameObjectActivation>());
            activation.ApplyModification();
            AssertStates(true);
            activation.ApplyReverseModification();
            AssertStates(false);
        }

        [Fact]
        public void Timed_AppliesThenReversesAfterChangeTime()
        {
            var timed = Host.Add<Mn_TimeGameObjectActivation>().Set("changeTime", 0.5f);
            // The timed component's object must also carry a Mn_GameObjectActivation, which gets
            // the targets.
            Activation(timed.GetComponent<Mn_GameObjectActivation>());
            var events = new List<string>();
            timed.onStartTimer.AddListener(() => events.Add("start"));
            timed.onEndTimer.AddListener(() => events.Add("end"));
            timed.gameObject.SetActive(true);

            timed.ApplyModification();
            AssertStates(true);
            // 20 frames is about 0.33 s, short of the 0.5 s changeTime, so nothing is reversed
            // yet.
            EngineLoop.Run(20);
            AssertStates(true);
            Assert.Equal(new[] { "start" }, events);
            // 35 frames in all pass 0.5 s, so the reverse and the end event have happened.
            EngineLoop.Run(15);
            AssertStates(false);
            Assert.Equal(new[] { "start", "end" }, events);
        }
    }
}

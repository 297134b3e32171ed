/*
 * Tests the command invokers. Key presses make a move test issue commands to two invokers, and the
 * component invoker's undo and redo rules are checked with direct calls.
 */
using TALLELIX.DesignPattern.Command;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P023_CommandTests : EngineTest
    {
        /// <summary>
        /// Holds the key for one step and releases it on the next, so each call produces one
        /// key-down and one key-up.
        /// </summary>
        static void Press(KeyCode key)
        {
            Input.SetKey(key, true);
            EngineLoop.Step();
            Input.SetKey(key, false);
            EngineLoop.Step();
        }

        [Fact]
        public void MoveTest_MovesWithKeys_UndoesAndRedoes_OnBothInvokers()
        {
            var component = Host.Add<Mn_GameCommandInvoker>();
            // Redo on the component invoker only works with this flag, which the second test shows
            // by calling Redo without it.
            component.Set("_canRedo", true);
            component.gameObject.SetActive(true);
            var wrap = Host.Add<Mn_GameCommandInvokerWrap>();
            wrap.gameObject.SetActive(true);
            var test = Host.Add<Mn_CommandMoveTest>();
            test.Set("_commandTrackerAsComponent", component).Set("_commandTrackerAsGameObject", wrap);
            test.gameObject.SetActive(true);
            EngineLoop.Step();

            // W and D move the component invoker's object and the arrows move the wrap's object:
            // W, D, D gives (2, 1, 0), and Right, Up gives (1, 1, 0). Z then undoes the last move
            // on each, and Y redoes it.
            Press(KeyCode.W); Press(KeyCode.D); Press(KeyCode.D);
            Press(KeyCode.RightArrow); Press(KeyCode.UpArrow);
            Assert.Equal(new Vector3(2, 1, 0), component.transform.position);
            Assert.Equal(new Vector3(1, 1, 0), wrap.transform.position);

            Press(KeyCode.Z);
            Assert.Equal(new Vector3(1, 1, 0), component.transform.position);
            Assert.Equal(new Vector3(1, 0, 0), wrap.transform.position);
            Press(KeyCode.Y);
            Assert.Equal(new Vector3(2, 1, 0), component.transform.position);
            Assert.Equal(new Vector3(1, 1, 0), wrap.transform.position);
        }

        [Fact]
        public void ComponentInvoker_RedoNeedsItsOwnFlag_AndNewCommandClearsRedo()
        {
            var component = Host.Add<Mn_GameCommandInvoker>();
            component.gameObject.SetActive(true);
            var t = component.transform;
            component.Execute(new GameCommandMove(t, 1, 0));
            component.Undo();
            // Without the redo flag this Redo does nothing, and the undo has already put the
            // object back at zero.
            component.Redo();
            Assert.Equal(Vector3.zero, t.position);
            component.SetCanRedo(true);
            component.Redo();
            Assert.Equal(Vector3.right, t.position);
            component.Undo();
            // A new command after an undo discards the undone move, so the Redo that follows
            // changes nothing and the object stays at (0, 1, 0).
            component.Execute(new GameCommandMove(t, 0, 1));
            component.Redo();
            Assert.Equal(Vector3.up, t.position);
        }
    }
}

/*
 * Checks that the game-object editor component leaves its GameObject active when activated and
 * then deactivates it on the first engine step.
 */
using TALLELIX.UtilitySystems.GameObjectEditorSystem;
using UnityEngine;
using Xunit;

namespace TALLELIX.Tests
{
    public class P001_GameObjectEditorTests : EngineTest
    {
        [Fact]
        public void HidesItsGameObject_OnFirstUpdate()
        {
            var editor = Host.Add<Mn_GameObjectEditor>();
            editor.gameObject.SetActive(true);
            Assert.True(editor.gameObject.activeSelf);
            EngineLoop.Step();
            Assert.False(editor.gameObject.activeSelf);
        }
    }
}

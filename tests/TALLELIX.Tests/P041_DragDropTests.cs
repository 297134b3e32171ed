/*
 * Tests that the drag-drop component hands itself to its state machine on activation, and that it
 * raises onDrag and onDrop only while draggable. One call of each before SetDraggable(false)
 * counts; the pair after it does not.
 */
using TALLELIX.UiModule.DragDropSystem;
using Xunit;

namespace TALLELIX.Tests
{
    public class P041_DragDropTests : EngineTest
    {
        [Fact]
        public void DragAndDrop_FireOnlyWhileDraggable_AndHandTheMachineItsComponent()
        {
            var machine = P014_PhysicalControllerTests.Machine();
            var dd = Host.Add<Mn_DragDropComponent>().Set("stateMachine", machine);
            int drags = 0, drops = 0;
            dd.onDrag.AddListener(() => drags++);
            dd.onDrop.AddListener(() => drops++);
            dd.gameObject.SetActive(true);
            Assert.Same(dd, machine.GetObj());

            dd.InvokeOnDrag();
            dd.InvokeOnDrop();
            dd.SetDraggable(false);
            dd.InvokeOnDrag();
            dd.InvokeOnDrop();
            Assert.Equal((1, 1), (drags, drops));
        }
    }
}

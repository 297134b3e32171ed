// Stand-in of Unity's UI package: the event data the host's part hands to the pointer handlers.
namespace UnityEngine.EventSystems
{
    public abstract class AbstractEventData
    {
        public virtual void Use() { }
    }

    public class BaseEventData : AbstractEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0 }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }

        public Vector2 position { get; set; }
        public Vector2 scrollDelta { get; set; }
        public InputButton button { get; set; }
    }
}

// Stand-in of Unity's UI package: EventSystem (the host's part delivers the pointer events itself).
namespace UnityEngine.EventSystems
{
    [DisallowMultipleComponent]
    public class EventSystem : UIBehaviour { }
}

/*
 * Holds a plain game command invoker created in Awake and hands it out; it is null before Awake
 * runs.
 */
using UnityEngine;

namespace TALLELIX.DesignPattern.Command
{
    public class Mn_GameCommandInvokerWrap : MonoBehaviour
    {
        GameCommandInvoker _commandTracker;

        void Awake()
        {
            _commandTracker = new GameCommandInvoker();
        }

        public GameCommandInvoker GetCommandTracker()
        {
            return _commandTracker;
        }
    }
}

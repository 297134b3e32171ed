/*
 * Moves two objects from keyboard input, one through an invoker component and one through a plain
 * invoker held by a wrapper component, and undoes or redoes both together.
 */
using UnityEngine;
using UnityEngine.Assertions;

namespace TALLELIX.DesignPattern.Command
{
    public class Mn_CommandMoveTest : MonoBehaviour
    {
        [SerializeField] Mn_GameCommandInvoker _commandTrackerAsComponent;
        [SerializeField] Mn_GameCommandInvokerWrap _commandTrackerAsGameObject;
        GameCommandInvoker _commandTracker;

        Transform _asComponentTransform => _commandTrackerAsComponent.transform;
        Transform _asGameObjectTransform => _commandTrackerAsGameObject.transform;

        private void Start()
        {
            // Fetched in Start because the wrapper creates its invoker in Awake, which Unity runs
            // first.
            _commandTracker = _commandTrackerAsGameObject.GetCommandTracker();
        }

        private void Update()
        {
            // WASD moves the component's own transform and the arrow keys move the wrapper's, one
            // unit per key press.
            Move(KeyCode.W, _commandTrackerAsComponent, _asComponentTransform, 0, 1);
            Move(KeyCode.S, _commandTrackerAsComponent, _asComponentTransform, 0, -1);
            Move(KeyCode.A, _commandTrackerAsComponent, _asComponentTransform, -1, 0);
            Move(KeyCode.D, _commandTrackerAsComponent, _asComponentTransform, 1, 0);

            Move(KeyCode.UpArrow, _commandTracker, _asGameObjectTransform, 0, 1);
            Move(KeyCode.DownArrow, _commandTracker, _asGameObjectTransform, 0, -1);
            Move(KeyCode.LeftArrow, _commandTracker, _asGameObjectTransform, -1, 0);
            Move(KeyCode.RightArrow, _commandTracker, _asGameObjectTransform, 1, 0);

            // Z undoes the latest move in each history separately; Y is checked only when Z is not
            // pressed in the same frame.
            if (Input.GetKeyDown(KeyCode.Z))
            {
                _commandTrackerAsComponent.Undo();
                _commandTracker.Undo();
            }
            else if (Input.GetKeyDown(KeyCode.Y))
            {
                _commandTrackerAsComponent.Redo();
                _commandTracker.Redo();
            }
        }

        void Move(KeyCode buttonToPress,
            ICommandInvoker<IGameCommand> tracker,
            Transform movedTransform,
            int x,
            int y)
        {
            // GetKeyDown is true only on the frame the key goes down, so holding a key makes a
            // single move.
            if (!Input.GetKeyDown(buttonToPress)) return;

            tracker.Execute(new GameCommandMove(movedTransform, x, y));
        }
    }
}

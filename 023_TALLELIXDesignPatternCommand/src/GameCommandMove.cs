/*
 * Moves a Transform by whole-unit steps along world x and y, and reverses that move.
 */
using UnityEngine;

namespace TALLELIX.DesignPattern.Command
{
    public class GameCommandMove : IGameCommand
    {
        int _deltaX;
        int _deltaY;
        readonly Transform _transform;

        public GameCommandMove(Transform transform, int deltaX, int deltaY)
        {
            _transform = transform;
            _deltaX = deltaX;
            _deltaY = deltaY;
        }

        public void Execute()
        {
            _transform.position += Vector3.right * _deltaX + Vector3.up * _deltaY;
        }

        public void Undo()
        {
            // Subtracts the same offset, so undo works relative to wherever the transform now is;
            // a move of (1, 0) is undone by shifting one unit left.
            _transform.position -= Vector3.right * _deltaX + Vector3.up * _deltaY;
        }
    }
}

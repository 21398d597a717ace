using Assets.Scripts.Models;

namespace Assets.Scripts.Extensions
{
    public static class DirectionExtensions
    {
        /// <summary>
        /// None and any other value map to None.
        /// </summary>
        public static Direction Opposite(this Direction direction)
        {
            if (direction == Direction.Right) {
                return Direction.Left;
            }

            if (direction == Direction.Left) {
                return Direction.Right;
            }

            if (direction == Direction.Up) {
                return Direction.Down;
            }

            if (direction == Direction.Down) {
                return Direction.Up;
            }

            return Direction.None;
        }
    }
}

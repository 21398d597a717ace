/*
 * Flips and rotates the four grid directions. In each method, None and any value other than the
 * four map to None. NextCounterClockwise is built from the other two methods, so it changes
 * whenever either of them does.
 */
using Assets.Scripts.Models;

namespace Assets.Scripts.Extensions
{
    public static class DirectionExtensions
    {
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

            // None, and any value outside the four, ends here.
            return Direction.None;
        }

        /// <summary>
        /// A quarter turn clockwise with Y growing upward: Up, Right, Down, Left. None stays None.
        /// </summary>
        public static Direction NextClockwise(this Direction direction)
        {
            switch (direction) {
                case Direction.Up: return Direction.Right;
                case Direction.Right: return Direction.Down;
                case Direction.Down: return Direction.Left;
                case Direction.Left: return Direction.Up;
                default: return Direction.None;
            }
        }

        public static Direction NextCounterClockwise(this Direction direction)
        {
            // E.g. Up turns clockwise to Right, and Right's opposite is Left, so a
            // counterclockwise turn from Up gives Left.
            return direction.NextClockwise().Opposite();
        }
    }
}

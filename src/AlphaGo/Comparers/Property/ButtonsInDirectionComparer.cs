/*
 * Scores a button by how many non-removed buttons lie on the line it points along, walking outward
 * from its own cell, and gives that score to AbstractButtonComparer. CountButtonsByButtonDirection
 * supplies the button's own Direction, while CountButtonsInDirection does the walk for any
 * direction. Each failure case returns -1, below any real count: a null button, Direction.None, a
 * button the board cannot locate, or an unhandled direction.
 */
using System;
using System.Runtime.Serialization;
using Assets.Scripts.Game;
using Assets.Scripts.Models;
using Button = Assets.Scripts.Game.Button;
using JetBrains.Annotations;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class ButtonsInDirectionComparer : AbstractButtonComparer
    {
        public override string
            Name => nameof(ButtonsInDirectionComparer);

        public ButtonsInDirectionComparer(
            bool stronger,
            SortType sortType
        )
            : base(
                stronger,
                sortType,
                CountButtonsByButtonDirection
            )
        {
        }

        public static int CountButtonsByButtonDirection(
            [CanBeNull] Button button
        )
        {
            if (button == null)
            {
                return -1;
            }

            return CountButtonsInDirection(
                button,
                button.Direction
            );
        }

        public static int CountButtonsInDirection(
            Button button,
            Direction direction
        )
        {
            if (direction == Direction.None)
            {
                return -1;
            }

            if (!button.GameBoard.TryGetLocation(
                    button,
                    out var currentLocation
                ))
            {
                return -1;
            }

            Location IncrementX(
                Location location,
                int modifier
            )
            {
                location.X += modifier;
                return location;
            }

            Location IncrementY(
                Location location,
                int modifier
            )
            {
                location.Y += modifier;
                return location;
            }

            // Left and Right step along X, and every other direction steps along Y.
            var incrementMethod = direction == Direction.Left ||
                                  direction ==
                                  Direction.Right
                ? (Func<Location, int, Location>) IncrementX
                : IncrementY;

            int modifyer;
            switch (direction)
            {
                case Direction.Left:
                case Direction.Down:
                    modifyer = -1;
                    break;
                case Direction.Up:
                case Direction.Right:
                    modifyer = 1;
                    break;
                default:
                    return -1;
            }

            var count = 0;
            // The step comes before the lookup, so the button's own cell is never counted. For
            // example, a button at X=2 pointing Left checks X=1 and then X=0, adding one for each
            // occupied, non-removed cell.
            do
            {
                currentLocation = incrementMethod(
                    currentLocation,
                    modifyer
                );

                if (button.GameBoard.TryGetButton(
                        currentLocation,
                        out var nextButton
                    ) &&
                    !nextButton.Removed)
                {
                    count++;
                }
            }
            // The bounds test runs after the lookup, so the first location past Level's default
            // bounds is still looked up once before the loop ends.
            while (
                Level.InDefaultBounds(ref currentLocation)
            );

            return count;
        }
    }
}

/*
 * Scores a button by how many remaining buttons on its board point at it along a shared row or
 * column, and gives that score to AbstractButtonComparer. The lambda locates the button and keeps
 * the remaining buttons that have a direction and a location. It then tests each one's direction
 * against the target's coordinates. A null or unlocatable button scores -1. Distance and any
 * buttons in between play no part.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Assets.Scripts.Game;
using Assets.Scripts.Models;
using JetBrains.Annotations;

namespace Assets.Scripts.AlphaGo.Comparers.Property
{
    [Serializable]
    [DataContract]
    public sealed class ButtonsPointingAtComparer : AbstractButtonComparer
    {
        public ButtonsPointingAtComparer(
            bool stronger,
            SortType sortType
        )
            : base(
                stronger,
                sortType,
                button =>
                {
                    if (button == null)
                    {
                        return -1;
                    }

                    if (!button.GameBoard.TryGetLocation(
                            button,
                            out var buttonLocation
                        ))
                    {
                        return -1;
                    }

                    // The button never counts itself, because every case needs a strict difference
                    // on one axis.
                    return button.GameBoard.RemainingButtonsEnumerable()
                        .Where(remainingButton =>
                            remainingButton.Direction !=
                            Direction.None
                        )
                        .Where(remainingButton =>
                        {
                            if (!remainingButton.GameBoard
                                .TryGetLocation(
                                    remainingButton,
                                    out var remainingButtonLocation
                                ))
                            {
                                // Buttons the board cannot place are left out of the count.
                                return false;
                            }

                            switch (remainingButton.Direction)
                            {
                                // A Left-pointing button counts when it sits to the right on the
                                // same row. For example, a target at X=1 and a pointer at X=4 with
                                // equal Y counts.
                                case Direction.Left:
                                    return buttonLocation.X <
                                           remainingButtonLocation.X &&
                                           buttonLocation.Y ==
                                           remainingButtonLocation.Y;
                                case Direction.Right:
                                    return remainingButtonLocation.X <
                                           buttonLocation.X &&
                                           buttonLocation.Y ==
                                           remainingButtonLocation.Y;
                                // Up counts when the pointer has a smaller Y in the same column,
                                // so Y grows toward Up here, matching the +1 step for Up in
                                // ButtonsInDirectionComparer.
                                case Direction.Up:
                                    return remainingButtonLocation.X ==
                                           buttonLocation.X &&
                                           remainingButtonLocation.Y <
                                           buttonLocation.Y;
                                // Down mirrors Up, so the pointer's Y must be greater than the
                                // target's.
                                case Direction.Down:
                                    return remainingButtonLocation.X ==
                                           buttonLocation.X &&
                                           buttonLocation.Y <
                                           remainingButtonLocation.Y;
                                default:
                                    return false;
                            }
                        })
                        .Count();
                }
            )
        {
        }

        public override string Name =>
            nameof(ButtonsPointingAtComparer);
    }
}

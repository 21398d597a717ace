/*
 * Maps a button state to the single value that combines its type and, for directional types, its
 * direction. Destroy, Disable, Next and Follow each pair with Up, Right, Down or Left to give one
 * of four values; every other listed type maps to the same-named value whatever its direction. A
 * null state gives None, like a state of type None, and any type or direction outside these cases
 * throws ArgumentException.
 */
using System;

namespace Assets.Scripts.AlphaGo.Models
{
    public static class ButtonStateExtensions
    {
        /// <summary>
        /// Example: a Disable state pointing Left gives DisableLeft, while a Key state gives Key
        /// for any direction.
        /// </summary>
        public static ButtonAndDirection ButtonAndDirection(this Game.ButtonState buttonState)
        {
            // A missing state is treated as an empty cell rather than an error.
            if (null == buttonState) return Models.ButtonAndDirection.None;

            switch (buttonState.Type)
            {
                case Scripts.Models.ButtonType.None:
                    return Models.ButtonAndDirection.None;

                case Scripts.Models.ButtonType.Destroy:
                    // Each inner switch ends every section in return or throw, as C# allows no
                    // fall-through, so the outer case needs no break.
                    switch (buttonState.Direction)
                    {
                        case Scripts.Models.Direction.Up:
                            return Models.ButtonAndDirection.DestroyUp;
                        case Scripts.Models.Direction.Right:
                            return Models.ButtonAndDirection.DestroyRight;
                        case Scripts.Models.Direction.Down:
                            return Models.ButtonAndDirection.DestroyDown;
                        case Scripts.Models.Direction.Left:
                            return Models.ButtonAndDirection.DestroyLeft;
                        default:
                            // Reached for a direction other than the four handled; the message
                            // uses the state's ToString.
                            throw new ArgumentException(string.Format("Cannot understand {0}.", buttonState));
                    }
                case Scripts.Models.ButtonType.Disable:
                    switch (buttonState.Direction)
                    {
                        case Scripts.Models.Direction.Up:
                            return Models.ButtonAndDirection.DisableUp;
                        case Scripts.Models.Direction.Right:
                            return Models.ButtonAndDirection.DisableRight;
                        case Scripts.Models.Direction.Down:
                            return Models.ButtonAndDirection.DisableDown;
                        case Scripts.Models.Direction.Left:
                            return Models.ButtonAndDirection.DisableLeft;
                        default:
                            throw new ArgumentException(string.Format("Cannot understand {0}.", buttonState));
                    }
                case Scripts.Models.ButtonType.Next:
                    switch (buttonState.Direction)
                    {
                        case Scripts.Models.Direction.Up:
                            return Models.ButtonAndDirection.NextUp;
                        case Scripts.Models.Direction.Right:
                            return Models.ButtonAndDirection.NextRight;
                        case Scripts.Models.Direction.Down:
                            return Models.ButtonAndDirection.NextDown;
                        case Scripts.Models.Direction.Left:
                            return Models.ButtonAndDirection.NextLeft;
                        default:
                            throw new ArgumentException(string.Format("Cannot understand {0}.", buttonState));
                    }
                case Scripts.Models.ButtonType.Follow:
                    switch (buttonState.Direction)
                    {
                        case Scripts.Models.Direction.Up:
                            return Models.ButtonAndDirection.FollowUp;
                        case Scripts.Models.Direction.Right:
                            return Models.ButtonAndDirection.FollowRight;
                        case Scripts.Models.Direction.Down:
                            return Models.ButtonAndDirection.FollowDown;
                        case Scripts.Models.Direction.Left:
                            return Models.ButtonAndDirection.FollowLeft;
                        default:
                            throw new ArgumentException(string.Format("Cannot understand {0}.", buttonState));
                    }
                // From here on the direction is not read, so two Key states that differ only in
                // direction give the same value.
                case Scripts.Models.ButtonType.Key:
                    return Models.ButtonAndDirection.Key;
                case Scripts.Models.ButtonType.Half:
                    return Models.ButtonAndDirection.Half;
                case Scripts.Models.ButtonType.First:
                    return Models.ButtonAndDirection.First;
                case Scripts.Models.ButtonType.NearNothing:
                    return Models.ButtonAndDirection.NearNothing;
                case Scripts.Models.ButtonType.Empty:
                    return Models.ButtonAndDirection.Empty;
                case Scripts.Models.ButtonType.Inside:
                    return Models.ButtonAndDirection.Inside;
                case Scripts.Models.ButtonType.Erase:
                    return Models.ButtonAndDirection.Erase;
                case Scripts.Models.ButtonType.Last:
                    return Models.ButtonAndDirection.Last;
                case Scripts.Models.ButtonType.Twice_First:
                    return Models.ButtonAndDirection.Twice_First;
                case Scripts.Models.ButtonType.Twice_Second:
                    return Models.ButtonAndDirection.Twice_Second;
                case Scripts.Models.ButtonType.Solid:
                    return Models.ButtonAndDirection.Solid;
                case Scripts.Models.ButtonType.Lock:
                    return Models.ButtonAndDirection.Lock;
                case Scripts.Models.ButtonType.Swap:
                    return Models.ButtonAndDirection.Swap;
                // Reached for any type with no case above.
                default:
                    throw new ArgumentException(string.Format("Cannot understand {0}.", buttonState));
            }
        }
    }
}

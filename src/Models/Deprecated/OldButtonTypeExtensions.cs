/*
 * Translates legacy OldButtonType values into Button instances of the current model. TryGetButton
 * is the public entry point: it calls ButtonForType, which builds a new Button for each recognised
 * value, and reports success by whether the result is non-null. Directional legacy values split
 * into a ButtonType plus a Direction, while the rest map to a single ButtonType.
 */
namespace Assets.Scripts.Models.Deprecated
{
    public static class OldButtonTypeExtensions
    {
        /// <summary>
        /// Returns false and sets button to null for Void or any value with no case below;
        /// otherwise returns true with a newly created Button. For example, DisableButtonLeft
        /// yields true and a Button of type Disable facing Left.
        /// </summary>
        public static bool TryGetButton(this OldButtonType buttonType, out Button button)
        {
            button = ButtonForType(buttonType);
            return button != null;
        }

        /// <summary>
        /// Each call constructs a new Button, so two results never share an instance.
        /// </summary>
        private static Button ButtonForType(OldButtonType buttonType)
        {
            switch (buttonType)
            {
                // Void means no button, so it gives null just like an unrecognised value.
                case OldButtonType.Void:
                    return null;
                // The sixteen directional cases follow one pattern: the name's prefix picks the
                // ButtonType (Destroy, Disable, Next or Follow) and its suffix picks the
                // Direction.
                case OldButtonType.DestroyButtonUp:
                    return new Button(ButtonType.Destroy, Direction.Up);
                case OldButtonType.DestroyButtonRight:
                    return new Button(ButtonType.Destroy, Direction.Right);
                case OldButtonType.DestroyButtonDown:
                    return new Button(ButtonType.Destroy, Direction.Down);
                case OldButtonType.DestroyButtonLeft:
                    return new Button(ButtonType.Destroy, Direction.Left);
                case OldButtonType.DisableButtonUp:
                    return new Button(ButtonType.Disable, Direction.Up);
                case OldButtonType.DisableButtonRight:
                    return new Button(ButtonType.Disable, Direction.Right);
                case OldButtonType.DisableButtonDown:
                    return new Button(ButtonType.Disable, Direction.Down);
                case OldButtonType.DisableButtonLeft:
                    return new Button(ButtonType.Disable, Direction.Left);
                case OldButtonType.NextButtonUp:
                    return new Button(ButtonType.Next, Direction.Up);
                case OldButtonType.NextButtonRight:
                    return new Button(ButtonType.Next, Direction.Right);
                case OldButtonType.NextButtonDown:
                    return new Button(ButtonType.Next, Direction.Down);
                case OldButtonType.NextButtonLeft:
                    return new Button(ButtonType.Next, Direction.Left);
                case OldButtonType.FollowButtonUp:
                    return new Button(ButtonType.Follow, Direction.Up);
                case OldButtonType.FollowButtonRight:
                    return new Button(ButtonType.Follow, Direction.Right);
                case OldButtonType.FollowButtonDown:
                    return new Button(ButtonType.Follow, Direction.Down);
                case OldButtonType.FollowButtonLeft:
                    return new Button(ButtonType.Follow, Direction.Left);
                case OldButtonType.Key:
                    return new Button(ButtonType.Key);
                case OldButtonType.Half:
                    return new Button(ButtonType.Half);
                case OldButtonType.First:
                    return new Button(ButtonType.First);
                case OldButtonType.NearNothing:
                    return new Button(ButtonType.NearNothing);
                case OldButtonType.Empty:
                    return new Button(ButtonType.Empty);
                case OldButtonType.Inside:
                    return new Button(ButtonType.Inside);
                case OldButtonType.Erase:
                    return new Button(ButtonType.Erase);
                case OldButtonType.Last:
                    return new Button(ButtonType.Last);
                // Two legacy names do not match the new ones: Twice becomes Twice_First and Click
                // becomes Solid.
                case OldButtonType.Twice:
                    return new Button(ButtonType.Twice_First);
                case OldButtonType.Click:
                    return new Button(ButtonType.Solid);
                case OldButtonType.Lock:
                    return new Button(ButtonType.Lock);
                case OldButtonType.Swap:
                    return new Button(ButtonType.Swap);
                // A value outside the listed cases, such as an integer cast to the enum with no
                // named member, falls through to null rather than throwing.
                default:
                    return null;
            }
        }
    }
}

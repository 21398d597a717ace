/*
 * Stores a button type and a direction on a Unity object so a level-editor slot can hold a button,
 * copy one from a Button model or another holder, reset it, and turn it back into a Button.
 */
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using UnityEngine;

namespace Assets.Scripts.UI.LevelEditor
{
    public sealed class ButtonData : MonoBehaviour
    {
        // ReSharper disable once InconsistentNaming
        public ButtonType ButtonType;
        public Direction Direction;

        public void CopyFrom(Button other)
        {
            if (other == null)
            {
                this.Log("Cannot copy from null ButtonData.");
                return;
            }
            ButtonType = other.Type;
            // Button.Direction is nullable, so a missing direction is stored as Direction.None;
            // ToButton turns None back into null.
            Direction = other.Direction ?? Direction.None; // If null, None.
        }

        public void CopyFrom(ButtonData other)
        {
            // Unity's object truth test also rejects a destroyed ButtonData, not only a null
            // reference.
            if (!other)
            {
                this.Log("Cannot copy from a null ButtonData.");
                return;
            }
            ButtonType = other.ButtonType;
            Direction = other.Direction;
        }

        public void Clear()
        {
            ButtonType = ButtonType.None;
            Direction = Direction.None;
        }

        public Button ToButton()
        {
            var direction = Direction == Direction.None ? default(Direction?) : Direction;
            return new Button(ButtonType, direction);
        }
        
        /// <summary>
        /// The holder is valid if either field is set, so type None with a real direction still
        /// counts as valid.
        /// </summary>
        public bool IsValid() => ButtonType != ButtonType.None || Direction != Direction.None;

        public override string ToString() =>
            $"{{\"{nameof(ButtonType)}\": {ButtonType}, " +
            $"\"{nameof(Direction)}\": {Direction}}}";
    }
}

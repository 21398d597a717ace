using Assets.Scripts.Models;

namespace Assets.Scripts.Extensions
{
    public static class ButtonTypeExtensions
    {
        /// <summary>
        /// Only the four arrow types count; every other type, including any added later, returns
        /// false.
        /// </summary>
        public static bool Directional(this ButtonType buttonType)
        {
            switch (buttonType) {
                case ButtonType.Up:
                case ButtonType.Down:
                case ButtonType.Left:
                case ButtonType.Right:
                    return true;
                default:
                    return false;
            }
        }
    }
}

using Assets.Scripts.Models;

namespace Assets.Scripts.Extensions
{
    public static class ButtonTypeExtensions
    {
        /// <summary>
        /// Only the four directional types (Destroy, Disable, Next, Follow) count; every other type, including any added later, returns
        /// false.
        /// </summary>
        public static bool Directional(this ButtonType buttonType)
        {
            switch (buttonType) {
                case ButtonType.Destroy:
                case ButtonType.Disable:
                case ButtonType.Next:
                case ButtonType.Follow:
                    return true;
                default:
                    return false;
            }
        }
    }
}

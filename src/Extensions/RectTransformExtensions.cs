using UnityEngine;

namespace Assets.Scripts.Extensions
{
    public static class RectTransformExtensions
    {
        public static Vector2 GetWorldCenter(this RectTransform transform)
        {
            var corners = new Vector3[4];
            transform.GetWorldCorners(corners);

            // corners[0] and corners[2] are opposite world corners, so their middle is the world
            // centre under any scale and rotation.
            var position = (Vector2) corners[0];
            return (position + (Vector2) corners[2]) / 2;
        }
    }
}

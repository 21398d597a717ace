using UnityEngine;

namespace Assets.Scripts.Extensions
{
    public static class RectTransformExtensions
    {
        public static Vector2 GetWorldCenter(this RectTransform transform)
        {
            var corners = new Vector3[4];
            transform.GetWorldCorners(corners);

            // corners[0] is the world bottom-left, but the size stays local, so scale and rotation
            // are ignored.
            var position = (Vector2) corners[0];
            var rect = transform.rect;
            rect = new Rect(position, rect.size);
            
            return rect.center;
        }
    }
}

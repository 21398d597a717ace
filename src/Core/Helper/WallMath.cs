using UnityEngine;

namespace Assets.Scripts.Core.Helper
{
    public static class WallMath
    {
        /// <summary>
        /// Moves the point onto the nearest point inside the rect.
        /// </summary>
        public static void Clamp(Rect rect, ref Vector2 point)
        {
            point.x = System.Math.Min(System.Math.Max(point.x, rect.xMin), rect.xMax);
            point.y = System.Math.Min(System.Math.Max(point.y, rect.yMin), rect.yMax);
        }
    }
}

/*
 * Maps a pointer event's screen position onto a RectTransform's plane, either in world space or in
 * the rect's local space. Each method returns false when the ray misses that plane. A true result
 * can still lie outside the rect's bounds.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.Extensions
{
    public static class PointerEventDataExtensions
    {
        public static bool TryGetWorldPoint(
            this PointerEventData pointerEventData,
            RectTransform transform,
            out Vector3 worldCoordinate)
        {
            // The camera recorded at the press is used, even for positions reported later in the
            // same gesture.
            return RectTransformUtility.ScreenPointToWorldPointInRectangle(
                transform,
                pointerEventData.position,
                pointerEventData.pressEventCamera,
                out worldCoordinate);
        }

        public static bool TryGetLocalPoint(
            this PointerEventData pointerEventData,
            RectTransform transform,
            out Vector2 localCoordinate)
        {
            return RectTransformUtility.ScreenPointToLocalPointInRectangle(
                transform,
                pointerEventData.position,
                pointerEventData.pressEventCamera,
                out localCoordinate);
        }
    }
}

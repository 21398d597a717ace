/*
 * On Start, scales each direct child of this RectTransform so content laid out for ExpectedWidth
 * by ExpectedHeight matches the rect's actual size. The scale is computed only once, in Start, so
 * later changes to the rect's size are not followed.
 */
using Assets.Scripts.Extensions;
using UnityEngine;

namespace Assets.Scripts.Effects
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class ScaleAllChildren : MonoBehaviour
    {
        public float ExpectedWidth;
        public float ExpectedHeight;

        private void Start()
        {
            var transform = GetComponent<RectTransform>();
            if (!transform) {
                this.Log("No transform found.");
                return;
            }

            var width = transform.rect.width;
            var height = transform.rect.height;

            // E.g. a rect 1080 wide with ExpectedWidth 540 gives an X scale of 2, and Z stays 1. A
            // zero expected size gives an infinite or NaN scale.
            var localScale = new Vector3(width / ExpectedWidth, height / ExpectedHeight, 1);
            var childCount = transform.childCount;

            this.Log("Scaling {0} children to {1}.", childCount, localScale);

            // Only direct children are set; deeper descendants inherit the scale through their
            // parents.
            for (var i = 0; i < childCount; i++) {
                var child = transform.GetChild(i);
                ScaleTransform(child, localScale);
            }
        }

        private void ScaleTransform(Transform transform, Vector3 scale)
        {
            if (!transform) {
                return;
            }

            this.Log("Scaling {0} to {1}.", transform, scale);
            transform.localScale = scale;
        }
    }
}

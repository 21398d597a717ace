/*
 * Finds the sprite shown on a component's GameObject by checking a UI Image first and then a
 * SpriteRenderer. True means one of them was found, even if its sprite is null.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Extensions
{
    public static class MonoBehaviorExtensions
    {
        public static bool TryGetSprite(this MonoBehaviour component, out Sprite sprite)
        {
            sprite = null;

            // Unity's bool test also treats a destroyed component as missing.
            if (!component) {
                return false;
            }

            var image = component.GetComponent<Image>();
            if (image) {
                sprite = image.sprite;
                return true;
            }

            var spriteRenderer = component.GetComponent<SpriteRenderer>();
            if (spriteRenderer) {
                sprite = spriteRenderer.sprite;
                return true;
            }

            return false;
        }
    }
}

/*
 * Fills a RectTransform's area with a solid-colour sprite: a white texture of the rect's size,
 * rounded up, becomes a sprite at one pixel per unit, and the renderer tints it with Color.
 */
using JetBrains.Annotations;
using UnityEngine;
using Math = System.Math;

namespace Assets.Scripts.Utility
{
    [RequireComponent(typeof(SpriteRenderer))]
    [RequireComponent(typeof(RectTransform))]
    public sealed class SimpleSpriteColor : MonoBehaviour
    {
        public Color Color = Color.white;
        private SpriteRenderer _renderer;
        private RectTransform _transform;

        private float Width => _transform.rect.width;
        private float Height => _transform.rect.height;
        /// <summary>
        /// Builds a new texture on every read. A rect 10.5 wide gives an 11-pixel texture, and the
        /// loop fills columns 0 to 10.
        /// </summary>
        private Texture2D WhiteTexture
        {
            get
            {
                float width = Width;
                float height = Height;

                // A texture of its own: the built-in white texture is shared.
                Texture2D texture2D = new Texture2D(1, 1);
                texture2D.Resize((int) Math.Ceiling(width), (int) Math.Ceiling(height));

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        texture2D.SetPixel(x, y, Color.white);
                    }
                }

                texture2D.wrapMode = TextureWrapMode.Repeat;
                texture2D.Apply();

                return texture2D;
            }
        }

        [UsedImplicitly]
        private void Start()
        {
            // The transform is fetched first because Width and Height, and so WhiteTexture, read
            // it.
            _transform = this.GetComponent<RectTransform>();
            _renderer = this.GetComponent<SpriteRenderer>();
            // The sprite rect uses the unrounded size and a centred pivot.
            _renderer.sprite = Sprite.Create(WhiteTexture, new Rect(0, 0, Width, Height), new Vector2(.5f, .5f), 1f);
            _renderer.color = Color;
        }
    }
}

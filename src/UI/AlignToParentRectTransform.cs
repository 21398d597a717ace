/*
 * Positions a RectTransform inside its parent's rect once, when Start runs, by writing
 * anchoredPosition. Horizontally it offsets by half of any spare width. Vertically it offsets by
 * the element's own height plus a gap chosen by Alignment, as a negative y. When the parent is
 * smaller on an axis, the offset on that axis stays zero and a scale ratio is only computed and
 * logged. Later changes to either rect are not followed.
 */
using Assets.Scripts.Extensions;
using UnityEngine;

namespace Assets.Scripts.UI
{
    [RequireComponent(typeof(RectTransform))]
    public sealed class AlignToParentRectTransform : MonoBehaviour
    {
        /// <summary>
        /// Chooses the vertical gap in Center: GameBoard uses half the spare height less 0.5, and
        /// MenuBar uses the whole spare height less 0.25. Any other value uses no gap.
        /// </summary>
        public Alignment Alignment;
        public bool Scale = true;
        private RectTransform _transform;

        private void Start()
        {
            _transform = GetComponent<RectTransform>();
            Center();
        }

        private void Center()
        {
            // A missing parent, or a parent without a RectTransform, leaves the position untouched
            // after a warning.
            var parentGo = _transform.parent?.gameObject;
            if (!parentGo)
            {
                this.LogWarn("Failed to find parent of.");
                return;
            }

            var parentRectTransform = parentGo.GetComponent<RectTransform>();
            if (!parentRectTransform)
            {
                this.LogWarn("Failed to find RectTransform for GameBoard parent.");
                return;
            }

            var parentBounds = parentRectTransform.rect;
            var unityGameBoardBounds = _transform.rect;
            
            // we want to default to the game board being in the middle of the parent.
            const float xPosition = 0f;
            float yPosition = 0f;

            var xRemaining = 0f;
            var yRemaining = 0f;
            
            this.Log("Found parent bounds: [{0}]. GameBoard bounds: [{1}].", parentBounds, unityGameBoardBounds);
            var xScale = 1f;
            var yScale = 1f;

            if (parentBounds.width < unityGameBoardBounds.width)
            {
                this.LogWarn("Parent width {0:00} is less than gameBoard width {1:0.00}.", parentBounds.width,
                    unityGameBoardBounds.width);
                xScale = parentBounds.width / unityGameBoardBounds.width;
            }
            else
            {
                // Example: a parent width of 10 and an element width of 8 give xRemaining 1.
                xRemaining = (parentBounds.width - unityGameBoardBounds.width) / 2f;
            }

            // the way we treat adding offset for the top menu bar is different than the bottom. so we need to handle
            // these independently (rather than just treating them as a top bar).
            if (parentBounds.height < unityGameBoardBounds.height)
            {
                this.LogWarn("Parent height {0:00} is less than gameBoard height {1:0.00}.", parentBounds.height,
                    unityGameBoardBounds.height);
                yScale = parentBounds.height / unityGameBoardBounds.height;
            }
            else
            {
                float yMenuBarOffset;
                switch (Alignment)
                {
                    case Alignment.GameBoard:
                    {
                        // Example: a parent height of 12 and an element height of 8 give 2, which
                        // is reduced to 1.5. At 0.5 or less the gap is kept as it is and only a
                        // warning is logged.
                        yMenuBarOffset = (parentBounds.height - unityGameBoardBounds.height) / 2f;
                        if (0.5f < yMenuBarOffset)
                        {
                            yMenuBarOffset -= 0.5f;
                        }
                        else
                        {
                            this.LogWarn("Not enough space for menu bar! {0:0.00}.", yMenuBarOffset);
                        }

                        break;
                    }
                    case Alignment.MenuBar:
                        // Example: a parent height of 12 and an element height of 8 give 3.75. The
                        // gap turns negative when the spare height is below 0.25.
                        yMenuBarOffset = parentBounds.height - unityGameBoardBounds.height - 0.25f;
                        break;
                    default:
                        this.LogWarn("Expected Alignment to be GameBoard or MenuBar, but was {0}.", Alignment);
                        yMenuBarOffset = 0f;
                        break;
                }

                // Example: the GameBoard case above gives -(8 + 1.5) = -9.5, and the MenuBar case
                // gives -(8 + 3.75) = -11.75.
                yRemaining = -(unityGameBoardBounds.height + yMenuBarOffset);
            }

            this.Log("Found XScale: {0:0.00}, YScale: {1:0.00}.", xScale, yScale);
            var centerPoint = new Vector2(xPosition + xRemaining, yPosition + yRemaining);
            this.Log("New anchor found: [{0}].", centerPoint);
            _transform.anchoredPosition = centerPoint;
        }
    }
}

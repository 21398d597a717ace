/*
 * On start, moves a CanvasScaler's width-or-height match toward width when the screen is narrower
 * than TargetAspectRatio, and leaves it alone otherwise.
 */
using Assets.Scripts.Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Math = System.Math;

namespace Assets.Scripts.Utility
{
    [System.Serializable]
    [RequireComponent(typeof(CanvasScaler))]
    public sealed class ScreenAdjustor : MonoBehaviour
    {
        public float TargetAspectRatio = 0.5625f; // 9:16 inverse.
        private Canvas _canvas;
        private CanvasScaler _scaler;

        [UsedImplicitly]
        private void Start()
        {
            _scaler = this.GetComponent<CanvasScaler>();
            ResizeOnInit();
        }

        private void ResizeOnInit()
        {
            float resolutionX = Screen.width;
            float resolutionY = Screen.height;
            float aspectRatio = resolutionX / resolutionY;
            float aspectRatioFactor = TargetAspectRatio / aspectRatio;

            // Equal or wider screens give a factor of at most 1: a 3:4 tablet has width/height
            // 0.75, so 0.5625 / 0.75 = 0.75.
            if (aspectRatioFactor <= 1)
            {
                this.Log("Ignoring screen adjustment for device with screen resolution [{0}, {1}], aspect ration [{2:0.0000}].", resolutionX, resolutionY, aspectRatio);
            }
            else
            {
                // For a 1080 by 2400 screen the ratio is 0.45, the factor 1.25 and the difference
                // 0.25, so the match becomes 0.75, leaning from height (1) toward width (0).
                float difference = aspectRatioFactor - 1;
                float newMatch = (float) Math.Min(1d, 1d - difference);
                float currentMatch = _scaler.matchWidthOrHeight;

                this.Log("Adjusting match from [{0:0.0000}] to [{1:0.0000}] based on aspect ratio [{2:0.0000}] differing from target [{3:0.0000}]. Found screen size [{4}, {5}].", currentMatch, newMatch, TargetAspectRatio, aspectRatio, resolutionX, resolutionY);

                _scaler.matchWidthOrHeight = newMatch;
            }
        }
    }

}

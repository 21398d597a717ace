/*
 * Limits auto-rotation to portrait and upside-down portrait, set once when Start runs through
 * global Screen settings.
 */
using UnityEngine;

namespace Assets.Scripts.UI
{
    public sealed class VerticalScreenLock : MonoBehaviour
    {
        private void Start()
        {
            Screen.orientation = ScreenOrientation.AutoRotation;
            Screen.autorotateToPortrait = true;
            Screen.autorotateToPortraitUpsideDown = true;
            Screen.autorotateToLandscapeLeft = false;
            Screen.autorotateToLandscapeRight = false;
        }
    }
}

/*
 * Turns off multi-touch input at startup so that only one touch is reported.
 */
using Assets.Scripts.Extensions;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.Utility
{
    [System.Serializable]
    public sealed class DisableMultiTouch : MonoBehaviour
    {
        [UsedImplicitly]
        public void Start()
        {
            bool multitouchEnabled = Input.multiTouchEnabled;
            // The log always names false as the new value, even when multi-touch was already off.
            this.Log("Changing Multitouch from {0} to {1}.", multitouchEnabled, false);

            if (multitouchEnabled)
            {
                Input.multiTouchEnabled = false;
            }
        }
    }
}

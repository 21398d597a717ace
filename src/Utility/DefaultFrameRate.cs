/*
 * Raises the application's frame-rate cap to TargetFrameRate at startup, never lowering it, and
 * turns vSync off when it does so.
 */
using Assets.Scripts.Extensions;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.Utility
{
    public sealed class DefaultFrameRate : MonoBehaviour
    {
        [UsedImplicitly]
        private void Start()
        {
            int currentTargetFrameRate = Application.targetFrameRate;

            // The default cap of -1 is below 60 and so gets raised; vSync is zeroed because Unity
            // ignores targetFrameRate while vSyncCount is above zero.
            if (currentTargetFrameRate < TargetFrameRate)
            {
                int vsyncCount = QualitySettings.vSyncCount;

                this.Log("Setting target frame rate from {0} to {1}. Updating Vsync from {2} to {3}.", currentTargetFrameRate, TargetFrameRate, vsyncCount, 0);
                Application.targetFrameRate = TargetFrameRate;
                QualitySettings.vSyncCount = 0;
            }
            else
            {
                this.Log("Application frame rate [{0}] is already equal or higher than target [{1}].", currentTargetFrameRate, TargetFrameRate);
            }
        }

        public int TargetFrameRate = 60;
    }
}

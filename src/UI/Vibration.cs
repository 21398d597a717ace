/*
 * Plays vibration and haptic feedback through NiceVibrations, gated by the vibration setting in
 * persisted game settings. Start loads the persistence and, once per process, detects the platform
 * and initializes iOS haptics; every public method goes through Trigger, which reads the setting
 * at call time.
 */
using System;
using Assets.Scripts.Extensions;
using JetBrains.Annotations;
using MoreMountains.NiceVibrations;
using UnityEngine;

namespace Assets.Scripts.UI
{
    public sealed class Vibration : MonoBehaviour
    {
        [UsedImplicitly]
        private void Start()
        {
            _persistence = Persistence.Persistence.Load(this);

            if (!OneTimeInitialized)
            {
                if (MMVibrationManager.Android()) this.Log("Android detected.");
                else if (MMVibrationManager.iOS())
                {
                    MMVibrationManager.iOSInitializeHaptics();
                    this.Log("iOS detected.");
                }
                else this.Log("Unknown platform.");

                if (!MMVibrationManager.HapticsSupported()) this.Log("Haptics not supported.");

                OneTimeInitialized = true;
            }
        }

        public void Vibrate() => Trigger(MMVibrationManager.Vibrate);

        public void Success() => Trigger(() => { MMVibrationManager.Haptic(HapticTypes.Success); });

        public void Warning() => Trigger(() => { MMVibrationManager.Haptic(HapticTypes.Warning); });

        public void Failure() => Trigger(() => { MMVibrationManager.Haptic(HapticTypes.Failure); });

        private void Trigger([NotNull] Action vibration)
        {
            if (!VibrationEnabled) return;
            vibration();
        }

        /// <summary>
        /// Any missing link, such as persistence not yet loaded before Start, no DAO or no
        /// settings, counts as disabled.
        /// </summary>
        private bool VibrationEnabled => _persistence?.GameSettingsDao?.Get()?.VibrationEnabled ?? false;

        /// <summary>
        /// Static, so platform detection and iOS haptics setup run only for the first instance to
        /// Start.
        /// </summary>
        private static bool OneTimeInitialized;
        private Persistence.Persistence _persistence;
    }
}

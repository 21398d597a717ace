// Stand-in for MoreMountains' NiceVibrations manager. There is no phone here, so it answers as on a
// desktop (no Android, no iOS, no haptics) and prints one line for each vibration or haptic.
using System;

namespace MoreMountains.NiceVibrations
{
    public static class MMVibrationManager
    {
        public static bool Android() => false;

        public static bool iOS() => false;

        public static void iOSInitializeHaptics()
        {
        }

        public static bool HapticsSupported() => false;

        public static void Vibrate() => Console.WriteLine("[vibration] Vibrate");

        public static void Haptic(HapticTypes type) => Console.WriteLine($"[vibration] {type}");
    }
}

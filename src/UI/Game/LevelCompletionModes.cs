/*
 * Holds the three completion modes counted as endless, for callers to test membership against.
 */
using System.Collections.Generic;

namespace Assets.Scripts.UI.Game
{
    public static class LevelCompletionModes
    {
        public static readonly HashSet<LevelCompletionMode> EndlessCompletionModes = new HashSet<LevelCompletionMode>
        {
            LevelCompletionMode.EndlessFuture,
            LevelCompletionMode.EndlessRegret,
            LevelCompletionMode.EndlessFrustration,
        };
    }
}

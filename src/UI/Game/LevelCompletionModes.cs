using System.Collections.Generic;
using Assets.Scripts.Models.Building;

namespace Assets.Scripts.UI.Game
{
    /// <summary>
    /// Completion modes treated as endless, checked by membership in this set.
    /// </summary>
    public static class LevelCompletionModes
    {
        public static readonly HashSet<LevelCompletionMode> EndlessCompletionModes = new HashSet<LevelCompletionMode>
        {
            LevelCompletionMode.PlayButton,
            LevelCompletionMode.TapItem,
            LevelCompletionMode.Triggers,
        };
    }
}

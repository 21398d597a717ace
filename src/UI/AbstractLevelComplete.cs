using Assets.Scripts.UI.Game;
using UnityEngine;

namespace Assets.Scripts.UI
{
    /// <summary>
    /// Base for components that react to a finished level, exposing the completion mode.
    /// </summary>
    public abstract class AbstractLevelComplete : MonoBehaviour, ILevelComplete
    {
        public virtual LevelCompletionMode CompletionMode { get; set; }

        // ReSharper disable once UnusedMember.Global Called from unity inspector.
        public abstract void OnComplete();
    }
}

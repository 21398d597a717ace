/*
 * Exposes a settable completion mode alongside an OnComplete callback.
 */
using Assets.Scripts.UI.Game;

namespace Assets.Scripts.UI
{
  public interface ILevelComplete
  {
    LevelCompletionMode CompletionMode { get; set; }

    void OnComplete();
  }
}

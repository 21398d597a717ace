/*
 * Tells how a button is being used: not at all, by tap or by drag.
 */
namespace Assets.Scripts.UI.Game
{
  public enum ButtonInteractionMode
  {
    None,
    Tap,
    Drag,
  }
}

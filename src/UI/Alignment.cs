/*
 * Selects the alignment target: none, the game board or the menu bar.
 */
namespace Assets.Scripts.UI
{
  public enum Alignment
  {
    None,
    GameBoard,
    MenuBar,
  }
}

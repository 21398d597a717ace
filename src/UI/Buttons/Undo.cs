/*
 * Toolbar undo button, usable after at least one move while the board is interactable or paused by
 * game state. A tap plays the undo sound and asks the board to undo.
 */
namespace Assets.Scripts.UI.Buttons
{
    public sealed class Undo : AbstractUIButton
    {
        protected override bool InternalUseable
        {
            get { return 0 < _gameBoard.MovesMade && (_gameBoard.Interactable || _gameBoard.NonInteractableDueToGameState); }
        }

        public override void Tap()
        {
            _sfx?.ToolbarUndo();
            _gameBoard.Undo();
        }
    }
}

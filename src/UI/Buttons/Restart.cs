/*
 * Toolbar button that restarts the board, which its base class confirms first. Board interaction
 * is turned off while the restart enumerator is stepped one frame at a time. It is usable only
 * after at least one move, while the board is interactable, paused by game state, or showing a
 * modal confirmation.
 */
using System.Collections;

namespace Assets.Scripts.UI.Buttons
{
    public sealed class Restart : AbstractUIButton
    {
        public override void Tap()
        {
            if (Useable)
            {
                _sfx?.ToolbarRestart();

                // Runs on this component, so the restart goes ahead over several frames.
                StartCoroutine(RestartCoroutine());
            }
            else
            {
                OnInvalid();
            }
        }

        protected override bool RequiresConfirmation => true;

        private IEnumerator RestartCoroutine()
        {
            // Cleared before the first step; the finally block turns it back on even if a step
            // throws.
            _gameBoard.Interactable = false;

            try
            {
                var restartEnumerator = _gameBoard.Restart();

                // Each step waits exactly one frame and ignores whatever the inner enumerator
                // yields, so a yielded wait object would not lengthen the delay.
                while (restartEnumerator.MoveNext())
                {
                    yield return null;
                }
            }
            finally
            {
                _gameBoard.Interactable = true;
            }
        }

        protected override bool InternalUseable
        {
            // Listing InModalConfirmation keeps the button usable while a confirmation is on
            // screen.
            get { return 0 < _gameBoard.MovesMade && (_gameBoard.Interactable || 
                                                      _gameBoard.NonInteractableDueToGameState || 
                                                      _gameBoard.InModalConfirmation); }
        }
    }
}

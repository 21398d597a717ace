/*
 * A button that plays a tap sound and switches to level select when tapped, and is usable only
 * while the board shows no modal confirmation.
 */
using Assets.Scripts.UI.LevelSelect;

namespace Assets.Scripts.UI.Buttons
{
    public sealed class LevelSelect : AbstractUIButton
    {
        private GameObserver _observer = null;

        protected override void Start()
        {
            base.Start();
            // Tap uses this without a null check, so Start must run before any tap.
            _observer = GameObserver.Load(this);
        }
        
        public override void Tap()
        {
            // With no sound effects object, the sound is skipped and the switch still happens.
            _sfx?.GenericUiTap();
            _observer.SwitchToLevelSelect(false);
        }

        protected override bool InternalUseable { get { return !_gameBoard.InModalConfirmation; } }
    }
 }

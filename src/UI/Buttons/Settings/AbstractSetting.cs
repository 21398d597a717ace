/*
 * Base settings button that finds Persistence in Start. On tap, if persistence and its
 * GameSettingsDao are present and enabled, it hands UpdateSettings to GameSettingsDao.Update,
 * which reads, changes and saves the settings. The tap sound plays whether or not anything was
 * saved.
 */
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using Assets.Scripts.Persistence;

namespace Assets.Scripts.UI.Buttons.Settings
{
    public abstract class AbstractSetting : AbstractUIButton
    {
        protected Persistence.Persistence _persistence;

        protected override bool InternalUseable
        {
            get { return true; }
        }

        public override void Tap()
        {
            // If any check fails, the tap only plays the sound and nothing is saved.
            if (_persistence != null && 
                _persistence && 
                _persistence.GameSettingsDao != null &&
                _persistence.Enabled)
            {
                _persistence.GameSettingsDao.Update(UpdateSettings);
            }

            _sfx?.GenericUiTap();
        }

        /// <summary>
        /// Receives the stored settings, or the defaults, inside the DAO transaction; the returned
        /// value is what gets written.
        /// </summary>
        protected abstract GameSettings UpdateSettings(GameSettings existing);

        protected override void Start()
        {
            base.Start();
            _persistence = Persistence.Persistence.Load(this);
        }
    }
}

/*
 * Toggle for sound effects: it copies the existing settings, flips SfxEnabled, and updates the
 * displayed state from the new value.
 */
using JetBrains.Annotations;

namespace Assets.Scripts.UI.Buttons.Settings
{
    [UsedImplicitly]
    public sealed class SfxSetting : AbstractBooleanSetting
    {
        protected override Models.GameSettings UpdateSettings(Models.GameSettings existing)
        {
            var updated = new Models.GameSettings.GameSettingsBuilder()
                .WithGameSettings(existing)
                .WithSfxEnabled(!existing.SfxEnabled)
                .Build();

            // The display follows the value about to be written instead of reading persistence
            // again.
            Enabled = updated.SfxEnabled;
            return updated;
        }

        protected override bool GetSetting(Models.GameSettings settings)
        {
            return settings.SfxEnabled;
        }
    }
}

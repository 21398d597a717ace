/*
 * Endless-mode next button: a tap plays the next sound and starts the observer's new-level
 * coroutine without forcing creation, and focus loss or pause runs the base OnDisable while
 * regaining runs OnEnable.
 */
using Assets.Scripts.UI.Game;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.UI.Endless
{
	[JetBrains.Annotations.UsedImplicitly]
	public sealed class NextEndless : AbstractEndlessNextlevel
	{
		[JetBrains.Annotations.UsedImplicitly]
		protected override void OnApplicationFocus(bool hasFocus) {
			if (hasFocus) {
				OnEnable();
			} else {
				OnDisable();
			}
		}

		[JetBrains.Annotations.UsedImplicitly]
		protected override void OnApplicationPause(bool paused) {
			if (paused) {
				OnDisable();
			} else {
				OnEnable();
			}
		}

		protected override void InternalTap() {
			_sfx?.UiNext();
			Observer.StartAsync(() => Observer.PostGenerateNewLevel(forceCreate: false));
		}
	}
}

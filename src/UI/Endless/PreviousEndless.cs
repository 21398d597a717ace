/*
 * Endless-mode previous button: a tap plays a sound and starts the observer's coroutine that
 * reloads the latest unsolved level.
 */
using Assets.Scripts.Models;
using Assets.Scripts.Persistence;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.UI.Endless
{
	[JetBrains.Annotations.UsedImplicitly]
	public sealed class PreviousEndless : AbstractEndlessNextlevel
	{
		protected override void InternalTap() {
			_sfx?.UiLast();
			Observer.StartAsync(() => Observer.PostLoadPreviousEndless());
		}
	}
}

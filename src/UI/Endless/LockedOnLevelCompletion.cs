/*
 * Keeps an endless-mode entry element locked until enough levels are solved, then plays its unlock
 * animation once and opens a swipe direction. Each LateUpdate, until unlocked, it reads the
 * persisted level order and progressions and counts solved levels. It then either calls Lock,
 * which sets the animator to Locked and disables AutoSwipe, or starts the Unlock coroutine. Unlock
 * waits through animator states, fires sound and vibration mid-animation, then enables AutoSwipe
 * and removes Right from the swipe blacklist. Start must run before LateUpdate, since it builds
 * the state machine that Lock and Unlock write.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using Assets.Scripts.Persistence;
using Assets.Scripts.StateMachine;
using Assets.Scripts.UI.Game;
using Assets.Scripts.UI.MainMenu;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using EnumMemberAttribute = System.Runtime.Serialization.EnumMemberAttribute;

namespace Assets.Scripts.UI.Endless
{
	[System.Serializable, JetBrains.Annotations.UsedImplicitly, RequireComponent(typeof(Animator), typeof(AutoSwipe))]
	public sealed class LockedOnLevelCompletion : MonoBehaviour, IPointerUpHandler
	{
		[System.Serializable]
		public enum LockState : byte {
			[EnumMember] None, [EnumMember] Locked, [EnumMember] Unlocked
		}

		public int LevelsRequiredToUnlock = 65;
		public SwipeControl SwipeControl;
		public GameObject Sfx;
		public UnityEngine.SpriteRenderer ToEndless;

		/// <summary>
		/// Reads None until Start has built the state machine.
		/// </summary>
		public LockState CurrentLockState => _animatorState?.Value ?? LockState.None;

		private RectTransform _transform;
		private Animator _animator;
		private AutoSwipe _autoSwipe;
		private Vibration _vibration;
		private DoxSoundEffects _sfx;
		private Persistence.Persistence _persistence;
		private AnimatorEnumStateMachine<LockState> _animatorState;

		private bool? _unlocked;
		/// <summary>
		/// Stays null until the first solved count, which lets LateUpdate tell an unlock already
		/// earned at startup from one earned while watching.
		/// </summary>
		private int? _latestSolvedLevelCount;

		[JetBrains.Annotations.UsedImplicitly]
		private void Awake() {
			if (!SwipeControl) {
				this.LogWarn($"No {nameof(SwipeControl)} assigned.");
			}

			if (!ToEndless) {
				this.LogWarn($"{nameof(ToEndless)} SpriteRenderer is not assigned.");
			}

			if (!Sfx) {
				this.LogWarn($"No {nameof(Sfx)} assigned.");
			}
		}

		[JetBrains.Annotations.UsedImplicitly]
		private void Start() {
			_unlocked = false;
			_latestSolvedLevelCount = null;

			_transform = GetComponent<RectTransform>();
			_animator = GetComponent<Animator>();
			_autoSwipe = GetComponent<AutoSwipe>();
			_vibration = GetComponent<Vibration>();
			_persistence = Persistence.Persistence.Load(this);

			if (Sfx) {
				var instance = Instantiate(Sfx);
				var sfxTransform = instance.transform;
				sfxTransform.SetParent(_transform, false);
				sfxTransform.localPosition = Vector3.zero;

				_sfx = instance.GetComponent<DoxSoundEffects>();
			}

			// Hides the ToEndless sprite with zero alpha; Unlock's finally block restores it to
			// opaque white.
			var color = Color.white;
			color.a = 0.0f;
			ToEndless.color = color;

			_animatorState = new AnimatorEnumStateMachine<LockState>(_animator, LockState.None) { Value = LockState.None };
		}

		[JetBrains.Annotations.UsedImplicitly]
		private void LateUpdate() {
			if (_unlocked == true || !_animator) {
				return;
			}

			if (_persistence?.ProgressionDao == null || _persistence?.LevelDao == null || _persistence?.Enabled != true) {
				return;
			}

			var ordered = _persistence.LevelDao.OrderedLevels;
			// Fewer known levels, or fewer progression records, than required locks before any
			// counting.
			if (ordered.Count < LevelsRequiredToUnlock) {
				Lock();
				return;
			}

			var progressions = _persistence.ProgressionDao.GetAll();
			if (progressions.Count < LevelsRequiredToUnlock) {
				Lock();
				return;
			}

			var solved = 0;
			for (var i = 0; i < ordered.Count; i++) {
				var id = ordered[i];
				// One ordered level without a progression record locks the element for this frame,
				// however many others are solved.
				if (!progressions.TryGetValue(id, out var levelProgression) || levelProgression == null) {
					Lock();
					return;
				}

				if (levelProgression.Availability == LevelAvailability.Solved) {
					solved += 1;
				}
			}

			// Example with 65 required: if the first count is already 70, lastSolved is null and
			// the unlock plays silently; if counts go 64 then 65, lastSolved is 64 and the effects
			// play.
			var shouldTriggerFx = true;
			if (_latestSolvedLevelCount != solved) {
				var lastSolved = _latestSolvedLevelCount;
				_latestSolvedLevelCount = solved;

				this.Log($"Currently have {solved} solved levels, require {LevelsRequiredToUnlock} for unlock.");
				if (lastSolved == null && LevelsRequiredToUnlock <= solved) {
					shouldTriggerFx = false;
				}
			}

			if (solved < LevelsRequiredToUnlock) {
				Lock();
				return;
			}

			// StartCoroutine runs Unlock synchronously up to its first yield, so _unlocked is true
			// before the next LateUpdate and this starts only once.
			StartCoroutine(Unlock(shouldTriggerFx));
		}

		private IEnumerator Unlock(bool shouldTriggerFx = true) {
			try {
				this.Log($"Unlocking with shouldTriggerFx: {shouldTriggerFx}.");
				_animatorState.Value = LockState.Unlocked;
				_unlocked = true;

				// Waits while layer 0 is still in the idle or bounce states, until the animator
				// moves on.
				while (_animator.GetCurrentAnimatorStateInfo(0) is var info && (info.IsName("ToEndlessIdleUnlocked") || info.IsName("AntsyBounce"))) {
					yield return null;
				}
				var fxTriggered = false;
				while (_animator.GetCurrentAnimatorStateInfo(0) is var stateInfo && !stateInfo.IsName("TrueIdle")) {
					// The modulo keeps the 0.55 check on the position within the current loop even
					// when normalizedTime passes 1; fxTriggered is set even when effects are
					// suppressed, so the check succeeds once.
					if (!fxTriggered && 0.55f <= (stateInfo.normalizedTime % 1f) && stateInfo.IsName("EndlessUnlocked")) {
						if (shouldTriggerFx) {
							_sfx?.LockUnlocked();
							_vibration?.Success();
						}
						fxTriggered = true;
					}
					yield return null;
				}

				_autoSwipe.enabled = true;
				// Removes only Right from the blacklist; a null blacklist stays null.
				SwipeControl.Config.BlacklistedDirections = SwipeControl.Config.BlacklistedDirections?.Where(direction => direction != Direction.Right).ToArray();
			} finally {
				ToEndless.color = Color.white;
			}
		}

		private void Lock() {
			_animatorState.Value = LockState.Locked;
			_autoSwipe.enabled = false;
		}

		public void OnInvalid() {
			// Reacts only when the animator's bool parameter named after the Locked member is
			// true.
			if (!_animator || !_animator.GetBool(LockState.Locked.ToString()))
				return;

			if (_vibration)
				_vibration.Failure();

			_animator.SetTrigger("Invalid");
		}

		public void OnPointerUp(PointerEventData eventData) {
			OnInvalid();
		}
	}
}

/*
 * Drives one level-select marker from its level progression. Assigning Progression decides whether
 * the marker accepts taps. Each frame, Update pushes any changed availability into an enum-driven
 * animator state machine. Update does nothing until Start has fetched the components and built
 * that machine. Visibility callbacks pause and resume the animator, and OnInvalid calls Failure on
 * the optional Vibration component.
 */
using System;
using System.Linq;
using Assets.Scripts.Core.Extension;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using Assets.Scripts.StateMachine;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UI.LevelSelect
{
	[RequireComponent(typeof(SpriteRenderer))]
	[RequireComponent(typeof(CircleCollider2D))]
	[RequireComponent(typeof(RectTransform))]
	[RequireComponent(typeof(Animator))]
	public sealed class LevelProgress : MonoBehaviour
	{
		private Animator _animator;
		private AnimatorEnumStateMachine<LevelAvailability> _animatorState;
		private LevelProgression _progression;
		private Vibration _vibration;
		/// <summary>
		/// Last availability sent to the state machine; null until the first sync, so the first
		/// real value is always pushed.
		/// </summary>
		private LevelAvailability? _lastAvailability;

		public bool Interactable { get; private set; }

		public int? LevelId { get; set; }

		public LevelProgression Progression
		{
			get { return _progression; }
			set
			{
				// object.Equals handles null on either side, so assigning an equal progression
				// neither logs nor recomputes Interactable.
				if (object.Equals(value, _progression)) return;

				var previous = _progression;
				_progression = value;

				this.Log("Changing progression for level [{0}] from [{1}] to [{2}].", LevelId, previous?.Availability, value?.Availability);

				// Only open or solved levels accept taps; a missing progression accepts none.
				Interactable = false;
				if (value == null) return;

				switch (value.Availability)
				{
					case LevelAvailability.Available:
					case LevelAvailability.Solved:
						Interactable = true;
						break;
					case LevelAvailability.None:
					case LevelAvailability.Foreshadowed:
					case LevelAvailability.Locked:
						Interactable = false;
						break;
					default:
						this.LogWarn("Cannot process {0}.", value);
						Interactable = false;
						break;
				}
			}
		}

		public Animator Animator { get { return _animator; } }

		public bool Animating
		{
			get
			{
				if (!_animator) return false;
				var info = _animator.GetCurrentAnimatorStateInfo(0);
				// Layer 0's current state has not finished its first pass while normalizedTime is
				// below 1.
				return info.normalizedTime < 1f;
			}
		}

		[UsedImplicitly]
		private void Start()
		{
			_animator = GetComponent<Animator>();
			_vibration = GetComponent<Vibration>();
			// The state machine begins in None until a progression's availability arrives.
			_animatorState = new AnimatorEnumStateMachine<LevelAvailability>(_animator, LevelAvailability.None);
		}

		[UsedImplicitly]
		private void Update()
		{
			if (!_animator || Progression == null || _animatorState == null) return;

			// Push only on change so the animator is not re-driven every frame; going from Locked
			// to Available sends Available once.
			if (!_lastAvailability.HasValue || _lastAvailability.Value != Progression.Availability)
			{
				_animatorState.Value = Progression.Availability;
				_lastAvailability = Progression.Availability;
			}
		}

		[UsedImplicitly]
		private void OnBecameVisible()
		{
			_animator.enabled = true;
		}

		[UsedImplicitly]
		private void OnBecameInvisible()
		{
			// The animator runs only while the renderer is visible to some camera.
			_animator.enabled = false;
		}

		public void OnInvalid()
		{
			// Vibration is not a required component, so a missing one is skipped.
			if (_vibration) _vibration.Failure();
		}

		public override string ToString()
		{
			return new { Progression = _progression, Previous = _lastAvailability }.ToJson();
		}
	}
}

/*
 * Base for tappable UI buttons that turns pointer-down/up pairs into animator triggers and a
 * deferred call to Tap, with an optional two-tap confirmation. A press starts on pointer down only
 * if no other button holds a pending confirmation and Useable is true. The release is checked
 * against the button's collider before counting as a tap. Tap itself runs later in Update through
 * the _shouldTriggerTap flag. Start caches components and animator parameter names, which
 * SetTrigger and the ConfirmationTime setter use to skip triggers the animator lacks. OnDisable,
 * pause and focus loss all share one cleanup path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.UI.Game;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.Buttons
{
    [RequireComponent(typeof(RectTransform), typeof(Animator), typeof(Collider2D))]
    public abstract class AbstractUIButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        /// <summary>
        /// Names of every parameter on the button's Animator, filled in Start; until then it is
        /// empty, so SetTrigger and the Confirming flag do nothing.
        /// </summary>
        private readonly HashSet<string> _animatorParameters;

        public GameObject Sfx;
        protected RectTransform _transform;
        protected Animator _animator;
        protected Animator _overlay;
        protected Animator _underlay;
        protected Collider2D _collider;
        protected UnityGameBoard _gameBoard;
        protected DoxSoundEffects _sfx;
        protected Vibration _vibration;
        /// <summary>
        /// True from an accepted pointer down until the matching pointer up or cleanup; a second
        /// pointer down while it is set is rejected.
        /// </summary>
        private bool _tapping;
        /// <summary>
        /// Set when a release completes a tap; Update consumes it once and calls Tap, so Tap never
        /// runs inside the pointer callback.
        /// </summary>
        private bool _shouldTriggerTap;
        /// <summary>
        /// Non-null while a confirmation-requiring button is waiting for its second tap; the value
        /// orders competing confirmations in OnPointerDown.
        /// </summary>
        private DateTime? _confirmationTime;
        public bool RequiresSfx = true;
        /// <summary>
        /// Fraction of each EnterConfirm animation loop during which a second tap is ignored;
        /// values above 1 are treated as 1.
        /// </summary>
        public float ConfirmTappablePercent = 0.75f;
        public bool RequiresGameBoard = true;
        public string GameBoardTag = "GameBoard";

        /// <summary>
        /// Snapshot taken once in Start of the buttons FindObjectsOfType returns, which are only
        /// the active ones; buttons created later are not in it.
        /// </summary>
        private List<AbstractUIButton> _uiButtons;

        protected AbstractUIButton()
        {
            _animatorParameters = new HashSet<string>();
        }

        [UsedImplicitly]
        protected virtual void OnEnable()
        {
            // Clears any press or pending tap left over from before the component was disabled.
            _tapping = false;
            _shouldTriggerTap = false;
            ConfirmationTime = null;
        }

        [UsedImplicitly]
        protected virtual void OnDisable()
        {
            // Stopping coroutines first means subclass animations such as the settings slide
            // cannot keep running after cleanup.
            StopAllCoroutines();
            if (_tapping)
            {
                // An unfinished press is rolled back in the animator so the button doesn't stay in
                // its pressed pose.
                SetTrigger("TapOrDragCancel");
            }

            // A pending confirmation is cleared; without one, the stale tap triggers are.
            if (ConfirmationTime != null)
            {
                ConfirmationTime = null;
            }
            else
            {
                // Reset trigger states that could have been setup for the button being disabled in the middle
                // of either of these animations.
                // NOTE: These triggers should not have any ill effect on buttons that don't use them.
                // Batching these two triggers into an inverse relationship with ConfirmationTime
                // to keep them as well-contained as possible.
                // Please see animation transitions conditions for more information.
                if (_animator && _animator.isActiveAndEnabled)
                {
                    _animator.ResetTrigger("TapBegin");
                    _animator.ResetTrigger("TapOrDragEnd");
                }
            }

            // These are cleared after the triggers, so a press interrupted here never reaches Tap.
            _tapping = false;
            _shouldTriggerTap = false;
        }

        [UsedImplicitly]
        protected virtual void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                // Because OnDisable is virtual, subclass cleanup such as clearing queued actions
                // also runs on pause.
                OnDisable();
            }
        }

        [UsedImplicitly]
        protected virtual void OnApplicationFocus(bool hasFocus)
        {
            if (!hasFocus)
            {
                // Losing focus gets the same cleanup as pausing, so a finger held down while the
                // app is backgrounded never completes a tap.
                OnDisable();
            }
        }

        /// <summary>
        /// Called from Update one frame-step after a successful release; subclasses put the
        /// button's action here.
        /// </summary>
        public abstract void Tap();

        /// <summary>
        /// Subclasses may want to see <see cref="Useable"/> which checks <see cref="UseableOverride"/>.
        /// </summary>
        protected abstract bool InternalUseable { get; }

        /// <summary>
        /// Null leaves usability to InternalUseable; a value can only narrow it and also silences
        /// the invalid feedback in OnPointerDown.
        /// </summary>
        public bool? UseableOverride { get; set; }

        public bool Useable
        {
            get
            {
                // Worked cases: override null gives InternalUseable, override false always gives
                // false, and override true gives InternalUseable unchanged.
                if (!UseableOverride.HasValue)
                {
                    return InternalUseable;
                }

                return UseableOverride.Value && InternalUseable;
            }
        }

        /// <summary>
        /// Non-null makes Start look for children tagged Underlay and Overlay and warn when the
        /// child count differs.
        /// </summary>
        protected virtual int? ExpectedChildCount
        {
            get { return null; }
        }

        public virtual void Cancel()
        {
            // Nothing to do unless a confirmation is pending; otherwise it is dropped and the game
            // board leaves modal confirmation mode.
            if (ConfirmationTime == null)
            {
                return;
            }

            ConfirmationTime = null;
            _gameBoard.InModalConfirmation = false;
        }

        protected virtual bool InConfirmAnimation
        {
            get
            {
                if (!_animator)
                {
                    return false;
                }

                // Only layer 0 is checked, and normalizedTime keeps growing across loops, so the
                // modulo takes the position within the current loop.
                var state = _animator.GetCurrentAnimatorStateInfo(0);
                // Example with 0.75: normalizedTime 1.5 gives 0.5, still inside the ignored
                // window; 1.9 gives 0.9, so a tap then completes the confirmation.
                return state.IsName("EnterConfirm") &&
                       (state.normalizedTime % 1f) <= Math.Min(1f, ConfirmTappablePercent);
            }
        }

        public DateTime? ConfirmationTime
        {
            get { return _confirmationTime; }
            set
            {
                if (value.HasValue)
                {
                    this.Log("Updating confirmationTime to {0:O}.", value);
                }
                else if (_confirmationTime.HasValue)
                {
                    this.Log("Removing Confirmation time of {0:O}.", _confirmationTime.Value);
                }

                // The Confirming bool is only pushed to an active animator that declares it; the
                // backing field is stored in every case.
                if (!_animator || !_animator.gameObject || !_animator.gameObject.activeSelf ||
                    !_animator.isActiveAndEnabled)
                {
                    if (value.HasValue)
                    {
                        this.Log("Animator currently not active for confirmation time assignment of {0}.", value);
                    }
                }
                else if (_animatorParameters.Contains("Confirming"))
                {
                    _animator.SetBool("Confirming", value != null);
                }

                _confirmationTime = value;
            }
        }

        protected virtual bool RequiresConfirmation
        {
            get { return false; }
        }

        // Standard MonoBehaviour event to assign references.
        protected virtual void Start()
        {
            _animator = GetComponent<Animator>();
            // Parameter names are read once here; parameters added to the controller later are
            // never seen by SetTrigger.
            for (int i = 0; i < _animator.parameterCount; i++)
            {
                string parameterName = _animator.GetParameter(i).name;
                _animatorParameters.Add(parameterName);
            }

            _collider = GetComponent<Collider2D>();
            _transform = GetComponent<RectTransform>();
            _vibration = GetComponent<Vibration>();
            _tapping = false;
            if (RequiresGameBoard)
            {
                _gameBoard = UnityGameBoard.Load(this, GameBoardTag);

                // A missing board is only logged, yet Cancel and the confirmation path dereference
                // _gameBoard.
                if (!_gameBoard)
                {
                    this.LogWarn("Failed to find GameBoard.");
                }
            }

            if (ExpectedChildCount != null)
            {
                int childCount = _transform.childCount;
                if (childCount != ExpectedChildCount.Value)
                {
                    this.LogWarn("Expected {0} children, found {1}.", ExpectedChildCount.Value, childCount);
                }

                for (int i = 0; i < childCount; i++)
                {
                    Transform childTransform = _transform.GetChild(i);
                    // Children are matched by tag, not by order; if several share a tag the last
                    // one found wins.
                    if (childTransform.CompareTag("Underlay"))
                    {
                        _underlay = childTransform.GetComponent<Animator>();
                        if (!_underlay)
                        {
                            this.LogWarn("Found valid Underlay, but no animator.");
                        }
                    }
                    else if (childTransform.CompareTag("Overlay"))
                    {
                        _overlay = childTransform.GetComponent<Animator>();
                        if (!_overlay)
                        {
                            this.LogWarn("Found valid Overlay, but no animator.");
                        }
                    }
                }

                if (!_underlay)
                {
                    this.LogWarn("No Underlay found.");
                }

                if (!_overlay)
                {
                    this.LogWarn("No Overlay found.");
                }
            }

            if (!Sfx)
            {
                if (RequiresSfx)
                {
                    this.LogWarn("No SFX assigned.");
                }
            }
            else
            {
                // The sound prefab is instantiated as a child at the button's local origin, and
                // its DoxSoundEffects component is used for taps and invalid feedback.
                var instance = Instantiate(Sfx);
                Transform instanceTransform = instance.transform;
                instanceTransform.SetParent(_transform, false);
                instanceTransform.localPosition = Vector3.zero;
                _sfx = instance.GetComponent<DoxSoundEffects>();
            }

            _uiButtons = FindObjectsOfType<AbstractUIButton>().ToList();
        }

        [UsedImplicitly]
        private void Update()
        {
            // The flag is cleared before Tap, so an exception in Tap cannot make it fire again
            // next frame.
            if (_shouldTriggerTap)
            {
                _shouldTriggerTap = false;
                this.Log("Triggering.");
                Tap();
                _vibration?.Success();
            }
        }

        /// <summary>
        /// Invalid feedback: sound and failure vibration, then either a quick press-and-cancel on
        /// the main animator or the Invalid trigger on the overlay when one exists.
        /// </summary>
        public virtual void OnInvalid()
        {
            _sfx?.Invalid();
            _vibration?.Failure();

            if (!_overlay)
            {
                // Both triggers are decided from the same state snapshot, so the press is replayed
                // only when the animator is not already in TapBegin or TapEnd.
                var state = _animator.GetCurrentAnimatorStateInfo(0);
                if (!state.IsName("TapBegin"))
                {
                    SetTrigger("TapBegin");
                }

                if (!state.IsName("TapEnd"))
                {
                    SetTrigger("TapOrDragCancel");
                }
            }
            else
            {
                _overlay.SetTrigger("Invalid");
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // Of the active buttons with a pending confirmation, the one confirmed most recently
            // is chosen; destroyed entries are dropped by Unity's null check.
            AbstractUIButton otherButton = _uiButtons
                .Where(uiButton => uiButton)
                .Where(uiButton => uiButton.isActiveAndEnabled)
                .Where(uiButton => uiButton.ConfirmationTime != null)
                .OrderBy(uiButton => uiButton.ConfirmationTime.Value)
                .LastOrDefault();
            // When another button is waiting, this press only cancels it and is consumed; when the
            // latest is this button itself, the press goes on to serve as its second tap.
            if (otherButton != null && otherButton != this)
            {
                this.Log("Canceling confirmation of {0}.", otherButton.gameObject);
                otherButton.Cancel();
                return;
            }

            if (_tapping)
            {
                this.LogWarn("Cleanup didn't happen, still tapping...");
                return;
            }

            if (Useable)
            {
                SetTrigger("TapBegin");
                _tapping = true;
            }
            else
            {
                // Feedback is only given when the button itself reports it can't be used, not when
                // an override has disabled it.
                if (UseableOverride == null)
                {
                    OnInvalid();
                }

                this.Log("Currently not tapping or useable, ignoring input. UseableOverride: {0}.", UseableOverride);
            }
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (_tapping)
            {
                // The finally guarantees the press ends even if finishing the tap throws.
                try
                {
                    InternalFinishTap(eventData);
                }
                finally
                {
                    _tapping = false;
                }
            }
        }

        private void InternalFinishTap(PointerEventData eventData)
        {
            Vector3 point;
            // The release position is projected onto the button's plane; failure to do so counts
            // as a drag away.
            if (!eventData.TryGetWorldPoint(_transform, out point))
            {
                this.Log("Failed to get world point from eventData {0} with transform {1}.", eventData, _transform);
                SetTrigger("TapOrDragCancel");
                return;
            }

            // Releasing outside the collider cancels, so dragging off the button before lifting
            // never taps.
            if (!_collider.OverlapPoint(point))
            {
                SetTrigger("TapOrDragCancel");
                return;
            }

            SetTrigger("TapOrDragEnd");

            // Usability is checked again at release because it can change while the finger is
            // down.
            if (!Useable)
            {
                OnInvalid();
                return;
            }

            // Button requires a second tap.
            if (RequiresConfirmation)
            {
                // First tap: record the time, play the generic tap sound and put the board into
                // modal confirmation; no Tap yet.
                if (ConfirmationTime == null)
                {
                    ConfirmationTime = DateTime.UtcNow;
                    _sfx?.GenericUiTap();
                    _gameBoard.InModalConfirmation = true;
                }
                else if (InConfirmAnimation)
                {
                    // Taps during the early part of the confirm animation are swallowed, and their
                    // triggers are reset so they don't replay later.
                    this.Log("Tapped, but currently in confirm animation - ignoring.");
                    _animator.ResetTrigger("TapOrDragCancel");
                    _animator.ResetTrigger("TapBegin");
                    _animator.ResetTrigger("TapOrDragEnd");
                }
                else
                {
                    this.Log("Already confirmed at {0}, triggering completion.", ConfirmationTime);
                    // Second tap: the confirmation and modal flag are cleared and Tap is scheduled
                    // for the next Update.
                    ConfirmationTime = null;
                    _shouldTriggerTap = true;
                    _gameBoard.InModalConfirmation = false;
                }
            }
            else
            {
                _shouldTriggerTap = true;
            }
        }

        /// <summary>
        /// Null-safe method to set a trigger or log why we failed to do so otherwise.
        /// </summary>
        private void SetTrigger(string trigger)
        {
            // Triggers unknown to the animator are skipped with a log entry instead of being sent
            // to Animator.SetTrigger.
            if (!_animatorParameters.Contains(trigger) || !_animator)
            {
                if (!_animator)
                {
                    this.Log("Animator currently disabled for trigger {0}.", trigger);
                }
                else
                {
                    this.Log("Ignoring trigger {0}, not contained in known parameters: [{1}].", trigger,
                        string.Join(",", _animatorParameters));
                }

                return;
            }

            _animator.SetTrigger(trigger);
        }
    }
}

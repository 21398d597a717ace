/*
 * Completion button for a finished level: it plays a completion animation and, once that has run
 * far enough, takes a tap to move on. OnComplete sets facing, sound and the animator bool from
 * CompletionMode; if it runs before Start has cached the animator, it sets a flag and LateUpdate
 * calls it again later. LateUpdate opens input when the animator reaches TrophySpinning, or when
 * Complete, Trophy or EndGameTrophy has passed InteractionThresholdPercent of its current loop. A
 * press fires TapBegin, or only tints the sprite while spinning. A release over the collider
 * advances through Observer; a release elsewhere cancels. Enable, disable, focus and pause all
 * reset the input flags.
 */
using Assets.Scripts.Extensions;
using Assets.Scripts.StateMachine;
using Assets.Scripts.UI.Game;
using Assets.Scripts.UI.LevelSelect;
using Assets.Scripts.Utility;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.Buttons
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(SpriteRenderer))]
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(Fade))]
    public sealed class NextLevel : AbstractLevelComplete,
                                    IPointerDownHandler,
                                    IPointerUpHandler
    {
        /// <summary>
        /// Share of the current animation loop, from 0 to 1, that must pass before taps count; it
        /// is compared with the fractional part of normalizedTime.
        /// </summary>
        public float InteractionThresholdPercent = 0.5f;

        public GameObject Sfx;

        private LevelCompletionMode _completionMode;

        /// <summary>
        /// Created in Start; each assignment sets the animator bool named after the
        /// LevelCompletionMode member.
        /// </summary>
        private AnimatorEnumStateMachine<LevelCompletionMode> _completionState;

        public GameObserver Observer;

        #region Component State

        private RectTransform _transform;

        private Animator _animator;

        private SpriteRenderer _renderer;

        private Collider2D _collider;

        private Fade _fade;

        private DoxSoundEffects _sfx;

        #endregion

        #region State management

        /// <summary>
        /// _shouldComplete holds an OnComplete call that arrived before the animator was cached.
        /// _canReceiveInput is opened by LateUpdate. _receivingInput marks a press that is between
        /// pointer down and pointer up.
        /// </summary>
        private bool _shouldComplete;
        private bool _canReceiveInput;
        private bool _receivingInput;

        private static readonly string TrophySpinningState = "TrophySpinning";

        #endregion

        public override LevelCompletionMode CompletionMode
        {
            get { return _completionMode; }
            set
            {
                // Setting the mode plays nothing; OnComplete reads it later.
                if (_completionMode == value)
                {
                    return;
                }

                this.Log("Updating completion mode from [{0}] to [{1}].", _completionMode, value);
                _completionMode = value;
            }
        }

        [UsedImplicitly]
        private void Start()
        {
            _transform = GetComponent<RectTransform>();
            _animator = GetComponent<Animator>();
            _renderer = GetComponent<SpriteRenderer>();
            _collider = GetComponent<Collider2D>();
            _fade = GetComponent<Fade>();
            // Starts at None without writing any animator bools.
            _completionState = new AnimatorEnumStateMachine<LevelCompletionMode>(_animator, LevelCompletionMode.None);

            // Unity's bool conversion is also false for a destroyed object, so a destroyed
            // inspector reference is replaced as well.
            if (!Observer)
            {
                Observer = GameObserver.Load(this);
            }

            if (!Sfx)
            {
                this.LogWarn("No SFX assigned.");
            }
            else
            {
                // The prefab copy is parented with worldPositionStays false and centred on the
                // button. _sfx stays null if the copy has no DoxSoundEffects, and every later
                // sound call checks for that.
                var instantiated = Instantiate(Sfx);
                var instantiatedTransform = instantiated.transform;
                instantiatedTransform.SetParent(_transform, false);
                instantiatedTransform.localPosition = Vector3.zero;
                _sfx = instantiated.GetComponent<DoxSoundEffects>();
            }
        }

        [UsedImplicitly]
        private void LateUpdate()
        {
            // The deferred completion runs once and uses up this frame; input gating starts again
            // next frame.
            if (_shouldComplete)
            {
                _shouldComplete = false;
                OnComplete();
                return;
            }

            if (!_animator)
            {
                return;
            }

            // Once open, input stays open until a pointer up, a disable, a focus loss or a pause
            // closes it.
            if (_canReceiveInput)
            {
                return;
            }

            var currentState = _animator.GetCurrentAnimatorStateInfo(0);

            // The spinning state opens input at once, without the threshold check.
            if (currentState.IsName(TrophySpinningState))
            {
                _canReceiveInput = true;
                return;
            }

            // Swallows potential infinite state, e.g. "Complete" or "Trophy"
            if (!currentState.IsName("Complete") &&
                !currentState.IsName("Trophy") &&
                !currentState.IsName("EndGameTrophy"))
            {
                return;
            }

            // The integer part of normalizedTime counts finished loops, so % 1 gives progress
            // within the current loop. With threshold 0.5, 2.3 gives 0.3 and keeps waiting, while
            // 2.7 opens input.
            if (currentState.normalizedTime % 1.0f <= InteractionThresholdPercent)
            {
                return;
            }

            _canReceiveInput = true;
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            // Input stays closed until LateUpdate sees a qualifying state again.
            _canReceiveInput = false;
            _receivingInput = false;
        }

        [UsedImplicitly]
        private void OnDisable()
        {
            // Animator state is read only while the animator is active and enabled.
            if (_animator && _animator.isActiveAndEnabled)
            {
                var currentState = _animator.GetCurrentAnimatorStateInfo(0);

                // A tap left unfinished mid-press gets TapCancel, so the animator can leave the
                // tapping state.
                if (currentState.IsName("TrophyTapping") ||
                    currentState.IsName("Tapping"))
                {
                    _animator.SetTrigger("TapCancel");
                }

                // Trophies shouldn't be able to lose their fade color
                else if (currentState.IsName(TrophySpinningState))
                {
                    // Removes the 0.9 grey tint that OnPointerDown applies while spinning.
                    _renderer.color = Color.white;
                }
            }

            _canReceiveInput = false;
            _receivingInput = false;
        }

        [UsedImplicitly]
        private void OnApplicationFocus(bool hasFocus)
        {
            // Focus and pause reuse the enable and disable handlers, so losing focus mid-press
            // cancels the tap just as disabling does.
            if (hasFocus)
            {
                OnEnable();
            }
            else
            {
                OnDisable();
            }
        }

        [UsedImplicitly]
        private void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                OnDisable();
            }
            else
            {
                OnEnable();
            }
        }

        public override void OnComplete()
        {
            // _animator is set only in Start, so earlier calls are replayed from LateUpdate.
            if (!_animator)
            {
                _shouldComplete = true;
                return;
            }

            this.Log("Completing level with completion mode {0}.", CompletionMode);

            // Clears any press tint before the completion animation plays.
            _renderer.color = Color.white;

            switch (CompletionMode)
            {
                // The only mode that faces left (x scale -1). A mode missing from the switch, such
                // as None, only gets the colour reset.
                case LevelCompletionMode.NeedToCompletePreviousLevel:

                    Rotate(false);

                    if (_sfx)
                    {
                        _sfx.LevelComplete();
                    }

                    _completionState.Value = CompletionMode;
                    break;

                case LevelCompletionMode.Replay:
                case LevelCompletionMode.Ordinary:

                    Rotate(true);

                    if (_sfx)
                    {
                        _sfx.LevelComplete();
                    }

                    _completionState.Value = CompletionMode;
                    break;

                // FinalLevel, UnlockedRow and UnlockedEndless play the row sound;
                // NeedToCompletePreviousLevel, Replay and Ordinary play the level sound.
                case LevelCompletionMode.FinalLevel:

                    Rotate(true);

                    if (_sfx)
                    {
                        _sfx.RowComplete();
                    }

                    _completionState.Value = CompletionMode;
                    break;

                case LevelCompletionMode.UnlockedRow:
                case LevelCompletionMode.UnlockedEndless:

                    Rotate(true);

                    if (_sfx)
                    {
                        _sfx.RowComplete();
                    }

                    _completionState.Value = CompletionMode;
                    break;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!_canReceiveInput)
            {
                _receivingInput = false;
                this.Log("Currently can't receive input.");
                return;
            }

            // A second press, such as another touch, is ignored until the pointer goes up.
            if (_receivingInput)
            {
                this.Log("Currently already receiving input.");
                return;
            }

            _receivingInput = true;

            // While spinning, a press only tints the sprite and TapBegin is not fired.
            if (_animator.GetCurrentAnimatorStateInfo(0)
                         .IsName(TrophySpinningState))
            {
                var newColor = new Color(0.9f, 0.9f, 0.9f, 1f);
                _renderer.color = newColor;
                return;
            }

            _animator.SetTrigger("TapBegin");
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!_canReceiveInput || !_receivingInput)
            {
                this.Log("Pointer up without input, assuming too early of a press. CanReceiveInput={0}.",
                         _canReceiveInput);
                return;
            }

            // For other modes, input closes here until LateUpdate sees a qualifying animator state
            // again.
            if (CompletionMode != LevelCompletionMode.FinalLevel)
            {
                _canReceiveInput = false;
            }
            else
            {
                // Allow the final level to cheat a bit and spin very eagerly for more "juice"
                _canReceiveInput = true;
            }

            _receivingInput = false;

            var currentState = _animator.GetCurrentAnimatorStateInfo(0);
            var isSpinning = currentState.IsName(TrophySpinningState);

            if (isSpinning)
            {
                _renderer.color = Color.white;
            }

            // The release counts only if a world point can be found and it lies inside the
            // collider. Then TapEnd fires, the observer advances with the current mode and the
            // button fades out.
            if (eventData.TryGetWorldPoint(_transform, out var worldPoint) &&
                _collider.OverlapPoint(worldPoint))
            {
                _animator.SetTrigger("TapEnd");
                Observer.NextLevel(CompletionMode);
                _fade?.FadeOut();
            }
            else if (!isSpinning)
            {
                _animator.SetTrigger("TapCancel");
            }
        }

        private void Rotate(bool facingRight)
        {
            // A negative x scale mirrors the sprite horizontally and leaves y unchanged.
            _transform.localScale = facingRight ? new Vector2(1f, 1f) : new Vector2(-1f, 1f);
        }
    }
}

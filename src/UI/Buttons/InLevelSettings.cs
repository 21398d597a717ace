/*
 * Settings button that slides an in-level settings panel horizontally in or out, with decaying
 * bounces. Each Tap flips the slide direction and runs a coroutine. The first tap slides the panel
 * left by SlideAmount and bounces it into place. The next tap moves it back right, with or without
 * bounces depending on BounceOut. While sliding, the button is unusable and the game board is not
 * interactable. The board becomes interactable again only after the panel has gone back out.
 * Enable and Start put the panel back at its original position, hidden, and reset the icon
 * animator.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Core.Math;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using JetBrains.Annotations;
using UnityEngine;
using Math = System.Math;

namespace Assets.Scripts.UI.Buttons
{
    [UsedImplicitly]
    public sealed class InLevelSettings : AbstractUIButton
    {
        public string InLevelSettingsTag = "InLevelSettings";

        /// <summary>
        /// Total time budget for the slide-in plus bounces; 7/6 s by default.
        /// </summary>
        public float SpringAnimationDurationSeconds = 7f / 6f;
        /// <summary>
        /// Time for the straight slide before bouncing starts.
        /// </summary>
        public float TimeToInitialEdgeLatchSeconds = 0.3333333f;
        /// <summary>
        /// Horizontal local distance travelled, negative when moving left.
        /// </summary>
        public float SlideAmount = 10.5f;
        public int NumBounces = 3;
        [Range(0f, 1f)]
        public float InitialBounceHeightMultiplier = 1f / 3f;
        [Range(0f, 1f)]
        public float BounceHeightMultiplier = 1f / 4f;
        [Range(0f, 1f)]
        public float BounceDurationDecrease = 1f / 2f;

        private GameObject _inLevelSettings;
        private Transform _inLevelSettingsTransform;
        private Vector3 _originalInLevelSettingsPosition;
        private bool _sliding;
        /// <summary>
        /// Direction of the last slide; null means the panel is at its start position, hidden.
        /// </summary>
        private Direction? _slideDirection;
        /// <summary>
        /// When true, hiding the panel bounces first and then slides back; when false it slides
        /// straight back over half the spring duration.
        /// </summary>
        public bool BounceOut;

        protected override bool InternalUseable
        {
            get { return !_sliding; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            ResetState();
        }

        protected override void OnDisable()
        {
            // Animator triggers are reset before the base cleanup stops the slide coroutine.
            ResetAnimator();
            base.OnDisable();
        }

        protected override void Start()
        {
            base.Start();
            LoadInLevelSettings();
            if (_inLevelSettings)
            {
                // The panel's starting position is captured once, and ResetState restores it.
                _originalInLevelSettingsPosition = _inLevelSettings.transform.localPosition;
            }

            ResetState();
        }

        private void ResetState()
        {
            this.Log("Resetting state.");
            _sliding = false;
            _slideDirection = null;
            if (_gameBoard)
            {
                // The board is released here in case a slide was interrupted while it was locked.
                _gameBoard.Interactable = true;
            }

            if (_inLevelSettings != null)
            {
                _inLevelSettings.transform.localPosition = _originalInLevelSettingsPosition;
                _inLevelSettings.SetActiveRecursively(false);
            }

            ResetAnimator();
        }

        private void ResetAnimator()
        {
            if (_animator && _animator.isActiveAndEnabled)
            {
                _animator.ResetTrigger("SettingsIconReset");
                _animator.ResetTrigger("SettingSpinBegin");
                _animator.ResetTrigger("TapBegin");
                _animator.ResetTrigger("TapOrDragEnd");
                _animator.ResetTrigger("TapOrDragCancel");
                _animator.ResetTrigger("SettingSpinDone");
                // All icon triggers are cleared, then SettingsIconReset is set so the icon returns
                // to its idle pose.
                _animator.SetTrigger("SettingsIconReset");
            }
        }

        private void LoadInLevelSettings()
        {
            _inLevelSettings = GameObject.FindWithTag(InLevelSettingsTag);
            if (!_inLevelSettings)
            {
                this.LogWarn("Could not find {0}.", InLevelSettingsTag);
                return;
            }

            _inLevelSettingsTransform = _inLevelSettings.GetComponent<Transform>();
            if (!_inLevelSettingsTransform)
            {
                this.LogWarn("Failed to find Transform on {0}.", InLevelSettingsTag);
                return;
            }

            this.Log("Found {0} (hoping for {1}).", _inLevelSettingsTransform, InLevelSettingsTag);
        }

        public override void Tap()
        {
            // Usability is rechecked because Tap runs a frame after the release and a slide may
            // have started since.
            if (!Useable)
            {
                OnInvalid();
                return;
            }

            _sfx?.ToolbarSettings();
            _animator.SetTrigger("SettingSpinBegin");

            _sliding = true;
            // The board stays locked until the coroutine decides otherwise at its end.
            _gameBoard.Interactable = false;
            StartCoroutine(SlideSettings());
        }

        private IEnumerator SlideSettings()
        {
            try
            {
                float directionMultiplier;
                // Null or Right means the panel is hidden, so this tap shows it: activate it and
                // move in the negative x direction.
                if (_slideDirection == null || _slideDirection == Direction.Right)
                {
                    _slideDirection = Direction.Left;
                    _inLevelSettings.SetActiveRecursively(true);
                    directionMultiplier = -1f;
                }
                else if (_slideDirection == Direction.Left)
                {
                    _slideDirection = Direction.Right;
                    directionMultiplier = 1f;
                }
                else
                {
                    this.LogWarn("Unexpected direction {0} for sliding settings, ignoring.", _slideDirection);
                    yield break;
                }

                Direction slideDirection = _slideDirection.Value;
                Vector2 initialPosition = _inLevelSettingsTransform.localPosition;
                // With defaults, showing moves x by -10.5 and hiding by +10.5.
                float totalDistance = SlideAmount * directionMultiplier;
                Vector2 finalPosition = initialPosition;
                finalPosition.x += totalDistance;

                if (slideDirection == Direction.Left)
                {
                    yield return SlideIn(totalDistance, TimeToInitialEdgeLatchSeconds);

                    // Bounce out, which also latches at the end of the bounce.
                    yield return Bounce(slideDirection);
                    // Snapping to the computed end removes any drift left by per-frame steps and
                    // bounce offsets.
                    _inLevelSettingsTransform.localPosition = finalPosition;
                }
                else if (slideDirection == Direction.Right)
                {
                    if (BounceOut)
                    {
                        // Bounce out, then latch to the starting position.
                        yield return Bounce(slideDirection);
                        yield return SlideIn(totalDistance, TimeToInitialEdgeLatchSeconds);
                    }
                    else
                    {
                        // With the default 7/6 s duration this straight return takes about 0.583
                        // s.
                        yield return SlideIn(totalDistance, SpringAnimationDurationSeconds / 2f);
                    }

                    _inLevelSettingsTransform.localPosition = finalPosition;
                }

                this.Log(
                    "Finished rolling settings in from [{0:0.00},{1:0.00}] to [{2:0.00},{3:0.00}], " +
                    "{4:0.00} units in {5:0.00}s. Direction: {6}, direction multiplier: {7}.",
                    initialPosition.x,
                    initialPosition.y,
                    _inLevelSettingsTransform.localPosition.x,
                    _inLevelSettingsTransform.localPosition.y,
                    totalDistance,
                    SpringAnimationDurationSeconds,
                    _slideDirection,
                    directionMultiplier);
                // The board is only interactable again when the panel has been hidden; it stays
                // locked while the panel is showing.
                _gameBoard.Interactable = slideDirection == Direction.Right;
                _animator.ResetTrigger("TapBegin");
                _animator.ResetTrigger("TapOrDragEnd");
                _animator.ResetTrigger("TapOrDragCancel");
                _animator.SetTrigger("SettingSpinDone");
                if (slideDirection == Direction.Right)
                {
                    // The panel is deactivated only after it has moved back out.
                    _inLevelSettings.SetActiveRecursively(false);
                }
            }
            finally
            {
                // Runs on completion, early exit and when the coroutine is stopped, so the button
                // becomes usable again.
                _sliding = false;
            }
        }

        private IEnumerator SlideIn(float totalDistance, float timeToLatchSeconds)
        {
            var elapsedSeconds = 0f;
            while (elapsedSeconds < timeToLatchSeconds)
            {
                float remainingSeconds = timeToLatchSeconds - elapsedSeconds;
                float clampedDeltaTime = ClampDeltaTime(remainingSeconds);
                // Elapsed time advances by the raw frame time; the clamped value is used only for
                // the distance, which ends the loop on the frame that reaches the limit.
                elapsedSeconds += Time.deltaTime;

                // Each step covers the share of the distance matching its clamped time, so the
                // steps add up to exactly totalDistance. Example: 0.3333 s at 0.1 s frames moves
                // by 30%, 30%, 30% and 10%.
                float deltaDistance = totalDistance * clampedDeltaTime / timeToLatchSeconds;
                Vector3 newPosition = _inLevelSettingsTransform.localPosition;
                newPosition.x += deltaDistance;
                _inLevelSettingsTransform.localPosition = newPosition;
                yield return null;
            }
        }

        /// <summary>
        /// Plays a series of bounces relative to the current position as an x offset given by
        /// Parabola, returning to the latched position between bounces.
        /// </summary>
        private IEnumerator Bounce(Direction direction)
        {
            if (direction != Direction.Left && direction != Direction.Right)
            {
                this.LogWarn("Can not bounce toward direction {0}.", direction);
                yield break;
            }

            Vector3 latchedPosition = _inLevelSettingsTransform.localPosition;
            List<Tuple<float, float>> bounceTuples;
            {
                float bounceHeightUnits = SlideAmount * InitialBounceHeightMultiplier;
                // Bounces share the spring time left after the initial latch: 7/6 - 1/3 = 5/6 s
                // with defaults.
                float remainingBounceDuration = SpringAnimationDurationSeconds - TimeToInitialEdgeLatchSeconds;
                // Exponential decay for bounces.
                bounceTuples = new List<Tuple<float, float>>(Math.Max(0, NumBounces));
                for (int i = 0; i < NumBounces; i++)
                {
                    // Each bounce takes the fraction (1 - BounceDurationDecrease) of what remains.
                    // Defaults give about 0.417, 0.208 and 0.104 s, and heights 0.875, 0.219 and
                    // 0.055 from an initial 3.5. About 0.104 s of the budget goes unused.
                    float bounceDuration = remainingBounceDuration * (1 - BounceDurationDecrease);
                    remainingBounceDuration -= bounceDuration;
                    bounceHeightUnits *= BounceHeightMultiplier;
                    bounceTuples.Add(Tuple.Create(bounceHeightUnits, bounceDuration));
                }

                if (direction == Direction.Right)
                {
                    // Hiding plays the bounces smallest first, so they grow toward the exit.
                    bounceTuples.Reverse();
                }
            }

            foreach (Tuple<float, float> bounce in bounceTuples)
            {
                // This is an absolute position change that we want to add to our final latched position.
                float bounceHeightUnits = bounce.Item1;
                float bounceDuration = bounce.Item2;
                var parabola = new Parabola(bounceHeightUnits, bounceDuration);

                var elapsedBounceSeconds = 0f;
                while (elapsedBounceSeconds < bounceDuration)
                {
                    // E.g. If we were up against the length of the bounce, we wouldn't want our next position
                    // to be relative future length of this bounce.
                    bool shouldBreak = (bounceDuration - elapsedBounceSeconds) < Time.deltaTime;

                    elapsedBounceSeconds += ClampDeltaTime(bounceDuration - elapsedBounceSeconds);
                    float positionDifference;
                    if (parabola.ValueAt(elapsedBounceSeconds, out positionDifference))
                    {
                        Vector3 newPosition = _inLevelSettingsTransform.localPosition;
                        // The offset is set absolutely from the latched position, not added to the
                        // current one, so errors don't accumulate across frames.
                        newPosition.x = latchedPosition.x + positionDifference;
                        _inLevelSettingsTransform.localPosition = newPosition;
                        yield return null;
                        if (shouldBreak)
                        {
                            break;
                        }
                    }
                    else
                    {
                        this.LogWarn("Bounce had no value at {0:0.00}, expected max of {1:0.00}.", elapsedBounceSeconds,
                            bounceDuration);
                        // If Parabola has no value for the time, the remaining bounces are
                        // abandoned; the callers then snap the panel to its final position.
                        yield break;
                    }
                }
            }
        }

        private float ClampDeltaTime(float remaining)
        {
            // Never steps past the remaining time, which keeps slides and bounces from
            // overshooting their duration.
            return Math.Min(Time.deltaTime, remaining);
        }
    }
}

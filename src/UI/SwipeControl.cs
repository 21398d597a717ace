/*
 * Moves ControlArea sideways across NumScreens pages in response to pointer events. OnPointerDown
 * records where the pointer started and locks the area's start position. OnDrag moves the area
 * with the pointer inside Bounds while buffering pointer samples. OnPointerUp picks a direction
 * from distance or speed and starts the Swipe coroutine, which animates to the next page or back
 * and updates Config.ScreenIndex. Enabled is static, so a swipe animating on one instance blocks
 * input on every instance until it ends. Disabling, pausing or losing focus puts the area back at
 * its locked start position.
 */
using System;
using System.Collections;
using System.Linq;
using Assets.Scripts.Core.DataStructures;
using Assets.Scripts.Core.Helper;
using Assets.Scripts.Core.Math;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using Assets.Scripts.UI.Endless;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI
{
    public sealed class SwipeControl : MonoBehaviour
    {
        /// <summary>
        /// Static and shared by all instances. Swipe clears it while running, and Start, OnEnable,
        /// OnDisable and the end of Swipe set it again.
        /// </summary>
        private static bool Enabled = true;

        /// <summary>
        /// Recent distinct pointer positions in ScreenSpace coordinates, created with size 30;
        /// SwipeDirection reads it backwards to estimate speed.
        /// </summary>
        private readonly CyclicBuffer<Vector2> _pointerLookback;

        public SwipeConfig Config;
        
        public RectTransform ControlArea;
        public RectTransform ScreenSpace;

        /// <summary>
        /// Area position when Start ran; Bounds measures every page offset from it.
        /// </summary>
        private Vector2 _controlAreaPositionAtStart;
        /// <summary>
        /// Area position locked at pointer down or at the start of Swipe. The swipe target is
        /// measured from it, and it is restored on disable.
        /// </summary>
        private Vector2? _initialPosition;
        private Vector2? _initialPointerLocalPosition;
        private Vector2? _localPointerPositionLastFrame;
        public LockedOnLevelCompletion LockedOnLevelCompletion;

        public SwipeControl()
        {
            _pointerLookback = new CyclicBuffer<Vector2>(30, BufferAddMethod.Append);
        }

        /// <summary>
        /// Width of one page: a 900-wide ControlArea with 3 screens gives 300. It is also the cap
        /// on movement per drag event and the length of one swipe.
        /// </summary>
        private float MaxDragDistance => ControlArea.rect.width / Config.NumScreens;

        private Rect Bounds
        {
            get
            {
                // Example with a 300 page and a start x of 0: on page 1 of 3 with InitialScreen 0
                // the offset is -300 and the range is -600 to 0. On page 0 the range is -300 to 0,
                // and on page 2 it is -600 to -300. The height is zero, so y stays at the start y.
                var initialScreenOffset = new Vector2(
                    _controlAreaPositionAtStart.x - (Config.ScreenIndex - Config.InitialScreen) * ControlArea.rect.width / Config.NumScreens, 
                    _controlAreaPositionAtStart.y);
                var swipeable = Config.SwipeableDirections;
                // The allowed x range runs from one page to the left of the current page, or from
                // the current page on the last page or when only Right is allowed. Its width is one
                // page at either end, or when only one direction is allowed, and two pages otherwise.
                return new Rect(
                    Config.ScreenIndex == (Config.NumScreens - 1) || (swipeable.Count == 1 && swipeable[0] == Direction.Right)
                        ? initialScreenOffset.x : initialScreenOffset.x - MaxDragDistance,
                    _controlAreaPositionAtStart.y,
                    Config.ScreenIndex == 0 || Config.ScreenIndex == (Config.NumScreens - 1) ||
                    (swipeable.Count == 1 && (swipeable[0] == Direction.Left || swipeable[0] == Direction.Right))
                        ? MaxDragDistance
                        : MaxDragDistance * 2, 0f);
            }
        }

        [UsedImplicitly]
        private void Start()
        {
            Enabled = true;
            if (!ScreenSpace)
            {
                this.LogWarn("No ScreenSpace assigned.");
            }

            if (!ControlArea)
            {
                this.LogWarn("No ControlArea assigned.");
            }
            else
            {
                // don't want to change this as we want to assume it will be constant.
                _controlAreaPositionAtStart = ControlArea.localPosition;
            }

            if (Config == null)
            {
                this.LogWarn("No Config assigned.");
            }
            else
            {
                this.Log("Initialized with Config {0}.", Config);
            }
        }

        public void OnEnable()
        {
            // Restores any position locked by an interrupted drag or swipe and clears the drag
            // state, so the next drag must begin with a pointer down.
            if (_initialPosition != null && ControlArea)
            {
                ControlArea.localPosition = _initialPosition.Value;
            }
            
            Enabled = true;
            _localPointerPositionLastFrame = null;
            _initialPosition = null;
        }

        public void OnDisable()
        {
            // Puts the area back at its locked start when a drag or swipe was cut short; pausing
            // and losing focus also come through here.
            if (_initialPosition != null && ControlArea)
            {
                this.Log("Resetting position from {0} to {1}.", ControlArea.localPosition, _initialPosition.Value);
                ControlArea.localPosition = _initialPosition.Value;
            }

            _initialPosition = null;
            _localPointerPositionLastFrame = null;
            Enabled = true;
        }

        [UsedImplicitly]
        public void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                OnDisable();
            }
        }

        [UsedImplicitly]
        public void OnApplicationFocus(bool hasFocus)
        {
            if (!hasFocus)
            {
                OnDisable();
            }
        }

        public void OnDrag(PointerEventData pointerEventData)
        {
            // Needs the last-frame pointer set by OnPointerDown; without it the event is ignored.
            if (!Enabled)
            {
                return;
            }

            if (_localPointerPositionLastFrame == null)
            {
                return;
            }

            var maxMovement = MaxDragDistance;

            var lastFramePosition = _localPointerPositionLastFrame.Value;
            if (TryGetPointerPositionAsLocal(pointerEventData, out var localPointerPosition))
            {
                // Example: with a multiplier of 1 and a 300 page, a pointer jump of -450 is cut to
                // -300 before being clamped to Bounds.
                var diff = (localPointerPosition.x - lastFramePosition.x) * Config.InDragSpeedMultiplier;
                if (maxMovement < Math.Abs(diff))
                {
                    diff = diff < 0 ? -maxMovement : maxMovement;
                }

                var targetPosition = (Vector2) ControlArea.localPosition;
                targetPosition.x += diff;

                // We don't want to allow the user to swipe outside of the valid range.
                var bounds = Bounds;

                WallMath.Clamp(bounds, ref targetPosition);

                ControlArea.localPosition = targetPosition;
                // Buffered before the last-frame value is replaced, because BufferPointerPosition
                // skips a sample equal to the previous one.
                BufferPointerPosition(localPointerPosition);
                _localPointerPositionLastFrame = localPointerPosition;
            }
            else
            {
                this.LogWarn("Failed to translate screen point to global point.");
            }
        }

        public void OnPointerDown(PointerEventData pointerEventData)
        {
            // State is cleared before the Enabled check. A press during a running swipe therefore
            // leaves nothing for OnDrag or OnPointerUp to use.
            _pointerLookback.Clear();
            _initialPosition = null;
            _initialPointerLocalPosition = null;
            _localPointerPositionLastFrame = null;

            if (!Enabled)
            {
                return;
            }

            if (TryGetPointerPositionAsLocal(pointerEventData, out var localPointerPosition))
            {
                _localPointerPositionLastFrame = localPointerPosition;
                _initialPointerLocalPosition = localPointerPosition;
                _pointerLookback.Add(localPointerPosition);
            }

            // Locks the start position even when the pointer could not be converted. In that case
            // OnDrag and OnPointerUp return early, since no last-frame position was set.
            LockInitialPosition();
        }

        public void OnPointerUp(PointerEventData pointerEventData)
        {
            if (!Enabled)
            {
                return;
            }

            if (_localPointerPositionLastFrame == null)
            {
                this.LogWarn("No value found for localPointerPositionLastFrame while OnPointerUp.");
                return;
            }

            if (TryGetPointerPositionAsLocal(pointerEventData, out var localPointerPosition))
            {
                BufferPointerPosition(localPointerPosition);
            }

            // A null direction still starts Swipe, which animates the area back to the locked
            // start.
            var direction = SwipeDirection();
            if (direction == null)
            {
                this.Log("Returning to origin.");
            }
            else
            {
                this.Log("Swiping {0}.", direction);
            }

            StartCoroutine(Swipe(direction));
        }

        private void LockInitialPosition()
        {
            if (ControlArea)
            {
                _initialPosition = ControlArea.localPosition;
            }
        }

        private Direction? SwipeDirection()
        {
            if (_initialPointerLocalPosition == null)
            {
                this.Log("InitialPointerLocationPosition not set, assuming return to origin.");
                return null;
            }

            if (_pointerLookback.Count <= 1)
            {
                this.Log("Not enough Swipe data, returning to origin.");
                return null;
            }

            var currentPosition = _pointerLookback.Last();
            var initialPosition = _initialPointerLocalPosition.Value;
            var diff = currentPosition - initialPosition;

            // Distance is checked first: the whole x travel from the press point must exceed this
            // share of a page, for example 0.35 of 300 = 105. A negative travel picks Left and a
            // positive one picks Right.
            var distanceTrigger = Config.DistancePercentTrigger * MaxDragDistance;

            var xDistance = diff.x;
            if (distanceTrigger < System.Math.Abs(xDistance))
            {
                this.Log(
                    "Swiping due to drag (abs threshold triggered). {0:0.00} distance, min required was {1:0.00}.", 
                    xDistance, distanceTrigger);
                return diff.x < 0
                    ? Direction.Left
                    : Direction.Right;
            }

            // Speed is checked next. Starting from the last step, earlier steps are summed while
            // their x sign matches the last step's, and the average per step is compared with
            // VelocityTrigger. Example: samples at x 0, 10, 30 and 60 give steps of 30, 20 and 10,
            // a total of 60 over 3, and an average of 20, which passes 15 as Right. A step with no
            // x movement ends the run.
            var lastFrame = _pointerLookback[_pointerLookback.Count - 2];
            
            var avgCount = 1;
            var total = currentPosition.x - lastFrame.x;

            var targetSign = System.Math.Sign(total);
            currentPosition = lastFrame;
            for (var i = _pointerLookback.Count - 3; 0 <= i; i--)
            {
                var previousPosition = _pointerLookback[i];
                var diffInFrame = currentPosition - previousPosition;

                var frameSign = System.Math.Sign(diffInFrame.x);
                if (targetSign != frameSign)
                {
                    break;
                }

                total += diffInFrame.x;

                currentPosition = previousPosition;
                avgCount++;
            }

            var avg = total / avgCount;
            this.Log(
                "Found a total of {0:0.00} distance over {1} frames (average: {2:0.00}). Min velocity required : {3:0.00}.",
                total, avgCount, avg, Config.VelocityTrigger);
            if (Config.VelocityTrigger < System.Math.Abs(avg))
            {
                return avg < 0
                    ? Direction.Left
                    : Direction.Right;
            }

            this.Log("Failed to find velocity or distance trigger, returning to origin.");

            return null;
        }

        /// <summary>
        /// Takes a direction and an optional duration that replaces Config.TimeToCompleteSeconds.
        /// It runs InternalSwipe one step per frame with input blocked. The finally block clears
        /// the locked position and unblocks input when the coroutine finishes.
        /// </summary>
        public IEnumerator Swipe(Direction? direction, float? durationSecondsOverride = null)
        {
            Enabled = false;
            try
            {
                // Without a prior pointer down, the current position becomes the start, so the
                // move is one page from where the area sits.
                if (_initialPosition == null)
                {
                    this.Log("No initial position found, assuming current position as intial.");
                    LockInitialPosition();
                }

                var swipe = InternalSwipe(direction, durationSecondsOverride);
                while (swipe.MoveNext())
                {
                    yield return null;
                }
            }
            finally
            {
                _initialPosition = null;
                Enabled = true;
            }
        }

        private IEnumerator InternalSwipe(Direction? direction, float? durationSecondsOverride = null)
        {
            // A null or disallowed direction becomes a return to the start. A rejected Right also
            // notifies LockedOnLevelCompletion when one is assigned.
            if (direction == null || !Config.CanSwipe(direction.Value))
            {
                if (LockedOnLevelCompletion && direction == Direction.Right)
                {
                    LockedOnLevelCompletion.OnInvalid();
                }
                this.Log("Currently can't swipe [{0}], forcing return to origin.", direction);
                direction = null;
            }

            if (_initialPosition == null)
            {
                this.LogWarn("Cannot swipe {0} without an initial position.", direction);
                yield break;
            }

            var startingPosition = _initialPosition.Value;
            var currentPositon = (Vector2) ControlArea.localPosition;
            var offset = SwipeOffset(direction);
            var targetPosition = startingPosition + offset;

            //Clamping here is to ensure that the animation doesn't go out of bounds in the event where a player
            //initiates a swipe on a screen that doesn't have full visibility (eg. first and last screens).
            WallMath.Clamp(Bounds, ref targetPosition);
            
            // Measured from the current position, not the start, so the animation covers only what
            // the drag has not already moved. Zero leaves nothing to animate.
            var totalDistanceToMove = targetPosition.x - ControlArea.localPosition.x;
            if (totalDistanceToMove == 0)
            {
                yield break;
            }

            var totalTimeToCompleteSeconds = durationSecondsOverride ?? Config.TimeToCompleteSeconds;
            // The parabola spans twice the duration and the loop samples only up to the duration,
            // so only its first half is used. If ValueAt reports false, the coroutine ends with
            // the area where it is, skipping the final snap and the ScreenIndex update.
            var swipeIn = new Parabola(totalDistanceToMove, totalTimeToCompleteSeconds * 2);

            var timeSpentInSlideSeconds = 0f;
            while (timeSpentInSlideSeconds < totalTimeToCompleteSeconds)
            {
                // Example: a duration of 0.6 at 0.25 per frame samples 0.25, 0.5 and then 0.1
                // more, reaching exactly 0.6.
                var clampedDeltaTime = ClampDeltaTime(totalTimeToCompleteSeconds - timeSpentInSlideSeconds);
                timeSpentInSlideSeconds += clampedDeltaTime;
                float nextX;
                if (swipeIn.ValueAt(timeSpentInSlideSeconds, out nextX))
                {
                    var newVector = currentPositon;
                    newVector.x += nextX;
                    ControlArea.localPosition = newVector;
                }
                else
                {
                    yield break;
                }

                yield return null;
            }

            // Snaps to the exact target after the last sample.
            ControlArea.localPosition = targetPosition;
            _initialPosition = null;

            // The page changed, so ScreenIndex follows it: CanSwipe and Bounds read it.
            if (direction != null)
            {
                // Example: a Right swipe from page 2 of 3 gives page 1. The clamp keeps the index
                // between 0 and NumScreens - 1.
                Config.ScreenIndex = System.Math.Clamp(Config.ScreenIndex + (direction == Direction.Left ? 1 : -1), 0, Config.NumScreens - 1);
            }
        }

        /// <summary>
        /// Right moves the area one page toward positive x and Left one page toward negative x; any
        /// other Direction value throws.
        /// </summary>
        private Vector2 SwipeOffset(Direction? direction)
        {
            if (direction == null)
            {
                return Vector2.zero;
            }

            var maxMovement = MaxDragDistance;
            switch (direction)
            {
                case Direction.Right:
                    return new Vector2(maxMovement, 0);
                case Direction.Left:
                    return new Vector2(-maxMovement, 0);
                default:
                    throw new NotImplementedException(
                        $"SwipeOffset for direction {direction} is currently undefined.");
            }
        }

        private float ClampDeltaTime(float remaining)
        {
            return System.Math.Min(Time.deltaTime, remaining);
        }

        private bool TryGetPointerPositionAsLocal(PointerEventData pointerEventData, out Vector2 localPointerPosition)
        {
            if (!ScreenSpace)
            {
                localPointerPosition = Vector2.zero;
                return false;
            }

            // Converts the screen point into ScreenSpace local coordinates using the press camera.
            // Returns false when ScreenSpace is unset or the point cannot be mapped.
            return RectTransformUtility.ScreenPointToLocalPointInRectangle(ScreenSpace,
                pointerEventData.position, pointerEventData.pressEventCamera, out localPointerPosition);
        }

        private void BufferPointerPosition(Vector2 localPointerPosition)
        {
            if (_localPointerPositionLastFrame == null)
            {
                _pointerLookback.Add(localPointerPosition);
                return;
            }

            var lastFrame = _localPointerPositionLastFrame.Value;
            // Stores only positions that differ from the last recorded pointer, so repeated events
            // do not dilute the speed average.
            if (!Mathf.Approximately(lastFrame.x, localPointerPosition.x) ||
                !Mathf.Approximately(lastFrame.y, localPointerPosition.y))
            {
                _pointerLookback.Add(localPointerPosition);
            }
        }
    }
}

/*
 * Moves-left display built on the button base but never usable, so presses only give invalid
 * feedback. Each LateUpdate compares the board's MovesLeft with the last shown value. On a change
 * it sets a main-animator trigger named after the count and one underlay trigger that says whether
 * the count reached zero, left zero or just changed. The last value is forgotten on Start, enable
 * and disable, so the first frame after any of these redraws the display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.UI.Buttons
{
    /// <summary>
    /// Non-button that updates the specific number on a Counter display.
    /// Requires that <see cref="AbstractUIButton.GameBoardTag"/> is assigned a GameBoard with a Level.
    /// </summary>
    public sealed class Counter : AbstractUIButton
    {
        public const string CounterChangedTrigger = "CounterChanged";
        public const string EnteringZeroTrigger = "EnteringZero";
        public const string LeavingZeroTrigger = "LeavingZero";

        /// <summary>
        /// Counts 0 to 60 inclusive, the values the animator is expected to have triggers for.
        /// </summary>
        private static readonly HashSet<int> AvailableMoves = new HashSet<int>(Enumerable.Range(0, 61));
        /// <summary>
        /// Last count shown; null forces a full redraw on the next LateUpdate.
        /// </summary>
        private int? _previousMovesLeft;

        public override void Tap()
        {
        }

        protected override int? ExpectedChildCount
        {
            // Three children are expected, and the underlay among them is used unconditionally in
            // LateUpdate.
            get { return 3; }
        }

        protected override bool InternalUseable
        {
            // Always false, so every press goes through OnInvalid in OnPointerDown.
            get { return false; }
        }

        protected override void Start()
        {
            base.Start();
            _previousMovesLeft = null;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _previousMovesLeft = null;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            _previousMovesLeft = null;
        }

        [UsedImplicitly]
        private void LateUpdate()
        {
            // Nothing is shown until the board has a level loaded.
            if (_gameBoard.GameBoard.Level == null)
            {
                return;
            }

            int movesLeft = _gameBoard.MovesLeft;
            // After a reset there is no previous value, so a nonzero count uses the plain change
            // trigger rather than LeavingZero.
            if (_previousMovesLeft == null)
            {
                this.Log("No previous moves, updating Counter to {0} moves left.", movesLeft);
                UpdateTo(movesLeft);
                // Pending underlay triggers are cleared first so only the newest transition plays.
                ClearUnderlayTriggers();
                if (movesLeft == 0)
                {
                    _underlay.SetTrigger(EnteringZeroTrigger);
                }
                else
                {
                    _underlay.SetTrigger(CounterChangedTrigger);
                }

                _previousMovesLeft = movesLeft;
            }
            else
            {
                int previousMovesLeft = _previousMovesLeft.Value;
                if (previousMovesLeft != movesLeft)
                {
                    UpdateTo(movesLeft);
                    ClearUnderlayTriggers();
                    // Examples: 1 to 0 plays EnteringZero, 0 to 3 plays LeavingZero, and 5 to 4
                    // plays CounterChanged.
                    if (movesLeft == 0)
                    {
                        _underlay.SetTrigger(EnteringZeroTrigger);
                    }
                    else if (previousMovesLeft == 0)
                    {
                        _underlay.SetTrigger(LeavingZeroTrigger);
                    }
                    else
                    {
                        _underlay.SetTrigger(CounterChangedTrigger);
                    }

                    this.Log("Updating Counter to {0} moves left.", movesLeft);
                    _previousMovesLeft = movesLeft;
                }
            }
        }

        private void ClearUnderlayTriggers()
        {
            _underlay.ResetTrigger(CounterChangedTrigger);
            _underlay.ResetTrigger(EnteringZeroTrigger);
            _underlay.ResetTrigger(LeavingZeroTrigger);
        }

        private void UpdateTo(int movesLeft)
        {
            // Counts outside 0 to 60 are only logged; the trigger is still set by name and the
            // animator decides what happens.
            if (!AvailableMoves.Contains(movesLeft))
            {
                this.LogWarn("Unknown move {0}, currently only supporting [{1}].",
                    movesLeft, string.Join(",", AvailableMoves.OrderBy(a => a)));
            }

            // Zero uses its own trigger name; any other count uses its decimal text, so 7 sets
            // trigger "7".
            if (movesLeft == 0)
            {
                _animator.SetTrigger("0_Dark");
            }
            else
            {
                _animator.SetTrigger(movesLeft.ToString());
            }
        }
    }
}

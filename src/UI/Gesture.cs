/*
 * Drives an Animator through Idle, Tap and Drag states to show a hint gesture over a board. Awake
 * loads persistence, Start captures the Animator and builds an enum state machine that starts at
 * Idle, and Update then writes the result of GetState into that machine every frame. Update does
 * nothing until Start has set the Animator. Only levels named "001" and "002" get a hint, and only
 * before the first move.
 */
using System;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using Assets.Scripts.Persistence;
using Assets.Scripts.StateMachine;
using Assets.Scripts.UI.Game;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.UI
{
    [Serializable]
    [RequireComponent(typeof(Animator))]
    [RequireComponent(typeof(SpriteRenderer))]
    public sealed class Gesture : MonoBehaviour
    {
        public UnityGameBoard GameBoard;
        
        private Persistence.Persistence _persistence;
        private Animator _animator;
        private AnimatorEnumStateMachine<GestureType> _gestureState;

        [UsedImplicitly]
        private void Awake()
        {
            _persistence = Persistence.Persistence.Load(this);
        }

        [UsedImplicitly]
        private void Start()
        {
            if (!GameBoard)
            {
                this.LogWarn("No GameBoard assigned.");
            }
            _animator = GetComponent<Animator>();
            _gestureState = new AnimatorEnumStateMachine<GestureType>(_animator, GestureType.Idle);
        }

        [UsedImplicitly]
        private void Update()
        {
            if (_animator == null)
            {
                return;
            }

            var gestureState = GetState();

            _gestureState.Value = gestureState;
        }

        /// <summary>
        /// Each check falls back to Idle: no board, persistence missing or not enabled, a move
        /// already made, no level id, no stored progression or one that is not Available, or a
        /// blank level name.
        /// </summary>
        private GestureType GetState()
        {
            if (!GameBoard || 
                _persistence == null || !_persistence.Enabled)
            {
                return GestureType.Idle;
            }

            // A board without a level shows no hint.
            if (GameBoard.GameBoard?.MovesMade != 0)
            {
                // Reached for any move count other than zero, and also when the inner board is
                // null, since the lifted comparison null != 0 is true.
                return GestureType.Idle;
            }

            var id = GameBoard.GameBoard?.Level?.Id;
            if (id == null)
            {
                return GestureType.Idle;
            }
            // A level without a progression record is treated the same as one that is not
            // Available.
            if (_persistence.ProgressionDao.TryGet(id.Value, out var progression) && progression != null)
            {
                if (progression.Availability != LevelAvailability.Available)
                {
                    return GestureType.Idle;
                }
            }
            else
            {
                return GestureType.Idle;
            }

            var levelName = GameBoard.GameBoard?.Level?.Name;
            if (string.IsNullOrWhiteSpace(levelName))
            {
                return GestureType.Idle;
            }
            
            switch (levelName)
            {
                case "001":
                    return GestureType.Tap;
                case "002":
                    return GestureType.Drag;
                default:
                    return GestureType.Idle;
            }
        }

        private enum GestureType
        {
            Idle,
            Drag,
            Tap
        }
    }
}

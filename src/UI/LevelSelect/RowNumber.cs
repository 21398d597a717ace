/*
 * Shows a level-select row marker based on its row number and availability. The setters record a
 * change and clear a flag, and LateUpdate then applies the change once: it tints the first child's
 * sprite, fires an animator trigger and may play a sound. Start must find the Animator and that
 * SpriteRenderer before LateUpdate does anything. When a row goes from Foreshadowed to Available
 * or Solved, the row-appear sound plays half a second after the trigger.
 */
using System;
using System.Collections;
using JetBrains.Annotations;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using Assets.Scripts.UI.Game;
using UnityEngine;

namespace Assets.Scripts.UI.LevelSelect
{
    [UsedImplicitly]
    [RequireComponent(typeof(Animator))]
    public sealed class RowNumber : MonoBehaviour
    {
        /// <summary>
        /// Start instantiates this prefab as a child and takes its DoxSoundEffects component.
        /// </summary>
        public GameObject Sfx;

        /// <summary>
        /// Used for storage.
        /// </summary>
        private int _row;

        /// <summary>
        /// Used for storage.
        /// </summary>
        private LevelAvailability _availability;

        // Components
        private LevelAvailability? _oldAvailability;
        private Transform _transform;
        private SpriteRenderer _renderer;
        private Animator _animator;
        private DoxSoundEffects _sfx;
        /// <summary>
        /// Set once LateUpdate has applied the current state. The setters and OnEnable reset it so
        /// the state is applied again.
        /// </summary>
        private bool _triggered;

        public LevelAvailability Availability
        {
            get => _availability;
            set
            {
                // Setting the same value returns early and keeps _triggered and _oldAvailability,
                // so the animation does not replay.
                if (_availability == value)
                {
                    return;
                }
                // LateUpdate uses the previous value to tell when a row is leaving Foreshadowed.
                _oldAvailability = _availability; // Store the old value for future sound effects.
                _triggered = false;
                _availability = value;
                this.Log("Row {0} is now linked to {1} availability.", Row, value);
            }
        }

        public int Row
        {
            get => _row;
            set
            {
                // A new row number clears _triggered so the animator gets the trigger for the new
                // row. _oldAvailability is left as it is.
                if (_row == value)
                {
                    return;
                }
                _row = value;
                _triggered = false;
            }
        }

        [UsedImplicitly]
        private void Start()
        {
            _animator = GetComponent<Animator>();
            _transform = GetComponent<Transform>();

            if (_transform.childCount < 1)
            {
                this.LogWarn("Expected at least one child, did not find any.");
            }
            else
            {
                // Only the first child's SpriteRenderer is tinted. If it has none, LateUpdate
                // returns before doing anything.
                _renderer = _transform.GetChild(0).GetComponent<SpriteRenderer>();
            }

            if (!Sfx)
            {
                this.LogWarn("No SFX assigned.");
            }
            else
            {
                var soundEffects = Instantiate(Sfx);
                var sfxTransform = soundEffects.transform;
                // Passing false to SetParent keeps the local values. Zeroing localPosition then
                // places the sound object at the row's origin.
                sfxTransform.SetParent(_transform, false);
                sfxTransform.localPosition = Vector3.zero;

                _sfx = soundEffects.GetComponent<DoxSoundEffects>();
            }
        }

        [UsedImplicitly]
        private void OnEnable() => _triggered = false;

        /// <summary>
        /// Does nothing until Start has found both components, and then acts only once per change,
        /// until _triggered is cleared again.
        /// </summary>
        [UsedImplicitly]
        private void LateUpdate()
        {
            // Too fast/early?
            if (!_animator
                || _triggered
                || !_renderer)
            {
                return;
            }

            // Update the renderer based on the new value.
            _renderer.color = ColorForAvailability(Availability);

            switch (Availability)
            {
                case LevelAvailability.None:
                case LevelAvailability.Locked:
                    this.Log("Disabling Row animator animation for row {0}.", Row);
                    _animator.SetTrigger("None");
                    _triggered = true;
                    _oldAvailability = null;
                    break;
                case LevelAvailability.Solved:
                case LevelAvailability.Available:
                case LevelAvailability.Foreshadowed:
                    this.Log("Updating Row animator to {0}.", Row);
                    // The trigger name is the row number as text, so row 3 fires "3" and the
                    // Animator needs one trigger for each row.
                    _animator.SetTrigger(Row.ToString());

                    switch (_oldAvailability)
                    {
                        case LevelAvailability.Foreshadowed:
                            StartCoroutine(TriggerLevelSelectRowAppear());
                            // Clearing the Foreshadowed memory means a later row change or
                            // re-enable fires the trigger again without replaying the sound.
                            _oldAvailability = _availability;
                            break;
                        default:
                            break;
                    }

                    _triggered = true;
                    break;
            }
        }

        private IEnumerator TriggerLevelSelectRowAppear()
        {
            yield return new WaitForSeconds(0.5f);
            // _sfx stays null when no Sfx prefab was assigned, and then no sound plays.
            _sfx?.LevelSelectRowAppear();
        }

        private Color ColorForAvailability(LevelAvailability availability)
        {
            // None and Locked give fully transparent white. Available and Solved give black at
            // alpha 0.65 (1 × 0.65). Foreshadowed gives opaque white. Any other value throws, and
            // the exception surfaces from LateUpdate.
            switch (Availability)
            {
                case LevelAvailability.None:
                case LevelAvailability.Locked:
                {
                    var color = Color.white;
                    color.a = 0.0f;
                    return color;
                }
                case LevelAvailability.Available:
                case LevelAvailability.Solved:
                {
                    var color = Color.black;
                    color.a *= 0.65f;
                    return color;
                }
                case LevelAvailability.Foreshadowed:
                    return Color.white;
                default:
                    throw new ArgumentException($"Currently unable to handle {availability}.");
            }
        }
    }
}

/*
 * Drives one board tile's visuals and input from the Button model stored at its Location in
 * GameBoard. Pointer down, drag and up events become a tap or a drag gesture, tracked in
 * _interaction. On release the gesture is turned into a Move and passed to GameBoard.MakeMove.
 * Public methods fire triggers on the main animator and on the Overlay and Underlay child
 * animators, and play matching sounds. UpdateTo restyles the tile for a new type and direction.
 * Destroying and Erased start coroutines that move the tile or wait on animations before firing
 * their final triggers. Start must run before the other methods, because they use the references
 * it caches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core.Math;
using Assets.Scripts.Extensions;
using Assets.Scripts.Game;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using ButtonState = Assets.Scripts.Game.ButtonState;
using Direction = Assets.Scripts.Models.Direction;
using Location = Assets.Scripts.Models.Location;
using Button = Assets.Scripts.Game.Button;
using ButtonType = Assets.Scripts.Models.ButtonType;

namespace Assets.Scripts.UI.Game 
{
    /// <summary>
    /// Unity adds these components when the script is attached, so the GetComponent calls in Start
    /// can find them.
    /// </summary>
    [RequireComponent(typeof(Vibration))]
    [RequireComponent(typeof(CircleCollider2D))]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(SpriteRenderer))]
    [RequireComponent(typeof(Animator))]
    public sealed class UnityButton : MonoBehaviour
    {
        /// <summary>
        /// This prefab is copied as a child while a drag runs. The copy gets this tile's sprite,
        /// and its CircleCollider2D is later used to find the drop target.
        /// </summary>
        public GameObject DraggableButton;
        /// <summary>
        /// This prefab is instantiated once in Start, and its DoxSoundEffects component becomes
        /// _sfx. If it is unassigned, _sfx stays null and every sound call is skipped through the
        /// null-conditional operator.
        /// </summary>
        public GameObject Sfx;
        /// <summary>
        /// Its GameBoard property is the model that Interactable, TryGetButton and StartDrag query,
        /// and MakeMove receives the moves this tile produces.
        /// </summary>
        public UnityGameBoard GameBoard;
        /// <summary>
        /// The grid coordinate used to look up this tile's Button model and to match the target of
        /// a destroy motion. It defaults to Location.Invalid, which Start reports with a warning.
        /// </summary>
        public Location Location = Location.Invalid;

        private Animator _animator;
        /// <summary>
        /// The Overlay and Underlay animators are found in Start by child tag rather than by child
        /// index.
        /// </summary>
        private Animator _overlay;
        private Animator _underlay;
        private RectTransform _transform;
        private SpriteRenderer _spriteRenderer;
        private CircleCollider2D _collider;

        /// <summary>
        /// The single drag copy of this tile. It is null whenever no drag is showing, and it is
        /// destroyed on pointer up and in OnDisable.
        /// </summary>
        private GameObject _spawnedDraggableButton;
        /// <summary>
        /// RotateSprite restores this rotation before applying a direction's angle, so turns do not
        /// pile up. For example, Right followed by Left ends at +90 degrees, not at 0.
        /// </summary>
        private Quaternion _originalRotation = Quaternion.identity;
        /// <summary>
        /// Holds None between gestures, Tap from pointer down, and Drag once StartDrag has run.
        /// </summary>
        private ButtonInteractionMode _interaction;
        private DoxSoundEffects _sfx;
        private Vibration _vibration;

        public Animator Animator => _animator;

        /// <summary>
        /// Caches the components and builds the child references. A missing reference only logs a
        /// warning, so the tile still starts with whatever it found.
        /// </summary>
        [UsedImplicitly]
        void Start()
        {
            _animator = GetComponent<Animator>();
            _transform = GetComponent<RectTransform>();
            _spriteRenderer = GetComponent<SpriteRenderer>();
            _collider = GetComponent<CircleCollider2D>();
            _vibration = GetComponent<Vibration>();

            if (!Location.IsValid())
            {
                this.LogWarn("No Location assigned.");
            }

            if (!GameBoard)
            {
                this.LogWarn("No GameBoard assigned.");
            }

            if (!Sfx)
            {
                this.LogWarn("No Sfx assigned.");
            }
            else
            {
                GameObject spawnedSfx = Instantiate(Sfx);
                Transform sfxTransform = spawnedSfx.transform;
                // Parenting with worldPositionStays set to false keeps the prefab's local
                // transform. Zeroing localPosition then centers the sound object on the tile.
                sfxTransform.SetParent(_transform, false);
                sfxTransform.localPosition = Vector3.zero;
                _sfx = spawnedSfx.GetComponent<DoxSoundEffects>();
            }

            // A child count other than three only warns. The loop still scans every child by tag,
            // and if two children share a tag, the later one wins.
            int expectedChildren = 3;
            int childCount = _transform.childCount;
            if (childCount != expectedChildren)
            {
                this.LogWarn("Expected {0} children, found {1}.", expectedChildren, childCount);
            }

            for (int index = 0; index < childCount; index++)
            {
                Transform child = _transform.GetChild(index);

                if (child.CompareTag("Underlay"))
                {
                    _underlay = child.GetComponent<Animator>();

                    if (!_underlay)
                    {
                        this.LogWarn("Found valid Underlay, but no animator.");
                    }
                }
                else if (child.CompareTag("Overlay"))
                {
                    _overlay = child.GetComponent<Animator>();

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

            // This is taken after setup so that RotateSprite has the authored rotation as its
            // base.
            _originalRotation = _transform.rotation;
        }

        /// <summary>
        /// Sets the overlay's MustUse bool. When sound is enabled, true plays the must-use cue and
        /// false cancels all queued sounds. When shouldPlaySfx is false, only the overlay bool
        /// changes.
        /// </summary>
        public void MustUse(bool mustUse, bool shouldPlaySfx = true)
        {
            if (shouldPlaySfx)
            {
                if (mustUse)
                {
                    PlayMustUse(true);
                }
                else
                {
                    _sfx?.CancelAll();
                }
            }

            _overlay.SetBool("MustUse", mustUse);
        }

        /// <summary>
        /// Invalid-action paths pass false here, so sounds already playing, such as the one
        /// OnInvalid just started, are not asked to be cleared.
        /// </summary>
        private void PlayMustUse(bool clearExisting = true)
        {
            _sfx?.MustUse(clearExisting);
        }

        /// <summary>
        /// Returns false when the board holds no button at Location. Unlike Interactable, it does
        /// not reject buttons marked Removed.
        /// </summary>
        public bool TryGetButton(out Button button)
        {
            return GameBoard.GameBoard.TryGetButton(Location, out button);
        }

        /// <summary>
        /// Returns early when there is no main animator. Up and None give 0 degrees about z, Right
        /// gives -90, Down 180 and Left 90. The overlay trigger is "Rotate" followed by the
        /// direction, with None mapped to Up, so Left fires "RotateLeft".
        /// </summary>
        private void RotateSprite(Direction direction)
        {
            if (!_animator)
            {
                return;
            }

            _transform.rotation = _originalRotation;

            Vector3 rotation;
            switch (direction)
            {
                case Direction.Right:
                    rotation = Vector3.forward * -90f;
                    break;
                case Direction.Down:
                    rotation = Vector3.forward * 180f;
                    break;
                case Direction.Left:
                    rotation = Vector3.forward * 90f;
                    break;
                default:
                    rotation = Vector3.zero;
                    break;
            }

            _transform.Rotate(rotation);
            _overlay.SetTrigger($"Rotate{(direction == Direction.None ? Direction.Up : direction)}");
        }

        /// <summary>
        /// Clears any gesture state left from before the object was disabled.
        /// </summary>
        [UsedImplicitly]
        public void OnEnable()
        {
            _interaction = ButtonInteractionMode.None;
        }

        /// <summary>
        /// If a gesture was in progress, the release animations are played so the tile does not
        /// stay in its pressed look. Then the state is cleared and any drag copy is destroyed.
        /// </summary>
        [UsedImplicitly]
        public void OnDisable()
        {
            if (_interaction != ButtonInteractionMode.None)
            {
                if (_overlay)
                {
                    _overlay.SetTrigger("DragEnd");
                }

                if (_animator)
                {
                    _animator.SetTrigger("TapOrDragEnd");
                }
            }

            _interaction = ButtonInteractionMode.None;

            if (_spawnedDraggableButton)
            {
                Destroy(_spawnedDraggableButton);
                _spawnedDraggableButton = null;
            }
        }

        /// <summary>
        /// Pausing or losing focus cancels a gesture through OnDisable. Resuming only clears the
        /// state and replays no animation.
        /// </summary>
        [UsedImplicitly]
        void OnApplicationPause(bool paused)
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

        [UsedImplicitly]
        void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus)
            {
                OnEnable();
            }
            else
            {
                OnDisable();
            }
        }

        /// <summary>
        /// Ignores presses on missing or removed buttons. Every gesture starts as Tap; OnDrag
        /// promotes it to Drag later. Queued sounds are cancelled before the press animations play.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData)
        {
            if (!Interactable(out Button button))
            {
                return;
            }

            _sfx?.CancelAll();

            _interaction = ButtonInteractionMode.Tap;
            _overlay.SetTrigger("DragBegin");
            _animator.SetTrigger("TapBegin");
        }

        /// <summary>
        /// Does nothing if no gesture started. If the button stopped being interactable, only the
        /// state is cleared. HandleTapOrDragEnd reads _interaction and HandleDrag uses the drag
        /// copy, so both are reset only after dispatch.
        /// </summary>
        public void OnPointerUp(PointerEventData eventData)
        {
            if (_interaction == ButtonInteractionMode.None)
            {
                return;
            }

            if (!Interactable(out Button button))
            {
                _interaction = ButtonInteractionMode.None;
                return;
            }

            HandleTapOrDragEnd(button, eventData);

            _interaction = ButtonInteractionMode.None;

            if (_spawnedDraggableButton)
            {
                Destroy(_spawnedDraggableButton);
                _spawnedDraggableButton = null;
            }
        }

        /// <summary>
        /// A Tap becomes a Drag only when the pointer leaves the tile's collider. After that, the
        /// drag copy follows the pointer in world space.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
            if (_interaction == ButtonInteractionMode.None)
            {
                return;
            }

            if (!Interactable(out Button _))
            {
                return;
            }

            if (_interaction != ButtonInteractionMode.Drag)
            {
                if (!ConsideredDrag(eventData))
                {
                    return;
                }

                StartDrag();
            }

            // The copy is missing when StartDrag refused the drag or found no model. In that case
            // there is nothing to move.
            if (!_spawnedDraggableButton)
            {
                return;
            }

            if (eventData.TryGetWorldPoint(_transform, out Vector3 worldPoint))
            {
                _spawnedDraggableButton.transform.position = worldPoint;
            }
        }

        /// <summary>
        /// Forwards the model's type and direction to the main overload.
        /// </summary>
        public bool UpdateTo(Button button)
        {
            return UpdateTo(button.Type, button.Direction);
        }

        public bool UpdateTo(ButtonState state)
        {
            return UpdateTo(state.Type, state.Direction);
        }

        /// <summary>
        /// Puts the tile back at its parent's local origin. It does nothing before Start has cached
        /// the transform.
        /// </summary>
        public void ResetLocation()
        {
            if (!_transform)
            {
                return;
            }

            _transform.localPosition = Vector2.zero;
        }

        /// <summary>
        /// Names the object from the type, for example "T-Left" for type T and direction Left, or
        /// just "T" when the direction is None. It returns false after renaming if the animator is
        /// missing or disabled. Otherwise it stops coroutines, resets position and animator
        /// parameters, fires a trigger named after the type, rotates the sprite, and returns true.
        /// </summary>
        public bool UpdateTo(ButtonType buttonType, Direction direction = Direction.None)
        {
            string buttonName = direction == Direction.None ? buttonType.ToString() : $"{buttonType}-{direction}";
            gameObject.name = buttonName;

            // Keep the parent named the same as the button, for easier inspection.
            if (_transform && _transform.parent && _transform.parent.gameObject)
            {
                _transform.parent.gameObject.name = buttonName;
            }

            // Non-animating buttons aren't very exciting, so it's OK to skip the animator part.
            if (!_animator || !_animator.isActiveAndEnabled || !_animator.enabled)
            {
                return false;
            }

            // Stopping coroutines ends any destroy motion, which need not run its finally block,
            // so the tile is put back at its origin before the new type is shown.
            StopAllCoroutines();
            ResetLocation();
            // Clearing leftover triggers and bools, such as BeingDestroyed, before the new trigger
            // keeps old state from competing with the new type.
            ResetAnimatorState();

            if (buttonType != ButtonType.None)
            {
                this.Log("Triggering {0}, direction {1}, location {2}.", buttonType, direction, Location);
            }

            // The trigger fires even for ButtonType.None; only the log is skipped.
            _animator.SetTrigger(buttonType.ToString());
            RotateSprite(direction);

            return true;
        }

        /// <summary>
        /// A swap also plays the solved-by-drag animation on this tile.
        /// </summary>
        public void PostSwap()
        {
            _sfx?.Swap();
            _animator.SetTrigger("PostSwap");
            SolvedByDrag();
        }

        public void Unlocked()
        {
            _sfx?.LockUnlocked();
            _animator.SetTrigger("Unlocked");
        }

        public void Swapped()
        {
            _overlay.SetTrigger("Swapped");
        }

        /// <summary>
        /// The coroutine started here can be cut short by StopAllCoroutines in UpdateTo.
        /// </summary>
        public void Destroying(ButtonState targetState, Location targetLocation)
        {
            _sfx?.Destroy();
            StartCoroutine(DestroyingCoroutine(targetState, targetLocation));
        }

        /// <summary>
        /// The moving tile's coroutine calls this on the tile it reaches. BeingDestroyed stays true
        /// until that coroutine calls EndDestroyed.
        /// </summary>
        private void BeginDestroyed()
        {
            _sfx?.Destroyed();

            _underlay.SetTrigger("Destroyed");
            _animator.SetBool("BeingDestroyed", true);
        }

        private void EndDestroyed()
        {
            _animator.SetBool("BeingDestroyed", false);
        }

        /// <summary>
        /// The sound plays at once, and the animation sequence runs in ErasedToSolved.
        /// </summary>
        public void Erased()
        {
            _sfx?.Erase();
            StartCoroutine(ErasedToSolved());
        }

        public void SolvedByOtherButton()
        {
            _animator.SetTrigger("SolvedByOtherButton");
        }

        public void SolvedByDrag()
        {
            _animator.SetTrigger("SolvedByDrag");
        }

        public void SolvedByTap()
        {
            _animator.SetTrigger("SolvedByTap");
        }

        public void Undo()
        {
            _sfx?.CancelAll();
            _animator.SetTrigger("Undo");
        }

        public void TwiceToTurned()
        {
            _animator.SetTrigger("TwiceToTurned");
        }

        public void EmptyToHalf()
        {
            _sfx?.HalfTransition();
            _animator.SetTrigger("EmptyToHalf");
        }

        public void EmptyToSolid()
        {
            _sfx?.EmptyToSolid();
            _animator.SetTrigger("EmptyToSolid");
        }

        public void HalfToSolid()
        {
            _sfx?.HalfTransition();
            _animator.SetTrigger("HalfToSolid");
        }

        public void ForceSolved()
        {
            _animator.SetTrigger("PostSolved");
        }

        /// <summary>
        /// Vibration and the overlay Invalid trigger always run; only the sound is optional.
        /// </summary>
        public void OnInvalid(bool triggerSfx = true)
        {
            if (triggerSfx)
            {
                _sfx?.Invalid();
            }

            _vibration?.Warning();
            _overlay.SetTrigger("Invalid");
        }

        /// <summary>
        /// Moves the tile for 0.3 seconds along two Parabola curves, one per axis. Each curve is
        /// built from the grid delta and twice the motion time, and sampled at the elapsed time.
        /// The step comes from ClampToDeltaTime applied to the time remaining. If a sample fails,
        /// motion ends early and the finally block recenters the tile.
        /// </summary>
        private IEnumerator DestroyingCoroutine(ButtonState targetState, Location targetLocation)
        {
            const float targetSecondsInMotion = 0.3f;

            Vector2 originalPosition = _transform.localPosition;
            UnityButton otherButton = null;
            bool otherButtonDestroyed = false;
            this.Log("Destroying from {0} to {1}.", Location, targetLocation);

            try
            {
                const int maxResults = 4;
                Collider2D[] collisions = new Collider2D[maxResults];
                // The delta is in grid units. Moving from (2,3) to (3,3) gives (1,0), and the
                // sampled offsets are added to the starting local position.
                Vector2 deltaLocation = new Vector2(targetLocation.X - Location.X, targetLocation.Y - Location.Y);
                float secondsInMotion = 0.0f;
                Parabola xTrajectory = new Parabola(deltaLocation.x, targetSecondsInMotion * 2);
                Parabola yTrajectory = new Parabola(deltaLocation.y, targetSecondsInMotion * 2);
                while (secondsInMotion < targetSecondsInMotion)
                {
                    float deltaTime = UnityExtensions.ClampToDeltaTime(targetSecondsInMotion - secondsInMotion);
                    secondsInMotion += deltaTime;
                    if (!xTrajectory.ValueAt(secondsInMotion, out float latestX))
                    {
                        this.LogWarn("Failed to find latestX at time {0:0.0000}.", secondsInMotion);
                        yield return null;
                        break;
                    }

                    if (!yTrajectory.ValueAt(secondsInMotion, out float latestY))
                    {
                        this.LogWarn("Failed to find latestY at time {0:0.0000}.", secondsInMotion);
                        yield return null;
                        break;
                    }

                    _transform.localPosition = new Vector2(originalPosition.x + latestX, originalPosition.y + latestY);

                    // Once the target has been hit, the tile keeps moving along its path but stops
                    // checking for collisions.
                    if (otherButtonDestroyed)
                    {
                        yield return null;
                        continue;
                    }

                    // At most four overlaps are read into the buffer; any beyond that are not
                    // seen.
                    int resultsCount = _collider.OverlapCollider(new ContactFilter2D().NoFilter(), collisions);
                    if (resultsCount <= 0)
                    {
                        yield return null;
                        continue;
                    }

                    // Takes the first overlapping UnityButton that is not this tile and sits at
                    // targetLocation.
                    otherButton = Enumerable.Range(0, resultsCount)
                        .Select(index => collisions[index])
                        .Select(collision => collision.GetComponent<UnityButton>())
                        .Where(unityButton => unityButton != this)
                        .Where(unityButton => unityButton)
                        .Where(unityButton => unityButton.Location == targetLocation)
                        .FirstOrDefault();

                    if (!otherButton)
                    {
                        yield return null;
                        continue;
                    }

                    Vector2 centerDistance = otherButton._transform.position - _transform.position;
                    // Overlap alone is not enough. The two centers must also be within 5 world
                    // units before the hit counts.
                    if (centerDistance.magnitude > 5)
                    {
                        yield return null;
                        continue;
                    }

                    // The flag ensures the target's BeginDestroyed and this tile's Destroying
                    // trigger fire once per motion.
                    otherButtonDestroyed = true;
                    otherButton.BeginDestroyed();
                    _animator.SetTrigger("Destroying");
                    yield return null;
                }

                // Waits while base layer 0 is in a state named Destroying. If the animator has not
                // entered that state, the loop exits at once. One more frame passes before
                // cleanup.
                while (true)
                {
                    AnimatorStateInfo stateInfo = _animator.GetCurrentAnimatorStateInfo(0);
                    if (!stateInfo.IsName("Destroying"))
                    {
                        break;
                    }

                    yield return null;
                }

                yield return null;
            }
            finally
            {
                // Recenters the tile both when the motion completes and when it breaks out early.
                this.Log("Resetting location from {0} to {1}.", _transform.localPosition, Vector3.zero);
                _transform.localPosition = Vector3.zero;
            }

            // Releases the target's BeingDestroyed bool. If no target was found, only a warning is
            // logged.
            if (otherButton)
            {
                if (!otherButtonDestroyed)
                {
                    this.LogWarn("Other button found, but destroyed flag not set.");
                }

                otherButton.EndDestroyed();
            }
            else
            {
                this.LogWarn("Other button not set in destroyed!");
            }
        }

        /// <summary>
        /// Fires PreErase, then an overlay trigger chosen from the model's type: Empty uses
        /// OutlineErased, and any other type or a missing model uses Erased. After one frame it
        /// polls until the overlay has left both erase states, then fires Erased on the main
        /// animator.
        /// </summary>
        private IEnumerator ErasedToSolved()
        {
            _animator.SetTrigger("PreErase");

            string erasedTrigger;
            if (!TryGetButton(out Button button))
            {
                this.LogWarn("Failed to determine button type for location {0}, defaulting to normal erase animation.", Location);
                erasedTrigger = "Erased";
            }
            else
            {
                erasedTrigger = button.Type switch
                                {
                                    ButtonType.Empty => "OutlineErased",
                                    _ => "Erased",
                                };
            }

            _overlay.SetTrigger(erasedTrigger);
            // Without this frame, the state check could still see the state from before the
            // trigger and end immediately.
            yield return null;

            while (true)
            {
                AnimatorStateInfo stateInfo = _overlay.GetCurrentAnimatorStateInfo(0);
                if (!stateInfo.IsName("Erased") && !stateInfo.IsName("OutlineErased"))
                {
                    break;
                }

                yield return null;
            }

            _animator.SetTrigger("Erased");
        }

        /// <summary>
        /// Succeeds only when a model exists at Location and is not Removed. Otherwise button is
        /// set to null.
        /// </summary>
        public bool Interactable(out Button button)
        {
            if (!GameBoard.GameBoard.TryGetButton(Location, out Button reference) || reference.Removed)
            {
                button = null;
                return false;
            }

            button = reference;
            return true;
        }

        /// <summary>
        /// _interaction becomes Drag before any checks, so OnDrag calls this at most once per
        /// gesture even when the drag is refused. A refusal cancels the press animations, gives
        /// invalid feedback, and repeats the must-use cue if one applies. No copy is spawned in
        /// that case.
        /// </summary>
        private void StartDrag()
        {
            _interaction = ButtonInteractionMode.Drag;

            if (!GameBoard.GameBoard.TryGetButton(Location, out Button button))
            {
                return;
            }

            if (!button.CanDrag || !button.Useable)
            {
                _overlay.SetTrigger("DragEnd");
                _animator.SetTrigger("TapOrDragCancel");

                OnInvalid();

                if (button.MustUse)
                {
                    PlayMustUse(false);
                }

                return;
            }

            _sfx?.Drag();

            _animator.SetTrigger("DragBegin");
            SpawnDraggableButton();
        }

        /// <summary>
        /// Projects the screen position onto the tile's plane through the press camera. It is true
        /// only when the projection succeeds and the point lies outside the tile's collider, so
        /// movement within the tile stays a tap.
        /// </summary>
        private bool ConsideredDrag(PointerEventData pointerEventData)
        {
            Vector2 screenPosition = pointerEventData.position;

            return RectTransformUtility.ScreenPointToWorldPointInRectangle(_transform, screenPosition, pointerEventData.pressEventCamera, out Vector3 worldPoint)
                   && !_collider.OverlapPoint(worldPoint);
        }

        /// <summary>
        /// If a copy already exists, it is kept and the request is only logged.
        /// </summary>
        private void SpawnDraggableButton()
        {
            if (_spawnedDraggableButton)
            {
                this.LogWarn("Double spawn requested.");
                return;
            }

            // Copy our sprite onto a new object that we can drag around the screen.
            _spawnedDraggableButton = Instantiate(DraggableButton);
            _spawnedDraggableButton.transform.SetParent(_transform, false);
            _spawnedDraggableButton.GetComponent<SpriteRenderer>().sprite = _spriteRenderer.sprite;
        }

        /// <summary>
        /// Any mode other than Tap or Drag is logged and produces no move.
        /// </summary>
        private void HandleTapOrDragEnd(Button button, PointerEventData pointerEventData)
        {
            switch (_interaction)
            {
                case ButtonInteractionMode.Tap:
                    HandleTap(button);
                    break;
                case ButtonInteractionMode.Drag:
                    HandleDrag(button, pointerEventData);
                    break;
                default:
                    this.LogWarn("Failed to handle interaction {0}.", _interaction);
                    break;
            }
        }

        /// <summary>
        /// The release animations play before any checks. A button that cannot be tapped or is not
        /// useable gets invalid feedback. The type is read before Tap and MakeMove, so the sound
        /// uses the type at the moment of the tap.
        /// </summary>
        private void HandleTap(Button button)
        {
            _overlay.SetTrigger("DragEnd");
            _animator.SetTrigger("TapOrDragEnd");

            if (!button.CanTap || !button.Useable)
            {
                OnInvalid();

                if (button.MustUse)
                {
                    PlayMustUse(false);
                }

                return;
            }

            ButtonType buttonType = button.Type;
            Move move = button.Tap();
            GameBoard.MakeMove(move);
            _sfx?.Tap(buttonType);
        }

        /// <summary>
        /// Returns silently for a button that cannot be dragged, since StartDrag already showed the
        /// cancel feedback. Otherwise it releases the animations and finds the drop target through
        /// the drag copy. A missing or incompatible target gives invalid feedback.
        /// </summary>
        private void HandleDrag(Button button, PointerEventData pointerEventData)
        {
            if (_interaction != ButtonInteractionMode.Drag || !button.CanDrag || !button.Useable)
            {
                return;
            }

            _overlay.SetTrigger("DragEnd");
            _animator.SetTrigger("TapOrDragEnd");

            if (!pointerEventData.TryGetWorldPoint(_transform, out Vector3 worldPoint))
            {
                this.LogWarn("Failed to get world point.");
                return;
            }

            if (!TryGetClosestButton(worldPoint, _spawnedDraggableButton, out Button destinationButton) 
                || !button.CanInteractWith(destinationButton))
            {
                OnInvalid();

                if (button.MustUse)
                {
                    PlayMustUse(false);
                }

                return;
            }

            Move move = button.InteractWith(destinationButton);
            GameBoard.MakeMove(move);
        }

        /// <summary>
        /// Collects up to four colliders overlapping the drag copy, keeping those whose UnityButton
        /// has a model. The pointer must lie inside at least one of them. The nearest is then
        /// chosen by the distance from the pointer to each collider's bounds center.
        /// </summary>
        private bool TryGetClosestButton(Vector3 worldPoint,
                                         GameObject spawnedDraggableButton,
                                         out Button button)
        {
            CircleCollider2D draggableButtonCollider = spawnedDraggableButton.GetComponent<CircleCollider2D>();

            const int maximumResults = 4;
            Collider2D[] results = new Collider2D[maximumResults];
            int numberOfResults = draggableButtonCollider.OverlapCollider(new ContactFilter2D().NoFilter(), results);

            List<(Collider2D, Button)> collideables = results.Take(numberOfResults)
                                                              .Where(destinationCollider => destinationCollider.GetComponent<UnityButton>() != null)
                                                              .Select(destinationCollider =>
                                                                      {
                                                                          // The result of the lookup is ignored. A failed
                                                                          // lookup leaves destinationButton null, and the next
                                                                          // filter drops it.
                                                                          destinationCollider.GetComponent<UnityButton>().TryGetButton(out Button destinationButton);
                                                                          return (destinationCollider, destinationButton);
                                                                      })
                                                              .Where(tuple => tuple.destinationButton != null)
                                                              .ToList();

            if (Intersects(worldPoint, collideables))
            {
                // Squared distances keep the ordering without a square root. With the pointer at
                // (0,0) and centers at (1,0) and (0,2), the values 1 and 4 pick the first. The
                // nearest candidate wins even if the pointer is inside a different one.
                button = collideables.OrderBy(result => (worldPoint - result.Item1.bounds.center).sqrMagnitude)
                                     .Select(result => result.Item2)
                                     .First();

                return true;
            }

            button = null;
            return false;
        }

        /// <summary>
        /// The Vector3 world point passed in becomes a Vector2 here, dropping z, before the overlap
        /// tests.
        /// </summary>
        private bool Intersects<T>(Vector2 point, List<(Collider2D, T)> collideables)
        {
            return collideables.Any(result => result.Item1.OverlapPoint(point));
        }

        /// <summary>
        /// Does nothing if the animator is missing or inactive. It clears every trigger and
        /// restores each bool, int and float to the controller's default. "Reset" is fired after
        /// the loop, so the loop's ResetTrigger cannot cancel it, and only when the controller
        /// defines that parameter.
        /// </summary>
        private void ResetAnimatorState()
        {
            if (!_animator || !_animator.isActiveAndEnabled)
            {
                return;
            }

            HashSet<string> parameters = new HashSet<string>();
            foreach (AnimatorControllerParameter animatorControllerParameter in _animator.parameters)
            {
                string name = animatorControllerParameter.name;
                parameters.Add(name);

                switch (animatorControllerParameter.type)
                {
                    case AnimatorControllerParameterType.Trigger:
                        _animator.ResetTrigger(name);
                        break;
                    case AnimatorControllerParameterType.Bool:
                        _animator.SetBool(name, animatorControllerParameter.defaultBool);
                        break;
                    case AnimatorControllerParameterType.Int:
                        _animator.SetInteger(name, animatorControllerParameter.defaultInt);
                        break;
                    case AnimatorControllerParameterType.Float:
                        _animator.SetFloat(name, animatorControllerParameter.defaultFloat);
                        break;
                }
            }

            if (parameters.Contains("Reset"))
            {
                _animator.SetTrigger("Reset");
            }
        }
    }
}

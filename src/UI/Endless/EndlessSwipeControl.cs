using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.UI.Buttons;
using Assets.Scripts.UI.Game;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.Endless
{
    /// <summary>
    /// IPointerX handling of game + buttons
    /// </summary>
    [RequireComponent(typeof(EventTrigger))]
    [RequireComponent(typeof(BoxCollider2D))]
    [RequireComponent(typeof(UnityGameBoard))]
    [RequireComponent(typeof(SwipeControl))]
    [UsedImplicitly]
    public sealed class EndlessSwipeControl : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IDragHandler
    {
        /// <summary>
        /// Collider2D components.
        /// </summary>
        private BoxCollider2D[] _colliders;

        /// <summary>
        /// MonoBehaviour component reference.
        /// </summary>
        private SwipeControl _swipeControl;

        /// <summary>
        /// MonoBehaviour component reference.
        /// </summary>
        private UnityGameBoard _gameBoard;

        /// <summary>
        /// MonoBehaviour component reference.
        /// </summary>
        private RectTransform _transform;

        /// <summary>
        /// Active button, if any.
        /// </summary>
        private UnityButton _activeButton;

        /// <summary>
        /// True if DownUp is swiping, false otherwise.
        /// </summary>
        private bool _swiping;

        /// <summary>
        /// OverrideUseable will cause OnPointerDown events to be ignored if true, if set.
        /// </summary>
        public bool? OverrideUseable { get; set; }

        #region Unity Lifecycle Methods

        /// <summary>
        /// Unity Start() lifecycle method.
        /// </summary>
        [UsedImplicitly]
        private void Start()
        {
            _swiping = false;
            _colliders = GetComponents<BoxCollider2D>();
            _transform = GetComponent<RectTransform>();
            _swipeControl = GetComponent<SwipeControl>();
            _gameBoard = GetComponent<UnityGameBoard>();
        }

        /// <summary>
        /// Unity OnEnable() lifecycle method.
        /// This is expected to reset any cached state between scenes.
        /// </summary>
        [UsedImplicitly]
        private void OnEnable()
        {
            _swiping = false;
            _activeButton = null;
        }

        /// <summary>
        /// Unity OnDisable() lifecycle method.
        /// Necessary to guarantee finalizing swipe/click interactions on scene transitions.
        /// </summary>
        [UsedImplicitly]
        private void OnDisable()
        {
            // Without an active swipe there is nothing to finalize, so only a stray button
            // reference is released.
            if (!_swiping)
            {
                _activeButton?.OnDisable();
                _activeButton = null;
                return;
            }

            // A gesture goes to the button or to the swipe control, never both, so only the one
            // that received the press is released.
            if (_activeButton != null)
            {
                _activeButton.OnDisable();
            }
            else
            {
                _swipeControl.OnDisable();
            }
            _activeButton = null;
            _swiping = false;
        }

        /// <summary>
        /// Unity OnApplicationPause lifecycle method.
        /// </summary>
        [UsedImplicitly]
        private void OnApplicationPause(bool paused)
        {
            // Resume does nothing here; the next pointer down starts a fresh gesture.
            if (!paused)
            {
                return;
            }

            OnDisable();
        }

        /// <summary>
        /// Unity OnApplicationFocus lifecycle method.
        /// </summary>
        [UsedImplicitly]
        private void OnApplicationFocus(bool hasFocus)
        {
            // Any gesture in progress is finalized when focus is lost so it cannot stay
            // half-pressed.
            if (hasFocus)
            {
                return;
            }

            OnDisable();
        }

        #endregion

        #region IPointerX Interfaces

        /// <summary>
        /// IPointerUpHandler implementation.
        /// </summary>
        public void OnPointerUp(PointerEventData pointerEventData)
        {
            // A release with no accepted press (for example one rejected by OnPointerDown) is
            // dropped, so it is never forwarded.
            if (!_swiping)
            {
                _activeButton = null;
                return;
            }

            if (!(_activeButton is null))
            {
                _activeButton.OnPointerUp(pointerEventData);
            }
            else
            {
                _swipeControl.OnPointerUp(pointerEventData);
            }

            // Both fields are reset after each release so the next gesture starts with no target.
            _activeButton = null;
            _swiping = false;
        }

        /// <summary>
        /// IPointerDownHandler implementation.
        /// </summary>
        public void OnPointerDown(PointerEventData pointerEventData)
        {
            // If overriding useable state, fail.
            if (OverrideUseable is false)
            {
                // Only an explicit false blocks input; null and true fall through to the normal
                // checks.
                this.Log("Ignoring input due to OverrideUseable: {0}.", OverrideUseable);
                _swiping = false;
                _activeButton = null;
                return;
            }

            // If not interactable, decide if hovering a useable button to fail.
            if (!_gameBoard.Interactable)
            {
                // While a confirmation is pending, any touch cancels the most recently started one
                // and does nothing else.
                if (_gameBoard.InModalConfirmation)
                {
                    var confirming = ButtonWithActiveConfirmation();
                    if (!(confirming is null))
                    {
                        this.Log("Canceling in-progress confirmation of {0}.", confirming.gameObject);
                        confirming.Cancel();
                    }

                    _swiping = false;
                    _activeButton = null;
                    return;
                }
                if (_gameBoard.NonInteractableDueToGameState)
                {
                    // When the game state blocks moves, touching a button gives invalid-move
                    // feedback instead of silence. A touch that hits no button falls through and
                    // may still begin a swipe.
                    var button = DetermineActiveButton(pointerEventData);
                    if (!(button is null))
                    {
                        this.Log("No moves left!");
                        button?.OnInvalid();
                        _gameBoard.OnInvalid();
                        _swiping = false;
                        _activeButton = null;
                        return;
                    }
                }
                else
                {
                    // Any other non-interactable reason swallows the touch.
                    this.Log("Ignoring input due to current GameBoard interactable setting: {0}.", _gameBoard.Interactable);
                    _swiping = false;
                    _activeButton = null;
                    return;
                }
            }

            // Fail if the swipe started outside of our collider, and outside of any of our knonw buttons' colliders.
            if (pointerEventData.TryGetLocalPoint(_transform, out var localPosition))
            {
                // A touch outside the rect is still accepted if it lands inside one of the extra
                // box colliders. If the local point cannot be computed, the touch is accepted
                // without this check.
                if (!_transform.rect.Contains(localPosition))
                {
                    var zones = _colliders
                        .Select(collider2D => new Rect(collider2D.offset - collider2D.size / 2, collider2D.size));
                    if (!zones.Any(area => area.Contains(localPosition)))
                    {
                        this.LogWarn("Pointer down outside of contact area, ignoring. Pointer local: [{0}], Contact area: [{1}].", localPosition, _transform.rect);
                        _activeButton = null;
                        _swiping = false;
                        return;
                    }
                }
            }

            // When swiping begins, cache active swiping.
            _swiping = true;

            // Determine the active button and dispatch.
            _activeButton = DetermineActiveButton(pointerEventData);
            if (!(_activeButton is null))
            {
                _activeButton.OnPointerDown(pointerEventData);
            }
            else
            {
                _swipeControl.OnPointerDown(pointerEventData);
            }
        }

        /// <summary>
        /// IDragHandler implementation.
        /// </summary>
        public void OnDrag(PointerEventData pointerEventData)
        {
            if (!_swiping)
            {
                return;
            }

            if (!(_activeButton is null))
            {
                _activeButton.OnDrag(pointerEventData);
            }
            else
            {
                _swipeControl.OnDrag(pointerEventData);
            }
        }

        #endregion

        /// <summary>
        /// Determines the active <see cref="UnityButton"/>, if any, from the PointerEventData world point.
        /// </summary>
        /// <param name="pointerEventData">PointerEventData to use for world point.</param>
        /// <returns><see cref="UnityButton"/>, or null if none found.</returns>
        private UnityButton DetermineActiveButton(PointerEventData pointerEventData)
        {
            if (pointerEventData.TryGetWorldPoint(_transform, out var pointerWorldPosition))
            {
                var active = _gameBoard.Buttons
                    .Where(unityButton => unityButton)
                    .Where(unityButton => unityButton.Interactable(out _))
                    .Where(unityButton =>
                    {
                        var collider = unityButton.GetComponent<Collider2D>();
                        if (!collider)
                        {
                            return false;
                        }

                        return collider.OverlapPoint(pointerWorldPosition);
                    })
                    .FirstOrDefault();
                this.Log("Active button: {0}.", active?.gameObject?.GetInstanceID().ToString() ?? "null");
                return active;
            }

            return null;
        }

        /// <summary>
        /// Determines if an <see cref="AbstractUIButton"/> has an active confirmation.
        /// </summary>
        /// <returns>AbstractUIButton, if any.</returns>
        private AbstractUIButton ButtonWithActiveConfirmation()
        {
            // With several confirmations pending, the one with the latest ConfirmationTime is
            // returned.
            return _gameBoard?.Menus
                .Select(menuObject => menuObject.GetComponent<AbstractUIButton>())
                .Where(uiButton => uiButton)
                .Where(uiButton => uiButton.isActiveAndEnabled)
                .Where(uiButton => uiButton.ConfirmationTime.HasValue)
                .OrderBy(uiButton => uiButton.ConfirmationTime.Value)
                .LastOrDefault();
        }
    }
}

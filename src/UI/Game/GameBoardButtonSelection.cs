/*
 * Routes pointer input on the game board to one UnityButton at a time. OnPointerDown hit-tests the
 * board's buttons at the pointer and keeps the match in _activeButton, and later drag and up
 * events go to that same button until the up event clears it. When the board is not interactable,
 * a press instead cancels the newest pending menu confirmation or, if game state is the cause,
 * reports an invalid tap. Losing focus or pausing releases the held button.
 */
using System.Linq;
using Assets.Scripts.Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.Game
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(Collider2D))]
    [RequireComponent(typeof(UnityGameBoard))]
    public sealed class GameBoardButtonSelection : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
    {
        private UnityGameBoard _gameBoard;
        private RectTransform _transform;
        /// <summary>
        /// Button captured on pointer down; while null, drag and up events are ignored.
        /// </summary>
        private UnityButton _activeButton;

        [UsedImplicitly]
        private void Start()
        {
            _transform = GetComponent<RectTransform>();
            _gameBoard = GetComponent<UnityGameBoard>();
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            _activeButton = null;
        }

        [UsedImplicitly]
        private void OnDisable()
        {
            // The held button gets its OnDisable call before the reference is dropped, since no
            // pointer-up will be forwarded to it afterwards.
            _activeButton?.OnDisable();
            _activeButton = null;
        }

        [UsedImplicitly]
        private void OnApplicationPause(bool paused)
        {
            // Pause behaves like losing focus: it releases the held button, and resuming only
            // clears the reference.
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
        private void OnApplicationFocus(bool hasFocus)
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

        public void OnPointerDown(PointerEventData pointerEventData)
        {
            if (!_gameBoard.Interactable)
            {
                if (_gameBoard.InModalConfirmation)
                {
                    // A press during a modal confirmation only cancels it and never starts a new
                    // button press.
                    var buttonInConfirmation = ButtonWithActiveConfirmation();

                    if (!(buttonInConfirmation is null))
                    {
                        this.Log("Canceling in-progress confirmation of {0}.", buttonInConfirmation.gameObject);
                        buttonInConfirmation.Cancel();
                    }

                    _activeButton = null;
                    return;
                }

                // Only handle an invalid click if the game state is the cause of this board being non-interactable
                {
                    if (_gameBoard.NonInteractableDueToGameState)
                    {
                        // The hit-test skips buttons that are not interactable, so only an
                        // interactable button under the pointer gets OnInvalid; the board's
                        // OnInvalid runs either way.
                        var uiButton = DetermineActiveButton(pointerEventData);
                        if (!(uiButton is null))
                        {
                            uiButton.OnInvalid(false);
                        }

                        _gameBoard.OnInvalid();
                    }

                    _activeButton = null;
                    return;
                }
            }

            _activeButton = DetermineActiveButton(pointerEventData);
            _activeButton?.OnPointerDown(pointerEventData);
        }

        public void OnPointerUp(PointerEventData pointerEventData)
        {
            _activeButton?.OnPointerUp(pointerEventData);
            _activeButton = null;
        }

        public void OnDrag(PointerEventData pointerEventData)
        {
            _activeButton?.OnDrag(pointerEventData);
        }

        private UnityButton DetermineActiveButton(PointerEventData pointerEventData)
        {
            if (pointerEventData.TryGetWorldPoint(_transform, out var pointerWorldPosition))
            {
                // Destroyed buttons fail the implicit bool check and are skipped; where colliders
                // overlap, the first match in Buttons order wins.
                var active = _gameBoard.Buttons
                    .Where(unityButton => unityButton)
                    .Where(unityButton => unityButton.Interactable(out _))
                    .Where(unityButton =>
                    {
                        var collider = unityButton.GetComponent<Collider2D>();
                        return collider && collider.OverlapPoint(pointerWorldPosition);
                    })
                    .FirstOrDefault();

                this.Log("Active button: [{0}].", active?.gameObject.GetInstanceID());
                return active;
            }

            return null;
        }

        /// <summary>
        /// Among enabled menu buttons with a ConfirmationTime, sorting ascending and taking the
        /// last returns the one with the largest time; the result is null when none qualify or the
        /// board is unset.
        /// </summary>
        private Buttons.AbstractUIButton ButtonWithActiveConfirmation()
        {
            return _gameBoard?.Menus
                .Select(menuObject => menuObject.GetComponent<Buttons.AbstractUIButton>())
                .Where(uiButton => uiButton)
                .Where(uiButton => uiButton.isActiveAndEnabled)
                .Where(uiButton => uiButton.ConfirmationTime.HasValue)
                .OrderBy(uiButton => uiButton.ConfirmationTime!.Value)
                .LastOrDefault();
        }
    }
}

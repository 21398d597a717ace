using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.LevelEditor
{
    /// <summary>
    /// A level-editor grid slot that can be dragged from and dropped onto; the drag shows a
    /// temporary button that follows the pointer.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    [RequireComponent(typeof(EventTrigger))]
    [RequireComponent(typeof(ButtonData))]
    [RequireComponent(typeof(Image))]
    [RequireComponent(typeof(CircleCollider2D))]
    [RequireComponent(typeof(RectTransform))]
    public sealed class ButtonDestination : MonoBehaviour, IBeginDragHandler, IPointerUpHandler, IPointerDownHandler,
        // ReSharper disable once RedundantNameQualifier
        UnityEngine.EventSystems.IDragHandler
    // ReSharper restore RedundantNameQualifier
    {
        private ButtonData _buttonData;
        private RectTransform _transform;

        public static Sprite GridOutlineInternal;
        private Image _image;
        /// <summary>
        /// Loads the outline sprite once and caches it in the static field for all slots.
        /// </summary>
        private static Sprite GridOutline =>
            GridOutlineInternal ? GridOutlineInternal 
                : (GridOutlineInternal = Resources.Load<Sprite>("LevelEditor/LevelEditorTileBackground"));

        /// <summary>
        /// A reference to the data in who's spirit this <seealso cref="UnityEngine.Component"/> lives in.
        /// </summary>
        public ButtonData ButtonData => _buttonData;

        /// <summary>
        /// The <seealso cref="GameObject"/> that is being spawned by <seealso cref="StartDrag"/>.
        /// </summary>
        private GameObject _spawnedButton;

        public static GameObject NewDestination(Location location)
        {
            var destination
                = new GameObject($"Destination ({location})", typeof(ButtonDestination));

            destination.GetComponent<Image>().sprite = GridOutline;

            return destination;
        }

        [UsedImplicitly]
        private void Start()
        {
            _transform = GetComponent<RectTransform>();
            _image = GetComponent<Image>();
            _buttonData = GetComponent<ButtonData>();
        }

        public void OnBeginDrag(PointerEventData pointerEventData) => StartDrag(pointerEventData);

        // ReSharper disable once RedundantNameQualifier
        public void OnDrag(PointerEventData pointerEventData)
        // ReSharper restore RedundantNameQualifier
        {
            // Empty slots start no drag, so pointer events on them are ignored.
            if (!_buttonData.IsValid())
            {
                return;
            }

            if (!_spawnedButton)
            {
                this.LogWarn("Expected SpawnedButton to exist, but didn't, exiting OnDrag early.");
                return;
            }

            // Move the button to the world position of the cursor.
            if (GetWorldPoint(pointerEventData, out Vector3 worldPoint))
            {
                _spawnedButton.transform.position = worldPoint;
            }
        }

        public void OnPointerDown(PointerEventData pointerEventData)
        {
            // No action
        }

        public void OnPointerUp(PointerEventData pointerEventData)
        {
            Vector3 globalPointerPosition;

            if (!_buttonData.IsValid())
            {
                return;
            }

            if (!_spawnedButton)
            {
                this.LogWarn("No button spawned, ignoring OnButtonUp.");
                return;
            }

            var spawnedCollider = _spawnedButton.GetComponent<Collider2D>();

            if (!spawnedCollider)
            {
                this.LogWarn("No Collider2D found on SpawnedButton, fast-exiting OnButtonUp.");
                Destroy(_spawnedButton.gameObject);
                _spawnedButton = null;
                return;
            }

            // At most four overlapping colliders are considered; further overlaps are dropped by
            // OverlapCollider.
            var otherColliders = new Collider2D[4];
            var foundCount = spawnedCollider.OverlapCollider(new ContactFilter2D().NoFilter(), otherColliders);
            // Checks each collider for a ButtonDestination component, filtering non-null values and then
            // transforming them into a collection of collider and destination tuples.
            var collideables = otherColliders.Take(foundCount)
                .Select(
                    destinationCollider =>
                        Tuple.Create(destinationCollider, destinationCollider.GetComponent<ButtonDestination>()))
                .Where(colliderAndDestination => colliderAndDestination.Item2)
                .ToList();

            // Defaults to clearing this slot: a drop outside any slot, or on another slot, removes
            // the button from here.
            var destinationNeedsCleanup = true;

            // If the button was released on top of one of these destinations, update it with the new data.
            if (GetWorldPoint(pointerEventData, out globalPointerPosition)
                && Intersects(globalPointerPosition, collideables, out var foundDestination))
            {
                // In case both are over another destination, determine the closest one by magnitude.
                foundDestination = collideables
                    .OrderBy(result => (globalPointerPosition - result.Item1.bounds.center).sqrMagnitude)
                    .Select(result => result.Item2).FirstOrDefault();

                if (foundDestination)
                {
                    // The dragged object supplies the sprite and rotation; it must still exist
                    // here, so it is destroyed only afterwards.
                    foundDestination.Accept(_buttonData, _spawnedButton);

                    // We cannot self-accept, if we do, don't cleanup.
                    destinationNeedsCleanup = foundDestination != this;
                }
            }

            Destroy(_spawnedButton.gameObject);
            _spawnedButton = null;

            // Since they released from the button, let's get rid of the data we have here
            // if we moved the data from here to another location.
            if (destinationNeedsCleanup)
            {
                // Assigns the cached field directly, which stays null unless GridOutline was read
                // earlier, as NewDestination does.
                _image.sprite = GridOutlineInternal;
                _buttonData.Clear();
            }
        }

        /// <summary>
        /// Starts a drag operation by spawning a sprite that represents this <seealso cref="UnityEngine.Component"/>.
        /// </summary>
        /// <param name="pointerEventData">
        ///     A pointer event data reference containing the position the spawned button should be located at.
        /// </param>
        private void StartDrag(PointerEventData pointerEventData)
        {
            // Guards against a second drag starting while one spawned button is still alive.
            if (_spawnedButton)
            {
                this.LogWarn("SpawnedButton {0} is not null, exiting early.", _spawnedButton);
                return;
            }

            if (!_buttonData.IsValid())
            {
                this.Log("Ignoring drag of non-valid ButtonData {0}.", _buttonData);
                return;
            }

            // The spawned button needs a CircleCollider2D so OnPointerUp can find the slots it
            // overlaps.
            _spawnedButton = new GameObject("SpawnedButton",
                typeof(RectTransform),
                typeof(Image),
                typeof(CircleCollider2D))
            {
                layer = LayerMask.NameToLayer("UI")
            };

            _spawnedButton.GetComponent<Image>().sprite = _image.sprite;

            var spawnedRectTransform = _spawnedButton.GetComponent<RectTransform>();

            // Set up the spawned's default properties.
            spawnedRectTransform.SetParent(_transform.parent, false);
            spawnedRectTransform.rotation = _transform.rotation;
            spawnedRectTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            spawnedRectTransform.sizeDelta = new Vector2(_transform.rect.width, _transform.rect.height);

            // Move the spawned button to the world position of the cursor.
            if (GetWorldPoint(pointerEventData, out var worldPoint))
            {
                spawnedRectTransform.position = worldPoint;
            }

            // Make "this" invalid, until we drop, in which case we may re-validate.
            _image.sprite = GridOutlineInternal;

            this.Log("Spawned {0}", _buttonData);
        }

        /// <summary>
        /// Determines the global pointer position on the plane of this <seealso cref="UnityEngine.Component"/>s
        /// rectangle.
        /// </summary>
        /// <param name="pointerEventData">
        ///     Pointer data used to determine the world position of the cursor.
        /// </param>
        /// <param name="globalPointerPosition">
        ///     The global world position of the cursor.
        /// </param>
        /// <returns>
        ///     True if the cursor could be projected onto the rectangle's plane.
        /// </returns>
        private bool GetWorldPoint(PointerEventData pointerEventData, out Vector3 globalPointerPosition) =>
            RectTransformUtility.ScreenPointToWorldPointInRectangle(_transform,
                pointerEventData.position,
                pointerEventData.pressEventCamera,
                out globalPointerPosition);

        /// <summary>
        /// Determines if the point lies within any of the collideables' <seealso cref="Collider2D"/>s.
        /// </summary>
        /// <param name="point">
        ///     The point to test against the collideables.
        /// </param>
        /// <param name="collideables">
        ///     A set of colliders and their destinations to check.
        /// </param>
        /// <param name="destination">
        ///     An out parameter to set to the first collider we collided with or null if we didn't hit anything.
        /// </param>
        private bool Intersects(Vector2 point, List<Tuple<Collider2D, ButtonDestination>> collideables,
            out ButtonDestination destination)
        {
            // Returns the first colliding slot in list order; OnPointerUp re-picks by distance
            // afterwards.
            var match =
                collideables.FirstOrDefault(result => result.Item1.OverlapPoint(point));

            if (!Equals(match, null))
            {
                destination = match.Item2;
                return true;
            }

            destination = null;
            return false;
        }

        public void Accept(Button data)
        {
            _buttonData.CopyFrom(data);
        }

        public void Accept(ButtonData data) => _buttonData.CopyFrom(data);

        /// <summary>
        /// The rotation is copied too, so directional sprites keep their facing after a move.
        /// </summary>
        public void Accept(ButtonData data, Tuple<Sprite, Quaternion> spriteAndRotation)
        {
            // Update the image and move along.
            _image.sprite = spriteAndRotation.Item1;
            _transform.rotation = spriteAndRotation.Item2;
            Accept(data);
        }

        /// <summary>
        /// Accepts the data held by "another" ButtonDestination, and informs it that it's no longer
        /// being used.
        /// </summary>
        /// <param name="data">
        ///     A copy of the data that was in the spirit of "another".
        /// </param>
        /// <param name="draggableButton">
        ///     The sprite and tile used to determine what the user placed, which is used to properly visually update
        ///     what the Level Editor User sees.
        /// </param>
        public void Accept(ButtonData data, GameObject draggableButton)
        {
            // A sprite from an Image is preferred, then one from a SpriteRenderer; with neither
            // the data is not copied.
            if (!draggableButton)
            {
                this.LogWarn("Dragged a null button.");
                return;
            }

            // First try getting an Image, then a SpriteRenderer for the button to get the sprite.
            var image = draggableButton.GetComponent<Image>();
            Sprite sprite;
            if (image)
            {
                sprite = image.sprite;
            }
            else
            {
                // If the spawned button had no Image, try getting a SpriteRenderer.
                var spriteRenderer = draggableButton.GetComponent<SpriteRenderer>();

                if (spriteRenderer)
                {
                    sprite = spriteRenderer.sprite;
                }
                else
                {
                    this.LogWarn("No Image or SpriteRenderer found on {0}.", draggableButton);
                    return;
                }
            }

            Accept(data, Tuple.Create(sprite, draggableButton.transform.rotation));
        }
    }
}

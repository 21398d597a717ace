/*
 * Lets a toolbar button be copied onto the board by drag and drop. On Start the source registers
 * its ButtonData with the board found by tag. StartDrag, reached through OnBeginDrag, creates a
 * ghost with the same sprite at the pointer. OnDrag moves the ghost with the pointer. OnPointerUp
 * offers the button to the nearest overlapping destination and then destroys the ghost. Drag and
 * pointer-up calls with no ghost only log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.LevelEditor
{
  /// <summary>
  ///   This component creates buttons for users to drag and drop into the GameBoard.
  /// </summary>
  [RequireComponent(typeof(ButtonData))]
  [RequireComponent(typeof(Image))]
  [RequireComponent(typeof(RectTransform))]
  [RequireComponent(typeof(CircleCollider2D))]
  public sealed class ButtonSource : MonoBehaviour
  {
    /// <summary>
    /// The ghost that follows the pointer. StartDrag creates it and pointer up destroys it, so each
    /// source has at most one.
    /// </summary>
    private GameObject _spawnedButton;
    private RectTransform _transform;
    private Image _image;
    private ButtonData _buttonData;

    [UsedImplicitly]
    private void Start()
    {
      _transform = GetComponent<RectTransform>();
      _image = GetComponent<Image>();
      _buttonData = GetComponent<ButtonData>();

      // Without a tagged board, or a board component on it, registration is skipped and the board
      // will not know this button's sprite.
      var gameBoardGameObject = GameObject.FindGameObjectWithTag(LevelEditorGameBoard.Tag);
      if (!gameBoardGameObject)
      {
        this.LogWarn("Failed to find {0}.", nameof(LevelEditorGameBoard));
        return;
      }

      var gameBoard = gameBoardGameObject.GetComponent<LevelEditorGameBoard>();
      if (!gameBoard)
      {
        this.LogWarn("Failed to find LevelEditorGameBoard component on {0}.", gameBoardGameObject.transform);
        return;
      }

      gameBoard.Register(_buttonData);
    }

    public void OnDrag(PointerEventData pointerEventData)
    {
      if (!_spawnedButton)
      {
        this.LogWarn("Expected SpawnedButton to exist, but didn't, exiting OnDrag early.");
        return;
      }

      if (GetWorldPoint(pointerEventData, out var globalPointerPosition))
      {
        _spawnedButton.transform.position = globalPointerPosition;
      }
    }

    public void OnBeginDrag(PointerEventData pointerEventData)
    {
      StartDrag(pointerEventData);
    }

    public void OnPointerUp(PointerEventData pointerEventData)
    {
      if (!_spawnedButton)
      {
        this.LogWarn("No button spawned, ignoring OnButtonUp.");
        return;
      }

      var spawnedButtonCollider2D = _spawnedButton.GetComponent<Collider2D>();
      if (!spawnedButtonCollider2D)
      {
        this.LogWarn("No Collider2D found on SpawnedButton, fast-exiting OnButtonUp.");
        Destroy(_spawnedButton.gameObject);
        _spawnedButton = null;
        return;
      }

      // OverlapCollider fills at most the array's length, so at most four overlapping colliders
      // are considered.
      var results = new Collider2D[4];

      var hits = spawnedButtonCollider2D.OverlapCollider(new ContactFilter2D().NoFilter(), results);
      var filteredResults = new List<Tuple<Collider2D, ButtonDestination>>(hits);
      // Keeps only overlaps that carry a ButtonDestination; other colliders are logged and
      // skipped.
      for (var resultIndex = 0; resultIndex < hits; ++resultIndex)
      {
        var result = results[resultIndex];

        var buttonDestination = result.GetComponent<ButtonDestination>();
        if (!buttonDestination)
        {
          this.Log("No ButtonDestination found on {0}.", result.gameObject);
          continue;
        }

        var tuple = Tuple.Create(result, buttonDestination);
        filteredResults.Add(tuple);
      }

      if (GetWorldPoint(pointerEventData, out var globalPointerPosition))
      {
        // Picks the candidate whose bounds centre is nearest the pointer by squared distance. For
        // example, centres 0.3 and 0.8 away give 0.09 and 0.64, so the first wins. With no
        // candidates, or no pointer point, nothing is accepted.
        var destination = filteredResults.OrderBy(result => (globalPointerPosition - result.Item1.bounds.center).sqrMagnitude).Select(result => result.Item2)
          .FirstOrDefault();
        if (destination)
        {
          destination.Accept(_buttonData, _spawnedButton);
        }
      }

      // The ghost is destroyed whether or not a destination accepted it, and only after Accept has
      // seen it.
      Destroy(_spawnedButton.gameObject);
      _spawnedButton = null;
    }

    private bool GetWorldPoint(PointerEventData pointerEventData, out Vector3 globalPointerPosition)
    {
      // Projects the screen point onto the plane of this source's rect using the press camera.
      // Returns false when that ray misses the plane.
      return RectTransformUtility.ScreenPointToWorldPointInRectangle(_transform, pointerEventData.position, pointerEventData.pressEventCamera, out globalPointerPosition);
    }

    public void StartDrag(PointerEventData pointerEventData)
    {
      // A second start while a ghost exists is ignored, so the current drag keeps its ghost.
      if (_spawnedButton)
      {
        this.LogWarn("SpawnedButton {0} is not null, exiting early.", _spawnedButton);
        return;
      }

      _spawnedButton = new GameObject("SpawnedButton", typeof(RectTransform), typeof(Image), typeof(CircleCollider2D))
      {
        layer = LayerMask.NameToLayer("UI"),
      };
      _spawnedButton.GetComponent<Image>().sprite = _image.sprite;
      var spawnedButtonTransform = _spawnedButton.GetComponent<RectTransform>();
      // The ghost goes under this source's great-grandparent with its local values kept, so the
      // source needs at least three ancestors. Rotation and size are copied from the source so the
      // ghost looks like it.
      spawnedButtonTransform.SetParent(_transform.parent.parent.parent, false);
      spawnedButtonTransform.rotation = _transform.rotation;
      spawnedButtonTransform.localScale = new Vector3(1f, 1f, 1f);
      spawnedButtonTransform.sizeDelta = new Vector2(_transform.rect.width, _transform.rect.height);
      // If the pointer cannot be mapped, the ghost stays where the parent's local origin places it
      // until the next drag event.
      if (GetWorldPoint(pointerEventData, out var globalMousePosition))
      {
        spawnedButtonTransform.position = globalMousePosition;
      }

      this.Log("Spawned {0}", _buttonData);
    }
  }
}

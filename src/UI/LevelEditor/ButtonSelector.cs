/*
 * Scrolls a vertical list of button sources and decides, per drag, whether the gesture scrolls the
 * list or picks up one source. A pointer down records the press point in local and world space.
 * OnBeginDrag then picks the source under the press and starts in Swiping mode, switching straight
 * to Choosing if the drag leans sideways or has already travelled far horizontally. In Swiping
 * mode OnDrag moves the first child vertically within bounds, and can still switch to Choosing
 * mid-drag. In Choosing mode drag and pointer-up events are forwarded to the picked source, and
 * pointer up resets the drag state.
 */
using System;
using System.Linq;
using Assets.Scripts.Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.LevelEditor
{
  /// <summary>
  ///   This is a scrollable toolbar of button sources that hands sideways drags to the chosen source.
  /// </summary>
  [RequireComponent(typeof(EventTrigger))]
  [RequireComponent(typeof(BoxCollider2D))]
  [RequireComponent(typeof(RectTransform))]
  public sealed class ButtonSelector : MonoBehaviour, IBeginDragHandler, IPointerDownHandler, IDragHandler, IPointerUpHandler
  {
    private RectTransform _transform;
    private GameObject _buttonList;
    /// <summary>
    /// Press point in this toolbar's local space. It is the horizontal reference for
    /// ShouldSwitchToChoosing and is cleared on pointer up.
    /// </summary>
    private Vector2? _initialLocalPosition;
    /// <summary>
    /// Press point in world space, used to judge the drag's lean and to find the source under the
    /// press. Pointer up does not clear it; the next pointer down overwrites it.
    /// </summary>
    private Vector3? _initialWorldPosition;
    /// <summary>
    /// None until a drag begins, Swiping while the list scrolls, and Choosing once a source owns
    /// the drag.
    /// </summary>
    private LevelEditorInteractionMode _interactionMode;
    /// <summary>
    /// Set at drag start and after each scroll step. OnDrag does nothing while it is null.
    /// </summary>
    private Vector2? _localPointerPositionLastFrame;
    /// <summary>
    /// Picked once at drag start. It is null when the press hit no source, and then Choosing drags
    /// are forwarded nowhere.
    /// </summary>
    private ButtonSource _buttonSource;

    [UsedImplicitly]
    private void Awake()
    {
      _localPointerPositionLastFrame = null;
      _initialLocalPosition = null;
      _interactionMode = LevelEditorInteractionMode.None;
      _transform = this.GetComponent<RectTransform>();

      // Only the first child is used as the scrolled list. With no children _buttonList stays
      // unset, and swiping and source lookup both need it.
      var children = transform.childCount;
      this.Log("Found {0} children, expected 1.", children);
      if (0 < children)
      {
        var child = transform.GetChild(0);
        if (!child || !child.gameObject)
        {
          this.Log("No game object found on child.");
          return;
        }

        _buttonList = child.gameObject;
      }
    }

    public void OnPointerDown(PointerEventData pointerEventData)
    {
      if (pointerEventData.TryGetLocalPoint(_transform, out var localPoint))
      {
        _initialLocalPosition = localPoint;
      }

      if (pointerEventData.TryGetWorldPoint(_transform, out var worldPoint))
      {
        _initialWorldPosition = worldPoint;
      }
    }

    public void OnDrag(PointerEventData pointerEventData)
    {
      if (!_localPointerPositionLastFrame.HasValue)
      {
        _interactionMode = LevelEditorInteractionMode.None;
        this.LogWarn("OnDrag without an LocalPointerPositionLastFrame.");
        return;
      }

      var localPointerPositionLastFrame = _localPointerPositionLastFrame.Value;

      switch (_interactionMode)
      {
        case LevelEditorInteractionMode.Swiping:
        {
          // A swipe becomes a choice once horizontal travel from the press reaches three quarters
          // of the toolbar width. The list is not scrolled on the frame of the handover.
          if (ShouldSwitchToChoosing(pointerEventData))
          {
            _interactionMode = LevelEditorInteractionMode.Choosing;
            if (_buttonSource)
            {
              _buttonSource.OnBeginDrag(pointerEventData);
            }

            return;
          }

          var movableTransform = _buttonList.GetComponent<RectTransform>();
          // Half the overflow height bounds the scroll. For example, a 900 tall list in a 500 tall
          // toolbar may move between -200 and 200; a list shorter than the toolbar stays put.
          var yBound = Math.Max(0f, (movableTransform.rect.height - _transform.rect.height) / 2);
          if (pointerEventData.TryGetLocalPoint(_transform, out var localPosition))
          {
            // Only vertical motion scrolls, measured from the last applied pointer position rather
            // than the press. For example, a pointer going from y 40 to 55 moves the list up 15
            // before clamping.
            var yDelta = localPosition.y - localPointerPositionLastFrame.y;

            var localPositionOfMoveable = (Vector2)movableTransform.localPosition;
            localPositionOfMoveable.y += yDelta;
            localPositionOfMoveable.y = Math.Max(-yBound, localPositionOfMoveable.y);
            localPositionOfMoveable.y = Math.Min(yBound, localPositionOfMoveable.y);
            movableTransform.localPosition = localPositionOfMoveable;

            // Updated only when a local point was found, so motion from a frame that could not be
            // mapped is added into the next step.
            _localPointerPositionLastFrame = localPosition;
          }

          break;
        }

        case LevelEditorInteractionMode.Choosing:
        {
          if (_buttonSource)
          {
            _buttonSource.OnDrag(pointerEventData);
          }

          break;
        }

        case LevelEditorInteractionMode.None:
        default:
          break;
      }
    }

    public void OnBeginDrag(PointerEventData pointerEventData)
    {
      _interactionMode = LevelEditorInteractionMode.Swiping;

      // lean is true when the pointer has moved further sideways than vertically since the press.
      // For example, 30 across and 10 up starts choosing at once.
      var lean = false;
      if (pointerEventData.TryGetWorldPoint(_transform, out var currentWorldPosition) && _initialWorldPosition.HasValue)
      {
        var xDifference = Math.Abs(currentWorldPosition.x - _initialWorldPosition.Value.x);
        var yDifference = Math.Abs(currentWorldPosition.y - _initialWorldPosition.Value.y);
        lean = yDifference < xDifference;
      }

      // Looked up before the mode decision so that either path can hand the drag to it.
      _buttonSource = GetButtonSourceOfChild(pointerEventData);

      if (ShouldSwitchToChoosing(pointerEventData) || lean)
      {
        _interactionMode = LevelEditorInteractionMode.Choosing;
        if (_buttonSource is not null)
        {
          _buttonSource.OnBeginDrag(pointerEventData);
        }
      }

      // Seeds the scroll delta. Without it the first OnDrag would reset the mode to None.
      if (pointerEventData.TryGetLocalPoint(_transform, out var localPoint))
      {
        _localPointerPositionLastFrame = localPoint;
      }
    }

    public void OnPointerUp(PointerEventData pointerEventData)
    {
      switch (_interactionMode)
      {
        // Only a source that owns the drag gets the pointer up, which is where its drop is
        // resolved.
        case LevelEditorInteractionMode.Choosing:
        {
          if (_buttonSource)
          {
            _buttonSource.OnPointerUp(pointerEventData);
          }

          break;
        }

        case LevelEditorInteractionMode.None:
          break;
        case LevelEditorInteractionMode.Swiping:
          break;
        default:
          break;
      }

      // All per-drag state is cleared so the next press starts fresh in None mode.
      _initialLocalPosition = null;
      _interactionMode = LevelEditorInteractionMode.None;
      _localPointerPositionLastFrame = null;
      _buttonSource = null;
    }

    /// <summary>
    /// Returns true once horizontal local distance from the press is at least 75% of the toolbar
    /// width; for a 200 wide toolbar that is 150. Returns false with no press point or when the
    /// pointer cannot be mapped.
    /// </summary>
    private bool ShouldSwitchToChoosing(PointerEventData pointerEventData)
    {
      if (_initialLocalPosition == null)
      {
        return false;
      }

      var initialLocalPosition = _initialLocalPosition.Value;
      if (pointerEventData.TryGetLocalPoint(_transform, out var localPosition))
      {
        var xDifference = Math.Abs(localPosition.x - initialLocalPosition.x);

        return _transform.rect.width * .75f <= xDifference;
      }

      return false;
    }

    /// <summary>
    /// Tests each list child's collider at a point built from the press x and the current pointer
    /// y, and returns the ButtonSource of the first matching child in list order. Returns null
    /// without a press point or when nothing matches.
    /// </summary>
    private ButtonSource GetButtonSourceOfChild(PointerEventData pointerEventData)
    {
      if (_initialWorldPosition == null)
      {
        return null;
      }

      var initialWorldPosition = _initialWorldPosition.Value;
      if (pointerEventData.TryGetWorldPoint(_transform, out var currentWorldPosition))
      {
        currentWorldPosition.x = initialWorldPosition.x;
      }

      var numberOfButtons = _buttonList.transform.childCount;
      return Enumerable
        .Range(0, numberOfButtons)
        .Select(childIndex => _buttonList.transform.GetChild(childIndex))
        .Where(child =>
        {
          var childCollider = child.GetComponent<Collider2D>();
          return childCollider && childCollider.OverlapPoint(currentWorldPosition);
        })
        .Select(childCollider => childCollider.GetComponent<ButtonSource>())
        .FirstOrDefault(buttonSource => buttonSource);
    }
  }
}

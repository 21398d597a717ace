/*
 * Routes pointer input on a swipeable panel either to a child element under the pointer or to the
 * panel's SwipeControl. Start gathers the Collider2D of every descendant, level by level. On
 * pointer down, the first collider that overlaps the pointer's world position becomes the target,
 * and that collider's first active, enabled handler gets down, drag and up. A press over no
 * collider sends the whole gesture to the SwipeControl. The chosen collider is the state the three
 * handlers share: it is set on pointer down and cleared on pointer up, enable, disable, pause and
 * focus changes, so an interrupted gesture keeps no stale target.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.MainMenu
{
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(EventTrigger))]
    [RequireComponent(typeof(SwipeControl))]
    public sealed class MainGuiSwipe : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        [UsedImplicitly]
        private void Start()
        {
            _swipeControl = GetComponent<SwipeControl>();
            _transform = GetComponent<RectTransform>();
            // Built once, so children added after Start are never hit-tested; list order follows
            // EnumerateChildren, shallower levels first.
            _childColliders = EnumerateChildren()
                .Where(childTransform => childTransform)
                .Select(childTransform => childTransform.GetComponent<Collider2D>())
                .Where(childCollider => childCollider)
                .ToList();
        }

        [UsedImplicitly]
        private void OnEnable() { _chosenCollider = null; }

        [UsedImplicitly]
        private void OnDisable() { _chosenCollider = null; }

        // ReSharper disable once IdentifierTypo
        [UsedImplicitly]
        private void OnApplicationPause(bool paused)
        {
            if (paused) OnDisable();
            else OnEnable();
        }

        // ReSharper disable once IdentifierTypo
        [UsedImplicitly]
        private void OnApplicationFocus(bool hasFocus)
        {
            if (hasFocus) OnEnable();
            else OnDisable();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // When no world point is found the press reaches neither a child nor the swipe
            // control.
            if (!eventData.TryGetWorldPoint(_transform, out var worldCoordinate))
            {
                this.LogWarn("Failed to retrieve world point from event data.");
                return;
            }

            // When several colliders overlap the point, the earliest in breadth-first order wins,
            // so a direct child beats a grandchild.
            _chosenCollider = _childColliders.FirstOrDefault(childCollider => childCollider.OverlapPoint(worldCoordinate));

            if (_chosenCollider != null)
            {
                // If the collider has no enabled handler it still stays chosen, so drag and up for
                // this gesture also skip the swipe control.
                var routeTo = EnabledHandler<IPointerDownHandler>();
                if (routeTo != null) routeTo.OnPointerDown(eventData);
                else this.LogWarn("Routed pointer down to {0}, but no PointerDownHandler detected.", _chosenCollider.transform);
            } else
            {
                this.Log("No matching child collider found, routing pointer data to swipe control.");
                _swipeControl.OnPointerDown(eventData);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            // IMPORTANT: Dragging onto a child collider after an initial pointer down *outside* of the area of any child caused the swipe control
            //            to become unresponsive, since the initial pointer down was routed to the swipe control, but no target handler.
            if (_chosenCollider != null) EnabledHandler<IDragHandler>()?.OnDrag(eventData);
            else _swipeControl.OnDrag(eventData);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (_chosenCollider != null) EnabledHandler<IPointerUpHandler>()?.OnPointerUp(eventData);
            else _swipeControl.OnPointerUp(eventData);

            // Reset after routing so the next press chooses its target afresh.
            _chosenCollider = null;
        }

        /// <summary>The chosen collider's first handler of the kind that is active and enabled.</summary>
        private T EnabledHandler<T>() where T : class =>
            _chosenCollider.GetComponents<T>().FirstOrDefault(handler => handler is Behaviour { isActiveAndEnabled: true });

        /// <summary>
        /// Yields all descendants breadth-first: each pass yields the children of every transform
        /// in parents, and those children become the next pass's parents. For root→A,B and A→C the
        /// order is A, B, C, and the walk ends on a level with no children.
        /// </summary>
        private IEnumerable<Transform> EnumerateChildren()
        {
            var parents = new List<Transform> { _transform };
            var children = new List<Transform>();

            while (0 != parents.Count)
            {
                foreach (var parent in parents)
                {
                    var childCount = parent.childCount;
                    for (var i = 0; i < childCount; ++i)
                    {
                        var child = parent.GetChild(i);
                        children.Add(child);
                        yield return child;
                    }
                }

                // The two lists are swapped and the old parents list is cleared for reuse as the
                // next children buffer instead of allocating a new list each level.
                var swap = parents;
                parents = children;
                swap.Clear();
                children = swap;
            }
        }

        private SwipeControl _swipeControl;
        private RectTransform _transform;
        private List<Collider2D> _childColliders;
        /// <summary>
        /// Owner of the current gesture; null means the gesture belongs to the swipe control.
        /// </summary>
        private Collider2D _chosenCollider;
    }
}

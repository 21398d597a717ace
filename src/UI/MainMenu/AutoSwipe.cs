/*
 * Queues swipe requests and runs them one at a time through the assigned SwipeControl in the
 * configured direction. Pointer up or a direct Swipe call enqueues an action that starts a
 * coroutine, and Update releases at most one queued action per frame, only while no swipe is
 * running.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Assets.Scripts.UI.MainMenu
{
    public sealed class AutoSwipe : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
    {
        [UsedImplicitly]
        private void Start()
        {
            if (Direction == Direction.None) this.LogWarn("No direction set.");
            else this.Log("Set up with direction {0}.", Direction);

            if (!SwipeControl) this.LogWarn("No SwipeControl set.");
        }

        [UsedImplicitly]
        public void Update()
        {
            if (_swiping) return;
            // StartCoroutine runs the coroutine up to its first yield at once, so _swiping is
            // already true before the next Update and the rest of the queue waits.
            if (0 < _delayedUiActions.Count) _delayedUiActions.Dequeue()();
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            if (!SwipeControl) return;
            Swipe();
        }

        public void Swipe(float? durationSecondsOverride = default)
        {
            _delayedUiActions.Enqueue(() => { StartCoroutine(SwipeEnumerator(durationSecondsOverride)); });
        }

        private IEnumerator SwipeEnumerator(float? durationSecondsOverride = default)
        {
            // Without a SwipeControl the coroutine ends before setting _swiping, so the queue
            // keeps draining.
            if (!SwipeControl) yield break;

            _swiping = true;

            try
            {
                this.Log("Beginning swipe to {0}.", Direction);
                // The swipe enumerator is stepped once per frame here, so _swiping stays true
                // until that swipe completes.
                var swiping = SwipeControl.Swipe(Direction, durationSecondsOverride);
                while (swiping.MoveNext()) yield return null;
            }
            finally
            {
                // Cleared in finally so an exception from the swipe enumerator does not block the
                // queue for good.
                _swiping = false;
            }
        }

        public AutoSwipe()
        {
            _delayedUiActions = new Queue<Action>();
        }

        public Direction Direction;
        public SwipeControl SwipeControl;
        private readonly Queue<Action> _delayedUiActions;
        private bool _swiping;

        public void OnPointerDown(PointerEventData eventData) { }

        public void OnDrag(PointerEventData eventData) { }
    }
}

/*
 * Fades a sprite's alpha between zero and the alpha of Color, one fade at a time. FadeIn and
 * FadeOut only queue a request, and Update starts the next one on a frame when no fade is running,
 * so quick successive calls play one after another. The coroutine moves alpha from its current
 * value toward the target and updates FadeProgress each frame. Cancel, enabling or disabling drops
 * every queued request and makes the sprite invisible.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.Utility
{
    [RequireComponent(typeof(SimpleSpriteColor))]
    [RequireComponent(typeof(SpriteRenderer))]
    [RequireComponent(typeof(RectTransform))]
    public sealed class Fade : MonoBehaviour
    {
        public Color Color;
        public float FadeInDurationSeconds = 1;
        public float FadeOutDurationSeconds = 1;
        private SpriteRenderer _renderer;
        private readonly Queue<Action> _delayedUiActions = new Queue<Action>();
        private bool _fading;
        private float _fadeFrom;
        private float _fadeTo;
        private float _fadeProgress;

        /// <summary>
        /// Stays true while requests wait in the queue, not only during a running fade, so callers
        /// can wait for a whole sequence to finish.
        /// </summary>
        public bool Fading => _fading || _delayedUiActions.Any();
        public float FadeProgress => _fadeProgress;
        
        [UsedImplicitly]
        private void Start()
        {
            _renderer = this.GetComponent<SpriteRenderer>();
            Color renderColor = this.Color;
            renderColor.a = 0;
            _renderer.color = renderColor;
            _fadeFrom = 0;
            _fadeTo = this.Color.a;
            // FadeIn aims at _fadeTo and FadeOut at _fadeFrom; progress 1 means no fade is under
            // way.
            _fadeProgress = 1;
        }

        [UsedImplicitly]
        private void Update()
        {
            if (_fading)
            {
                return;
            }

            // At most one request is taken per frame, and none while a fade runs.
            if (_delayedUiActions.Count > 0)
            {
                Action nextFade = _delayedUiActions.Dequeue();
                nextFade?.Invoke();
            }
        }

        [UsedImplicitly]
        private void OnEnable()
        {
            // OnEnable runs before Start, which is why Cancel checks that the renderer has been
            // fetched.
            this.Cancel();
        }

        [UsedImplicitly]
        private void OnDisable()
        {
            this.Cancel();
        }

        public void Cancel()
        {
            StopAllCoroutines();
            _delayedUiActions.Clear();
            _fading = false;

            if (_renderer)
            {
                Color renderColor = _renderer.color;
                renderColor.a = 0;
                _renderer.color = renderColor;
            }

            _fadeProgress = 1;
        }

        public void FadeIn(float? fadeTimeSecondsOverride = null)
        {
            _delayedUiActions.Enqueue(() => StartCoroutine(InternalFade(true, fadeTimeSecondsOverride)));
        }

        public void FadeOut(float? fadeTimeSecondsOverride = null)
        {
            _delayedUiActions.Enqueue(() => StartCoroutine(InternalFade(false, fadeTimeSecondsOverride)));
        }

        private IEnumerator InternalFade(bool fadeIn, float? fadeTimeSecondsOverride)
        {
            float fadeDurationSeconds;

            if (fadeTimeSecondsOverride.HasValue)
            {
                fadeDurationSeconds = fadeTimeSecondsOverride.Value;
            }
            else
            {
                fadeDurationSeconds = fadeIn ? FadeInDurationSeconds : FadeOutDurationSeconds;
            }

            string fadeDescriptor = fadeIn ? "in" : "out";

            if (_fading)
            {
                this.LogWarn("New fading ({0}) attempted, when fading is already happening.", fadeDescriptor);
                yield break;
            }

            // Set before the first yield, so StartCoroutine returns with the flag already raised.
            _fading = true;

            try
            {
                float targetFade = fadeIn ? _fadeTo : _fadeFrom;
                float currentAlpha = _renderer.color.a;
                float alphaDifference = targetFade - currentAlpha;

                // Already at the target, so there is nothing to animate; finally still resets the
                // flag.
                if (alphaDifference == 0f)
                {
                    yield break;
                }

                float timeInAnimation = 0;

                // A zero or negative duration skips the loop and leaves alpha where it was.
                while (timeInAnimation < fadeDurationSeconds)
                {
                    float deltaTime = fadeDurationSeconds - timeInAnimation;
                    deltaTime = deltaTime.ClampToDeltaTime();
                    timeInAnimation += deltaTime;

                    // Alpha is interpolated from the starting value, not from zero: starting at
                    // 0.2 and fading in to 1, halfway through gives 0.2 + 0.5 × 0.8 = 0.6.
                    float fadePercentage = timeInAnimation / fadeDurationSeconds;
                    float currentFade = currentAlpha + fadePercentage * alphaDifference;

                    Color renderColor = _renderer.color;
                    renderColor.a = currentFade;
                    _renderer.color = renderColor;

                    _fadeProgress = fadePercentage;

                    yield return null;
                }
            }
            finally
            {
                // Runs when the loop completes or the coroutine leaves early, clearing the way for
                // the next queued fade.
                _fading = false;
                _fadeProgress = 1;
            }
        }
    }
}

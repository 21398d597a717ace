using Assets.Scripts.Extensions;
using Assets.Scripts.UI.Buttons;
using Assets.Scripts.UI.Game;
using Assets.Scripts.Utility;
using JetBrains.Annotations;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.UI.Endless
{
    /// <summary>
    /// Base class for Endless level navigation.
    /// </summary>
    [RequireComponent(typeof(Fade))]
    public abstract class AbstractEndlessNextlevel : AbstractUIButton
    {
        /// <summary>
        /// Level observer instance.
        /// </summary>
        public ProceduralLevelObserver Observer;

        /// <summary>
        /// True if the Fade-in animation should be triggered.
        /// </summary>
        private bool _fadeTriggered;

        /// <summary>
        /// True if tap calls should be processed.
        /// </summary>
        private bool _tappable;

        /// <summary>
        /// Fade component.
        /// </summary>
        private Fade _fade;

        /// <summary>
        /// Invoked when the button is tapped.
        /// </summary>
        protected abstract void InternalTap();

        /// <inheritdoc cref="AbstractUIButton.Tap"/>
        public override void Tap()
        {
            // Cleared before dispatch so a second tap arriving before the fade or scene change is
            // ignored; only OnEnable sets it back to true.
            _tappable = false;
            InternalTap();
        }

        /// <inheritdoc cref="AbstractUIButton.InternalUseable"/>
        protected override bool InternalUseable => _tappable;

        #region Unity Lifecycle Methods

        /// <summary>
        /// Unity Awake() lifecycle method.
        /// </summary>
        [UsedImplicitly]
        private void Awake()
        {
            if (!Observer)
            {
                this.LogWarn("No Observer assigned.");
            }
        }

        /// <inheritdoc cref="AbstractUIButton.Start()"/>
        protected override void Start()
        {
            base.Start();

            // Fetched in Start, so LateUpdate sees it only after Start has run; until then the
            // null check in LateUpdate skips the fade.
            _fade = GetComponent<Fade>();
        }

        /// <summary>
        /// Unity LateUpdate() lifecycle method.
        /// </summary>
        [UsedImplicitly]
        protected virtual void LateUpdate()
        {
            // The fade runs once per enable: OnEnable and OnDisable clear the flag, so every
            // re-enable (including return from pause or focus loss) plays the fade-in again.
            if (_fadeTriggered ||
                !_fade)
            {
                return;
            }

            _fade.FadeIn();
            _fadeTriggered = true;
        }

        /// <inheritdoc cref="AbstractUIButton.OnApplicationPause(bool)"/>
        [UsedImplicitly]
        protected override void OnApplicationPause(bool paused)
        {
            // Pause is routed through the disable and enable paths so taps are blocked while
            // paused and the fade replays on resume.
            if (paused)
            {
                OnDisable();
            }
            else
            {
                OnEnable();
            }
        }

        /// <inheritdoc cref="AbstractUIButton.OnApplicationFocus(bool)"/>
        [UsedImplicitly]
        protected override void OnApplicationFocus(bool hasFocus)
        {
            // Losing focus is treated like pausing: taps are blocked until focus returns, then the
            // fade replays.
            if (!hasFocus)
            {
                OnDisable();
            }
            else
            {
                OnEnable();
            }
        }

        /// <inheritdoc cref="AbstractUIButton.OnEnable()"/>
        protected override void OnEnable()
        {
            base.OnEnable();

            // Re-arms tapping, so a button disabled by a tap becomes usable again only after a
            // disable and enable cycle.
            _tappable = true;
            _fadeTriggered = false;
        }

        /// <inheritdoc cref="AbstractUIButton.OnDisable()"/>
        protected override void OnDisable()
        {
            base.OnDisable();

            _tappable = false;
            _fadeTriggered = false;
        }

        #endregion
    }

    /// <summary>
    /// <inheritdoc cref="AbstractLevelComplete"/>
    /// For use in the Endless scene / game mode.
    /// </summary>
    public sealed class EndlessLevelComplete : AbstractLevelComplete
    {
        /// <summary>
        /// Previous <see cref="Animator"/>.
        /// </summary>
        public Animator Previous;

        /// <summary>
        /// Next <see cref="Animator"/>.
        /// </summary>
        public Animator Next;

        /// <summary>
        /// Next state machine.
        /// </summary>
        private StateMachine.AnimatorEnumStateMachine<LevelCompletionMode> _next;

        #region AbstractLevelComplete

        /// <inheritdoc cref="AbstractLevelComplete.OnComplete"/>
        public override void OnComplete()
        {
            var completionMode = CompletionMode;
            // Future shows only Next, Regret shows both, and Frustration or any other mode hides
            // both buttons.
            switch (completionMode)
            {
                case LevelCompletionMode.EndlessFuture:
                    Previous?.gameObject.SetActive(false);
                    Next?.gameObject.SetActive(true);
                    break;
                case LevelCompletionMode.EndlessRegret:
                    Previous?.gameObject.SetActive(true);
                    Next?.gameObject.SetActive(true);
                    break;
                case LevelCompletionMode.EndlessFrustration:
                default:
                    Previous?.gameObject.SetActive(false);
                    Next?.gameObject.SetActive(false);
                    break;
            }

            // Next must be active before its state machine is driven, so inactive or unassigned
            // animators are skipped.
            if (Next?.isActiveAndEnabled == true)
            {
                _next.Value = completionMode;
            }
            else if (completionMode != LevelCompletionMode.EndlessFrustration)
            {
                this.LogWarn("Next is currently uninitailized.");
            }
        }

        #endregion

        #region Unity Lifecycle Methods

        /// <summary>
        /// Unity Start() lifecycle method.
        /// </summary>
        [UsedImplicitly]
        private void Start()
        {
            // Built in Start, so OnComplete called before Start with an active Next would find
            // _next null.
            _next = new StateMachine.AnimatorEnumStateMachine<LevelCompletionMode>(Next, LevelCompletionMode.None);
        }

        /// <summary>
        /// Unity Awake() lifecycle method.
        /// </summary>
        [UsedImplicitly]
        private void Awake()
        {
            if (!Previous)
            {
                this.LogWarn("Previous not assigned.");
            }

            if (!Next)
            {
                this.LogWarn("Next is not assigned.");
            }
        }

        #endregion
    }
}

/*
 * Starts loading Scene asynchronously in Start and holds its activation until three conditions are
 * met. The load must reach 0.9 progress, the optional persistence and genome data must report
 * Enabled, and the Animator must have entered the TargetAnimation state. Each frame, the loading
 * coroutine publishes readiness through _animationTriggerable. LateUpdate uses it to keep the
 * Animator disabled until then, and marks the animation finished once the state name matches.
 * Activation needs both flags, so the scene switch waits for the animation even after loading is
 * done.
 */
using System.Collections;
using Assets.Scripts.Extensions;
using Assets.Scripts.Persistence;
using Assets.Scripts.UI.Endless;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Utility
{
    [RequireComponent(typeof(Animator))]
    public sealed class TransitionAfterAnimation : MonoBehaviour
    {
        public bool LoadPersistence = true;
        public bool LoadGenome = true;
        public bool VibrateOnStart;

        public string TargetAnimation;
        public string Scene;

        private Persistence.Persistence _persistence;
        private Genome _genome;
        private Animator _animator;
        private bool _animationFinished;
        private bool _loadSceneTriggered;
        private bool _animationTriggerable;

        [UsedImplicitly]
        private void Start()
        {
            if (VibrateOnStart)
            {
                Handheld.Vibrate();
            }

            _animator = GetComponent<Animator>();
            _animationFinished = false;
            _animationTriggerable = false;
            _loadSceneTriggered = true;

            if (LoadPersistence)
            {
                _persistence = Persistence.Persistence.Load(this);
            }

            if (LoadGenome)
            {
                _genome = Genome.Load(this);
            }

            StartCoroutine(LoadSceneAsyncByName(Scene));
        }

        [UsedImplicitly]
        private void LateUpdate()
        {
            if (_animator is null || _animationFinished)
            {
                return;
            }

            // Parsed as (LoadPersistence && !enabled) || (LoadGenome && !enabled), because &&
            // binds tighter. While either loaded source is not ready, the Animator is left as it
            // is.
            if (LoadPersistence && !_persistence.Enabled || LoadGenome && !_genome.Enabled)
            {
                return;
            }

            if (!_loadSceneTriggered)
            {
                _loadSceneTriggered = true;
            }

            // The Animator only runs while the load is ready to activate, so the target state
            // cannot be reached before then.
            _animator.enabled = _animationTriggerable;
            if (!_animator.GetCurrentAnimatorStateInfo(0).IsName(TargetAnimation)) return;

            this.Log("Animation is finally in {0}.", TargetAnimation);
            _animationFinished = true;
        }

        private IEnumerator LoadSceneAsyncByName(string sceneName)
        {
            this.Log("Loading scene {0} async.", Scene);
            var asyncLoad = SceneManager.LoadSceneAsync(sceneName);
            while (!asyncLoad.isDone)
            {
                var sceneLoaded = asyncLoad.progress >= 0.9f; //0.9f is scene async loaded and ready to activate
                var persistenceLoaded = !LoadPersistence || _persistence.Enabled;
                var genomeIntegrated = !LoadGenome || _genome.Enabled;
                var readyToActivate = sceneLoaded && persistenceLoaded && genomeIntegrated;

                _animationTriggerable = readyToActivate;

                // While activation is refused, the load holds at about 0.9 and isDone stays false,
                // so this loop keeps running until the animation has finished.
                var allowActivation = _animationFinished && readyToActivate;
                if (allowActivation)
                {
                    this.Log("Scene activation now allowed. Progress: {0:0.0000}.", asyncLoad.progress);
                }

                asyncLoad.allowSceneActivation = allowActivation;
                yield return null;
            }
        }
    }
}

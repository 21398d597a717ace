/*
 * Plays game and UI sound effects through the AudioSource this component requires. Each public
 * trigger method picks one assigned clip and hands it to PlayAudioClip. That method drops the
 * request when effects are off or the clip is missing, by default cancels whatever is playing or
 * pending, then either plays at once or queues a closure when Queued is set. Update runs at most
 * one queued closure per frame, only while the source is silent, and on each frame with a clip
 * assigned it sets the volume from visibility and the effects setting. _persistence is null until
 * Start, so every request made before then is dropped.
 */
using System;
using System.Collections.Generic;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using Assets.Scripts.Persistence;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.UI.Game
{
    [RequireComponent(typeof(AudioSource))]
    public sealed class DoxSoundEffects : MonoBehaviour
    {
        /// <summary>
        /// Read from saved settings on every call, so a change takes effect without a restart;
        /// before Start assigns _persistence this is false.
        /// </summary>
        private bool SfxEnabled =>
            _persistence?.GameSettingsDao.Get().SfxEnabled ?? false;

        public AudioClip DragClip;
        public AudioClip DestroyClip;
        public AudioClip DestroyedClip;
        public AudioClip EraseClip;
        public AudioClip EmptyToSolidClip;
        public AudioClip HalfTransitionClip;
        public AudioClip InvalidClip;
        public AudioClip SwapClip;
        public AudioClip TwiceInitialClip;
        public AudioClip UnlockedClip;
        public AudioClip MustUseClip;
        public AudioClip GenericUiTapClip;
        public AudioClip CounterZeroClip;
        public AudioClip ToolbarRestartClip;
        public AudioClip ToolbarSettingsClip;
        public AudioClip ToolbarUndoClip;
        public AudioClip LevelCompleteClip;
        public AudioClip RowAppearClip;
        public AudioClip RowCompleteClip;
        public AudioClip TapDestroyClip;
        public AudioClip TapFirstClip;
        public AudioClip TapFollowClip;
        public AudioClip TapInsideClip;
        public AudioClip TapLastClip;
        public AudioClip TapNearNothingClip;
        public AudioClip TapNextClip;
        public AudioClip TapSolidClip;
        public AudioClip TapSwapClip;
        public AudioClip TapTwiceClip;
        public AudioClip UiNextClip;
        public AudioClip UiLastClip;
        /// <summary>
        /// When true, clips wait in _audioActionQueue until the source falls silent; when false,
        /// Play replaces the current clip immediately.
        /// </summary>
        public bool Queued = true;

        /// <summary>
        /// Starts false, so the volume stays 0 until the first OnBecameVisible callback.
        /// </summary>
        private bool _visible;
        private AudioSource _source;
        private Persistence.Persistence _persistence;

        /// <summary>
        /// Deferred Play calls, run one per frame by Update in the order they were added.
        /// </summary>
        private readonly Queue<Action> _audioActionQueue;

        public DoxSoundEffects()
        {
            _audioActionQueue = new Queue<Action>();
        }

        [UsedImplicitly]
        private void Start()
        {
            _source = GetComponent<AudioSource>();
            _persistence = Persistence.Persistence.Load(this);
        }

        [UsedImplicitly]
        private void Update()
        {
            // Recomputed every frame, so turning effects off or hiding the object mutes even a
            // looping clip that is already playing; once Cancel clears the clip, the volume is
            // left as it was.
            if (!(_source.clip is null)) _source.volume = _visible && SfxEnabled ? 1f : 0f;

            if (!Queued)
            {
                return;
            }

            // A looping clip never stops on its own, so while MustUse's loop plays, nothing queued
            // runs until Cancel or CancelAll stops it.
            if (_source.isPlaying)
            {
                return;
            }
            
            if (_audioActionQueue.Count == 0)
            {
                return;
            }

            // Only one action runs per frame: once it starts a clip, isPlaying holds the rest of
            // the queue back on later frames.
            var action = _audioActionQueue.Dequeue();
            action();
        }

        [UsedImplicitly]
        private void OnBecameVisible()
        {
            _visible = true;
        }

        [UsedImplicitly]
        private void OnBecameInvisible()
        {
            _visible = false;
        }

        /// <summary>
        /// Maps the tapped button's type to its clip; Twice_First uses TwiceInitialClip and
        /// Twice_Second uses TapTwiceClip, and any other type is logged and plays nothing.
        /// </summary>
        public void Tap(ButtonType buttonType)
        {
            AudioClip clip;
            switch (buttonType)
            {
                case ButtonType.First:
                    clip = TapFirstClip;
                    break;
                case ButtonType.Follow:
                    clip = TapFollowClip;
                    break;
                case ButtonType.Inside:
                    clip = TapInsideClip;
                    break;
                case ButtonType.Last:
                    clip = TapLastClip;
                    break;
                case ButtonType.NearNothing:
                    clip = TapNearNothingClip;
                    break;
                case ButtonType.Next:
                    clip = TapNextClip;
                    break;
                case ButtonType.Solid:
                    clip = TapSolidClip;
                    break;
                case ButtonType.Twice_First:
                    clip = TwiceInitialClip;
                    break;
                case ButtonType.Twice_Second:
                    clip = TapTwiceClip;
                    break;
                default:
                    this.Log("Cannot handle tap of type {0}.", buttonType);
                    return;
            }
            PlayAudioClip(clip);
        }

        public void CounterZero()
        {
            PlayAudioClip(CounterZeroClip);
        }

        public void ToolbarRestart()
        {
            PlayAudioClip(ToolbarRestartClip);
        }

        public void ToolbarSettings()
        {
            PlayAudioClip(ToolbarSettingsClip);
        }

        public void ToolbarUndo()
        {
            PlayAudioClip(ToolbarUndoClip);
        }

        public void LevelSelectRowAppear()
        {
            PlayAudioClip(RowAppearClip);
        }

        public void LevelComplete()
        {
            PlayAudioClip(LevelCompleteClip);
        }

        public void RowComplete()
        {
            PlayAudioClip(RowCompleteClip);
        }

        public void GenericUiTap()
        {
            PlayAudioClip(GenericUiTapClip);
        }

        /// <summary>
        /// Plays MustUseClip on loop. With clearExisting false the loop is queued behind pending
        /// actions, and once it starts it blocks the queue until cancelled.
        /// </summary>
        public void MustUse(bool clearExisting = true)
        {
            PlayAudioClip(MustUseClip, clearExisting, true);
        }

        public void LockUnlocked()
        {
            PlayAudioClip(UnlockedClip);
        }

        public void Swap()
        {
            PlayAudioClip(SwapClip);
        }

        public void Invalid()
        {
            PlayAudioClip(InvalidClip);
        }

        public void HalfTransition()
        {
            PlayAudioClip(HalfTransitionClip);
        }

        public void EmptyToSolid()
        {
            PlayAudioClip(EmptyToSolidClip);
        }

        public void Erase()
        {
            PlayAudioClip(EraseClip);
        }

        public void Destroy()
        {
            PlayAudioClip(DestroyClip);
        }

        public void Destroyed()
        {
            PlayAudioClip(DestroyedClip);
        }

        public void Drag()
        {
            PlayAudioClip(DragClip);
        }

        public void UiNext()
        {
            PlayAudioClip(UiNextClip);
        }

        public void UiLast()
        {
            PlayAudioClip(UiLastClip);
        }

        /// <summary>
        /// Stops and unassigns only the current clip; queued actions stay, and in Queued mode
        /// Update starts the next one on a later frame because the source is no longer playing.
        /// </summary>
        public void Cancel()
        {
            _source.loop = false;
            _source.playOnAwake = false;
            _source.Stop();
            _source.clip = null;
        }

        /// <summary>
        /// Empties the queue as well as stopping the current clip, leaving the source silent with
        /// nothing pending.
        /// </summary>
        public void CancelAll()
        {
            _audioActionQueue.Clear();
            Cancel();
        }

        /// <summary>
        /// With the default clearExisting true, every request first empties the queue and stops the
        /// current clip, so in Queued mode the new clip plays on the next Update rather than after
        /// earlier ones.
        /// </summary>
        private void PlayAudioClip(AudioClip clip, bool clearExisting = true, bool loop = false)
        {
            if (!SfxEnabled)
            {
                return;
            }
            
            if (clip is null)
            {
                this.LogWarn("Asked to play null clip.");
                return;
            }

            if (clearExisting)
            {
                CancelAll();
            }

            if (Queued)
            {
                this.Log("Enqueuing {0} (loop: {1}), queue depth {2}.", clip.name, loop, _audioActionQueue.Count);
                // The closure captures this clip and loop flag, so it plays them even if the clip
                // fields are reassigned before it runs.
                _audioActionQueue.Enqueue(() => Play(clip: clip, loop: loop));
            }
            else
            {
                this.Log("Playing {0}, loop: {1}.", clip.name, loop);
                Play(clip: clip, loop: loop);
            }
        }

        /// <summary>
        /// Clip and loop are set before Play because AudioSource.Play starts whatever clip is
        /// assigned at that moment.
        /// </summary>
        private void Play(AudioClip clip, bool loop)
        {
            _source.clip = clip;
            _source.loop = loop;
            _source.Play();
        }
    }
}

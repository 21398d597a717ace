/*
 * Connects a grid of button views to a GameBoard model and drives the view side of play: spawning
 * the grid, loading levels, replaying saved moves, animating moves and undos, and running the
 * level-complete fade transitions. Start builds one UnityButton per grid location, keyed by
 * Location in _unityButtons. Update marks the board initialized only once the extra children are
 * active and a level syncs successfully. Until then, LateUpdate does nothing, so queued actions
 * wait. Saved moves and retried loads go through _delayedMoves and run one per frame.
 * _currentlyTransitioning links FadeGameOut to FadeGameIn, or to ClearInProgressOverlays, so that
 * only one level-complete sequence runs at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core.Extension;
using Assets.Scripts.Core.Validate;
using Assets.Scripts.Extensions;
using Assets.Scripts.Game;
using Assets.Scripts.Models;
using Button = Assets.Scripts.Game.Button;
using Assets.Scripts.UI.Buttons;
using Assets.Scripts.Utility;
using JetBrains.Annotations;
using UnityEngine;
using Validate = Assets.Scripts.Core.Validate.Validate;

namespace Assets.Scripts.UI.Game
{
    [Serializable]
    [RequireComponent(typeof(RectTransform))]
    public sealed class UnityGameBoard : MonoBehaviour
    {
        public GameObject ButtonPrefab;
        public Counter Counter;
        public GameObject[] Menus;
        public GameObject ButtonOverlay;
        public GameObject MenuOverlay;
        public GameObject Sfx;
        /// <summary>
        /// Number of leading children of the board that are not part of the spawned grid. Start
        /// warns when fewer children exist, and Update checks only the children from this index
        /// onward.
        /// </summary>
        public int ExpectedChildCount = 1;
        /// <summary>
        /// Duration passed to both overlay fade-outs in FadeGameIn. The fade-ins in FadeGameOut use
        /// the Fade component's own defaults.
        /// </summary>
        public float FadeTimeSeconds = 0.5f;

        public const string Tag = "GameBoard";
        
        /// <summary>
        /// Local input switch. It is only one of the conditions the Interactable getter combines.
        /// </summary>
        private bool _interactable;
        private RectTransform _transform;
        private DoxSoundEffects _sfx;
        
        private Fade _buttonOverlay;
        private Fade _menuOverlay;
        public AbstractLevelComplete LevelComplete;
        /// <summary>
        /// Readonly and created in the constructor, so the model object lives as long as this
        /// component. Levels are swapped through LoadLevel and Unload instead of replacing it.
        /// </summary>
        private readonly GameBoard _gameBoard;
        /// <summary>
        /// Maps each grid location to its view. It is filled once per SpawnGameBoard, and MakeMove
        /// indexes it directly, so every location a move touches must be present here.
        /// </summary>
        private readonly Dictionary<Location, UnityButton> _unityButtons;

        /// <summary>
        /// Set when the level-complete coroutine starts. It is cleared only at the end of
        /// FadeGameIn or by ClearInProgressOverlays, so it also stays set through the gap between
        /// fading out and fading back in.
        /// </summary>
        private bool _currentlyTransitioning;
        /// <summary>
        /// Actions deferred to LateUpdate: replayed moves and load retries. While it is non-empty,
        /// Interactable and NonInteractableDueToGameState report false.
        /// </summary>
        private readonly Queue<Action> _delayedMoves;
        private bool _initialized;

        public int Id => gameObject.GetInstanceID();

        public GameBoard GameBoard => _gameBoard;

        /// <summary>
        /// ToList builds a new list on every call, so callers can change the result without
        /// touching the dictionary.
        /// </summary>
        public List<UnityButton> Buttons => _unityButtons.Values.ToList();

        public UnityGameBoard()
        {
            _interactable = true;
            _unityButtons = new Dictionary<Location, UnityButton>(40);
            // The model starts with no level. InitializeBoard therefore returns false until
            // LoadLevel supplies one.
            _gameBoard = new GameBoard((Level) null);
            _delayedMoves = new Queue<Action>();
            _initialized = false;
        }

        /// <summary>
        /// Finds the board by tag and returns null, with a warning logged against the caller, when
        /// either the object or the component is missing.
        /// </summary>
        public static UnityGameBoard Load(Component component, string tag = Tag)
        {
            var unityBoard = GameObject.FindGameObjectWithTag(tag);
            // The second check uses Unity's overloaded bool conversion, which also treats
            // destroyed objects as missing.
            if (unityBoard == null || !unityBoard)
            {
                component.LogWarn("Could not find {0}.", Tag);
                return null;
            }

            var gameBoard = unityBoard.GetComponent<UnityGameBoard>();
            if (gameBoard == null || !gameBoard)
            {
                component.LogWarn("Failed to find GameBoard on {0}, id [{1}].", unityBoard, unityBoard.GetInstanceID());
                return null;
            }
            
            component.Log("Found GameBoard[{0}].", gameBoard.GetInstanceID());
            return gameBoard;
        }

        [UsedImplicitly]
        private void Start()
        {
            // The missing-reference checks only log. Later code still dereferences some of these
            // references, such as ButtonPrefab in SpawnGameBoard and Counter in OnInvalid.
            if (!ButtonPrefab)
            {
                this.LogWarn("No ButtonPrefab assigned.");
            }

            if (!Counter)
            {
                this.LogWarn("No Counter assigned.");
            }

            if (!ButtonOverlay)
            {
                this.LogWarn("No ButtonOverlay assigned.");
            }

            if (!MenuOverlay)
            {
                this.LogWarn("No MenuOverlay assigned.");
            }

            if (Menus == null || Menus.Length == 0)
            {
                this.LogWarn("No Menus assigned.");   
            }

            _transform = GetComponent<RectTransform>();
            // The grid is always spawned with the level's default dimensions. Locations a loaded
            // level does not use are shown as Empty by ForceInitializeBoard.
            SpawnGameBoard(_transform.rect, Level.DefaultColumns, Level.DefaultRows);

            // Counted after the grid is spawned, so the spawned holders are included in this
            // count.
            var transformChildCount = _transform.childCount;
            if (transformChildCount < ExpectedChildCount)
            {
                this.LogWarn("Expected at least {0} children, found {1}.", ExpectedChildCount, transformChildCount);
            }

            // If no LevelComplete was assigned, the first direct child carrying an
            // AbstractLevelComplete is used. Deeper descendants are not searched.
            if (!LevelComplete)
            {
                for (var childIndex = 0; childIndex < transformChildCount; childIndex++)
                {
                    var childTransform = _transform.GetChild(childIndex);
                    LevelComplete = childTransform.GetComponent<AbstractLevelComplete>();
                    if (LevelComplete)
                    {
                        this.Log("Found Nextlevel at child index {0}.", childIndex);
                        break;
                    }
                }
            }

            if (!LevelComplete)
            {
                this.LogWarn("Unable to find LevelComplete.");
            }

            _buttonOverlay = ButtonOverlay?.GetComponent<Fade>();
            if (!_buttonOverlay)
            {
                this.LogWarn("No ButtonOverlay Fade component found.");
            }

            _menuOverlay = MenuOverlay?.GetComponent<Fade>();
            if (!_menuOverlay)
            {
                this.LogWarn("No MenuOverlay Fade component found.");
            }

            if (!Sfx)
            {
                this.LogWarn("No SFX assigned.");
            }
            else
            {
                // The sound-effect prefab is instantiated under the board after the grid, so it
                // becomes the last child. SetParent with false keeps its local values, and the
                // local position is then zeroed.
                var sfxObject = Instantiate(Sfx);
                var sfxTransform = sfxObject.transform;
                sfxTransform.SetParent(_transform, false);
                sfxTransform.localPosition = Vector3.zero;
                _sfx = sfxObject.GetComponent<DoxSoundEffects>();
            }
            
            _currentlyTransitioning = false;
        }

        [UsedImplicitly]
        private void Update()
        {
            // Runs its check every frame until initialization succeeds once, then becomes a no-op.
            if (_initialized || _transform.childCount <= ExpectedChildCount)
            {
                return;
            }

            // Looks at the MonoBehaviours on each direct child from ExpectedChildCount onward;
            // nested components are not checked. For example, with ExpectedChildCount 1 and 5
            // children, indices 1 to 4 are checked. All returns true for an empty selection.
            // Because && short-circuits, InitializeBoard runs only once every component is active
            // and enabled. It fails while no level is loaded, so the board stays uninitialized
            // until one is.
            if (Enumerable.Range(ExpectedChildCount, _transform.childCount - ExpectedChildCount)
                .Select(childIndex => _transform.GetChild(childIndex)).Select(childTransform => childTransform.gameObject)
                .SelectMany(childObject => childObject.GetComponents<MonoBehaviour>())
                .All(component => component.isActiveAndEnabled) && InitializeBoard())
            {
                _initialized = true;
            }
        }
        
        [UsedImplicitly]
        private void LateUpdate()
        {
            if (!_initialized)
            {
                return;
            }

            // Runs at most one queued action per frame. Each replayed move therefore gets its own
            // frame to animate before the next starts.
            if (0 < _delayedMoves.Count)
            {
                var delayedMove = _delayedMoves.Dequeue();
                try
                {
                    delayedMove();
                }
                catch (Exception ex)
                {
                    // A failing action is logged and dropped. The next queued action still runs on
                    // the following frame.
                    this.LogError("Failed to delay UI action.", ex);
                }
            }
        }

        public void Unload()
        {
            this.Log("Unloading level {0}.", _gameBoard.Level);
            _gameBoard.Unload();
            // Calls ForceInitializeBoard directly, since InitializeBoard would refuse with no
            // level loaded. This resets the view for the unloaded model, and the result is
            // ignored.
            ForceInitializeBoard();
        }
        
        /// <summary>
        /// Stopping all coroutines also stops Restart and any fade that StartCoroutine is running.
        /// The overlays' active state is only logged, not changed, and only the transition flag is
        /// reset.
        /// </summary>
        public void ClearInProgressOverlays()
        {
            StopAllCoroutines();

            var inProgressDetails = new List<string>();

            if (_currentlyTransitioning)
            {
                inProgressDetails.Add("CurrentlyTransitioning=true");
            }

            if (_buttonOverlay?.gameObject?.activeSelf ?? false)
            {
                inProgressDetails.Add("In-Progress Button Overlay");
            }

            if (_menuOverlay?.gameObject?.activeSelf ?? false)
            {
                inProgressDetails.Add("In-Progress Menu Overlay");
            }
            
            this.Log("Clearing in progress overlay data. Found: [{0}].", string.Join(",", inProgressDetails));

            _currentlyTransitioning = false;
        }

        public void LoadLevel(Level level, List<Move> moves = null)
        {
            // Clearing first drops any earlier replay or retry, so only the newest load's actions
            // remain.
            _delayedMoves.Clear();
            
            this.Log("Loading level {0} with {1} moves.", level?.Id, moves?.Count);
            _gameBoard.LoadLevel(level);
            // If syncing the views fails, the whole load, with the same moves, is queued for
            // LateUpdate. A retry that fails again queues itself again.
            if (!InitializeBoard())
            {
                this.Log("Initialize board unsuccessful, retrying load of level {0} once initialized.", level?.Name);
                _delayedMoves.Enqueue(() => LoadLevel(level, moves));
                return;
            }

            if (moves == null)
            {
                return;
            }

            this.Log("Replaying {0} moves from persisted state.", moves.Count);
            // Each move is resolved against the model now, but applied later through the queue,
            // one per frame. If a location cannot be resolved, the rest of the list is abandoned;
            // moves already queued still run.
            foreach (var move in moves)
            {
                Button sourceButton;
                var sourceLocation = move.SourceLocation;
                if (!_gameBoard.TryGetButton(sourceLocation, out sourceButton))
                {
                    this.LogWarn("Failed to get source button at {0} from move {1}.", sourceLocation, move);
                    return;
                }

                var interactedLocation = move.InteractedLocation;
                if (interactedLocation != null)
                {
                    Button interactedButton;
                    if (!_gameBoard.TryGetButton(interactedLocation.Value, out interactedButton))
                    {
                        this.LogWarn("Failed to get interacted button at {0} from move {1}.", interactedLocation, move);
                        return;
                    }

                    // sourceButton and interactedButton are captured per iteration, so each queued
                    // action keeps its own pair. The Move is rebuilt from the buttons when the
                    // action runs, not taken from the saved data.
                    Action interactMove = () =>
                    {
                        var replayedMove = sourceButton.InteractWith(interactedButton);
                        MakeMove(replayedMove);
                    };
                    _delayedMoves.Enqueue(interactMove);
                }
                else
                {
                    Action tapMove = () =>
                    {
                        var replayedMove = sourceButton.Tap();
                        MakeMove(replayedMove);
                    };
                    _delayedMoves.Enqueue(tapMove);
                }
            }
        }
        
        public int MovesLeft => _gameBoard.MovesLeft;
        public int MovesMade => _gameBoard.MovesMade;

        /// <summary>
        /// A coroutine that undoes one move per frame while the model reports moves made, so each
        /// undo animation gets a frame.
        /// </summary>
        public IEnumerator Restart()
        {
            while (0 < _gameBoard.MovesMade)
            {
                Undo();
                yield return null;
            }
        }
        
        public bool CanMakeMove => _gameBoard.CanMakeMove;

        public void OnInvalid()
        {
            // The sound effect is optional. Counter is called without a check.
            _sfx?.CounterZero();
            Counter.OnInvalid();
        }

        public void OnLevelComplete(LevelCompletionMode completionMode)
        {
            // Checked again inside the enumerator, because OnLevelCompleteEnumerator is public and
            // can be driven without this method.
            if (_currentlyTransitioning)
            {
                return;
            }

            StartCoroutine(OnLevelCompleteEnumerator(completionMode));
        }
        
        public IEnumerator OnLevelCompleteEnumerator(LevelCompletionMode completionMode)
        {
            if (_currentlyTransitioning)
            {
                yield break;
            }

            // StartCoroutine runs the enumerator up to its first yield at once, so the flag is
            // already set when OnLevelComplete returns. A second call in the same frame is
            // rejected.
            _currentlyTransitioning = true;

            var fadeGameOut = FadeGameOut(completionMode);
            while (fadeGameOut.MoveNext())
            {
                yield return fadeGameOut.Current;
            }
        }

        private IEnumerator FadeGameOut(LevelCompletionMode completionMode)
        {
            // If any of these is missing, the sequence ends at once and _currentlyTransitioning
            // stays set.
            if (_buttonOverlay == null || _menuOverlay == null || LevelComplete == null)
            {
                yield break;
            }

            // Marks the menu buttons as not usable during the transition. FadeGameIn later sets
            // the override back to null.
            foreach (var menu in Menus)
            {
                var abstractUiButton = menu?.GetComponent<AbstractUIButton>();
                if (abstractUiButton)
                {
                    abstractUiButton.UseableOverride = false;
                }
            }

            // EndlessFrustration fades out at once. Every other mode first waits for solved
            // buttons to finish their animation.
            switch (completionMode)
            {
                case LevelCompletionMode.EndlessFrustration:
                    break;
                default:
                {
                    bool continueToNextStep;
                    do
                    {
                        // Reset to immediately exit loop.
                        continueToNextStep = true;
                        
                        // Only locations the model still holds a button for are checked, and views
                        // without an animator are skipped. Finding one not yet in the PostSolved
                        // state yields a frame and restarts the whole scan.
                        foreach (var buttonLocationAndInstance in _unityButtons)
                        {
                            var location = buttonLocationAndInstance.Key;
                            if (!_gameBoard.TryGetButton(location, out _))
                            {
                                continue;
                            }

                            var instance = buttonLocationAndInstance.Value;
                            var postSolvedAnimator = instance?.Animator;
                            if (!postSolvedAnimator)
                            {
                                continue;
                            }
                            
                            var currentAnimatorStateInfo = postSolvedAnimator.GetCurrentAnimatorStateInfo(0);
                            if (currentAnimatorStateInfo.IsName("PostSolved"))
                            {
                                continue;
                            }

                            this.Log("Found unsolved button at {0}.", location);
                            continueToNextStep = false;
                            yield return null;
                            break;
                        }
                    } while (!continueToNextStep);
                    break;
                }
            }
            
            this.Log("Enabling button overlay.");
            _buttonOverlay.gameObject.SetActive(true);
            _buttonOverlay.FadeIn();
            // Waits frame by frame for the button overlay to finish covering the board before the
            // views are changed underneath it.
            while (_buttonOverlay.Fading)
            {
                yield return null;
            }
            
            this.Log("Button overlay fade in finished.");

            foreach (var buttonInstance in _unityButtons.Values)
            {
                // With the overlay opaque, every view is reset to Empty facing Up, so the next
                // level starts from a blank grid.
                buttonInstance?.UpdateTo(ButtonType.Empty, Direction.Up);
            }
            
            this.Log("Enabling menu overlay.");
            _menuOverlay.gameObject.SetActive(true);
            _menuOverlay.FadeIn();

            this.Log("Invoking level complete methods.");
            // An inactive LevelComplete is activated and given a frame before CompletionMode and
            // OnComplete are used, letting its own startup run first.
            if (!LevelComplete.isActiveAndEnabled)
            {
                LevelComplete.Activate();
                yield return null;
            }
            LevelComplete.CompletionMode = completionMode;
            LevelComplete.OnComplete();
            
            while (_menuOverlay.Fading)
            {
                yield return null;
            }
            
            this.Log("Menu overlay fade in finished.");

            this.Log("Cleaning up and disabling menus.");
            // The menus are switched off only after the menu overlay has finished fading in.
            // FadeGameIn switches them back on.
            foreach (var menu in Menus)
            {
                menu?.SetActive(false);
            }
        }

        /// <summary>
        /// Counterpart to FadeGameOut. Both overlays are made active, loadLevel runs while they
        /// still cover the board, and both fade out together. Afterwards the menu buttons become
        /// usable again and the transition flag is cleared.
        /// </summary>
        public IEnumerator FadeGameIn(Action loadLevel)
        {
            if (_buttonOverlay == null || _menuOverlay == null)
            {
                yield break;
            }

            if (!_menuOverlay.gameObject.activeSelf)
            {
                _menuOverlay.gameObject.SetActive(true);
            }

            if (!_buttonOverlay.gameObject.activeSelf)
            {
                _buttonOverlay.gameObject.SetActive(true);
            }

            // Setting an object active may not take effect on the component the same frame, so
            // this waits until both Fade components report active and enabled before fading.
            while (!_buttonOverlay.isActiveAndEnabled || !_menuOverlay.isActiveAndEnabled)
            {
                yield return null;
            }
            
            foreach (var menu in Menus)
            {
                menu?.SetActive(true);
            }

            loadLevel?.Invoke();

            _buttonOverlay.FadeOut(FadeTimeSeconds);
            _menuOverlay.FadeOut(FadeTimeSeconds);
            while (_buttonOverlay.Fading || _menuOverlay.Fading)
            {
                yield return null;
            }

            this.Log("Finished fade out.");
            foreach (var menu in Menus)
            {
                var abstractUiButton = menu?.GetComponent<AbstractUIButton>();
                if (abstractUiButton)
                {
                    abstractUiButton.UseableOverride = null;
                }
            }

            _currentlyTransitioning = false;
        }

        /// <summary>
        /// Applies the move to the model first, then animates every location the move changed. Each
        /// changed location must be matched to an animation, or have a MustUse change, or the hard
        /// validation at the end of the loop fails.
        /// </summary>
        public void MakeMove(Move move)
        {
            Validate.Hard.IsTrue(CanMakeMove, () => $"Currently can't make move {move}.");
            this.Log("Move {0} made.", move);
            _gameBoard.MakeMove(move);

            foreach (var locationAndChange in move.Changes)
            {
                var location = locationAndChange.Key;
                var change = locationAndChange.Value;
                Validate.Hard.IsFalse(change.Before.Removed, () => $"Move {move} had a before removed value of false.");
                // Locations whose removed, must-use and type values are all unchanged need no
                // animation and are skipped before any lookup.
                if (UiEquals(change.Before, change.After))
                {
                    continue;
                }
                
                // A direct index, so a changed location with no view throws KeyNotFoundException.
                // Undo uses TryGetValue and a warning instead.
                var unityButton = _unityButtons[location];
                var beforeType = change.Before.Type;
                var afterType = change.After.Type;
                var changed = false;
                // A MustUse change on its own counts as understood, so a location whose only
                // difference is the MustUse flag passes the final validation.
                if (change.Before.MustUse != change.After.MustUse)
                {
                    changed = true;
                    unityButton.MustUse(change.After.MustUse, true);
                }

                // The animation is chosen by the type of the button that made the move, not the
                // changed button's type. A handled case uses continue to skip the validation; a
                // break falls through to it.
                switch (move.Source.Type)
                {
                    case ButtonType.Destroy:
                        if (change.After.Removed)
                        {
                            // For Destroy, only the source's own location plays an animation. It
                            // is given the other removed location and that button's before state.
                            // The other removed location is skipped here with no animation of its
                            // own.
                            if(move.Source != change.Before)
                            {
                                continue;
                            }
                            
                            var destroyedButton = move.Changes
                                .First(changeElement => changeElement.Value.After.Removed && move.Source != changeElement.Value.Before);
                            unityButton.Destroying(destroyedButton.Value.Before, destroyedButton.Key);
                            continue;
                        }
                        break;
                    case ButtonType.Erase:
                        if (change.After.Removed)
                        {
                            // For Erase, the erasing button's own location plays the drag-solve
                            // animation. Every other removed location plays the erased animation.
                            if (move.Source == change.Before)
                            {
                                unityButton.SolvedByDrag();
                                continue;
                            }
                            unityButton.Erased();
                            continue;
                        }
                        break;
                    case ButtonType.First:
                        if (change.After.Removed
                            && beforeType == ButtonType.First
                            && afterType == ButtonType.First)
                        {
                            unityButton.SolvedByTap();
                            continue;
                        }
                        break;
                    case ButtonType.Half:
                        if (!change.After.Removed
                            && beforeType == ButtonType.Empty
                            && afterType == ButtonType.Half)
                        {
                             unityButton.EmptyToHalf();
                             continue;
                        }
                        if (!change.After.Removed
                            && beforeType == ButtonType.Half
                            && afterType == ButtonType.Solid)
                        {
                            unityButton.HalfToSolid();
                            continue;
                        }
                        // The Half source removed while still Half counts as solved by drag. Its
                        // targets changing from Empty to Half or from Half to Solid get growth
                        // animations instead.
                        if (change.After.Removed
                            && beforeType == ButtonType.Half
                            && afterType == ButtonType.Half)
                        {
                            unityButton.SolvedByDrag();
                            continue;
                        }
                        break;
                    case ButtonType.Follow:
                        if (change.After.Removed)
                        {
                            unityButton.SolvedByTap();
                            continue;
                        }
                        break;
                    case ButtonType.Inside:
                        if (change.After.Removed)
                        {
                            unityButton.SolvedByTap();
                            continue;
                        }
                        break;
                    case ButtonType.Key:
                        if (change.After.Removed)
                        {
                            // For Key, a removed Lock location plays the unlock animation and the
                            // removed Key itself plays the drag-solve. Other removals fall through
                            // to validation.
                            if (beforeType == ButtonType.Lock && afterType == ButtonType.Lock)
                            {
                                unityButton.Unlocked();
                                continue;
                            }
                            if (beforeType == ButtonType.Key && afterType == ButtonType.Key)
                            {
                                unityButton.SolvedByDrag();
                                continue;
                            }
                        }
                        break;
                    case ButtonType.Last:
                        if (change.After.Removed
                            && beforeType == ButtonType.Last
                            && afterType == ButtonType.Last)
                        {
                            unityButton.SolvedByTap();
                            continue;
                        }
                        break;
                    case ButtonType.NearNothing:
                        if (change.After.Removed
                            && beforeType == ButtonType.NearNothing
                            && afterType == ButtonType.NearNothing)
                        {
                            unityButton.SolvedByTap();
                            continue;
                        }
                        break;
                    case ButtonType.Next:
                        if (change.After.Removed
                            && beforeType == ButtonType.Next
                            && afterType == ButtonType.Next)
                        {
                            unityButton.SolvedByTap();
                            continue;
                        }
                        break;
                    case ButtonType.Solid:
                        if (beforeType == ButtonType.Empty && !change.After.Removed
                                                           && afterType == ButtonType.Solid)
                        {
                            unityButton.EmptyToSolid();
                            continue;
                        }
                        if (beforeType == ButtonType.Solid && afterType == ButtonType.Solid
                                                           && !change.Before.Removed && change.After.Removed)
                        {
                            // Counts Solid states across the whole move to tell a tap from a drag.
                            // With two Solid before states and two Solid after states, the counts
                            // are equal and this is a tap. With one Solid before and two after,
                            // this is a drag. When fewer are Solid after, nothing here matches,
                            // and the location relies on the validation below.
                            var beforeSolidCount = move.Changes.Select(a => a.Value.Before)
                                .Count(state => state.Type == ButtonType.Solid);
                            var afterSolidCount = move.Changes.Select(a => a.Value.After)
                                .Count(state => state.Type == ButtonType.Solid);
                            if (beforeSolidCount == afterSolidCount)
                            {
                                unityButton.SolvedByTap();
                                continue;
                            }
                            if (beforeSolidCount < afterSolidCount)
                            {
                                unityButton.SolvedByDrag();
                                continue;
                            }
                        }
                        break;
                    case ButtonType.Swap:
                        // For Swap, a changed type first updates the view to the new state. That
                        // counts as understood, even when the PostSwap branch below does not
                        // match.
                        if (beforeType != afterType)
                        {
                            changed = true;
                            unityButton.UpdateTo(change.After);
                        }
                        if (change.After.Removed && afterType == ButtonType.Swap)
                        {
                            unityButton.PostSwap();
                            continue;
                        }
                        break;
                    case ButtonType.Twice_First:
                        if (!change.After.Removed && afterType == ButtonType.Twice_Second)
                        {
                            unityButton.TwiceToTurned();
                            continue;
                        }
                        break;
                    case ButtonType.Twice_Second:
                        if (change.After.Removed && afterType == ButtonType.Twice_Second)
                        {
                            unityButton.SolvedByTap();
                            continue;
                        }
                        break;
                }

                Validate.Hard.IsTrue(changed, () => $"Can't understand move {locationAndChange}.");
            }
        }

        public void Undo()
        {
            // Read before the model's Undo, which is expected to drop it. The changes are then
            // reversed on the views using their before states.
            var lastMove = _gameBoard.LastMove;
            this.Log("Undoing {0}.", lastMove);
            _gameBoard.Undo();

            foreach (var locationAndChange in lastMove.Changes)
            {
                var location = locationAndChange.Key;
                var change = locationAndChange.Value;
                UnityButton unityButton;
                if (!_unityButtons.TryGetValue(location, out unityButton))
                {
                    this.LogWarn("Failed to find button at location {0}.", location);
                    continue;
                }
                
                // Each reversal is independent: the type goes back to the before state, removed
                // views replay their undo, and MustUse returns to its before value. One location
                // can need all three.
                if (change.Before.Type != change.After.Type)
                {
                    unityButton.UpdateTo(change.Before);
                }

                if (change.After.Removed)
                {
                    unityButton.Undo();
                }

                if (change.Before.MustUse != change.After.MustUse)
                {
                    unityButton.MustUse(change.Before.MustUse, true);
                }
            }
        }

        public bool Interactable
        {
            // True only when the local switch is on, the model can accept a move, no queued
            // actions remain, and no modal confirmation is open. Pending replays therefore block
            // input until they finish.
            get => _interactable && _gameBoard.CanMakeMove &&_delayedMoves.Count <= 0 && InModalConfirmation == false;
            set
            {
                // Assigning the current value again does nothing and logs nothing.
                if (_interactable == value)
                {
                    return;
                }
                
                this.Log("Updating Interactable from {0} to {1}.", _interactable, value);
                _interactable = value;
            }
        }

        public bool InModalConfirmation { get; set; }

        /// <summary>
        /// True when the model blocks moves while buttons still remain, and nothing else would
        /// block input. Unlike Interactable, this ignores InModalConfirmation.
        /// </summary>
        public bool NonInteractableDueToGameState => 
            !_gameBoard.CanMakeMove 
            && _gameBoard.RemainingButtonsEnumerable().Count() != 0 && _interactable && _delayedMoves.Count <= 0;

        /// <summary>
        /// Refuses when no level is loaded, so Update and LoadLevel keep waiting or retrying
        /// instead of syncing an empty model.
        /// </summary>
        private bool InitializeBoard()
        {
            if (_gameBoard.Level == null)
            {
                return false;
            }

            return ForceInitializeBoard();
        }

        /// <summary>
        /// This returns false if any button fails to update. Locations that hold no model button
        /// are reset to Empty facing Up. Unload relies on that and calls this directly, even
        /// though no level is loaded.
        /// </summary>
        private bool ForceInitializeBoard()
        {
            if (_gameBoard == null)
            {
                return false;
            }
            
            var success = true;
            
            // For each location and button, update.
            foreach (var locationAndButton in _unityButtons)
            {
                var location = locationAndButton.Key;
                var button = locationAndButton.Value;

                Button boardButton;
                if (_gameBoard.TryGetButton(location, out boardButton))
                {
                    var nextSuccess = button.UpdateTo(boardButton);
                    // &= does not short-circuit, so every remaining button is still updated after
                    // one fails.
                    success &= nextSuccess;
                }
                else
                {
                    // Locations with no model button have their location state reset before
                    // showing Empty.
                    button.ResetLocation();
                    var nextSuccess = button.UpdateTo(ButtonType.Empty, Direction.Up);
                    success &= nextSuccess;
                }
            }

            return success;
        }

        private void SpawnGameBoard(Rect space, int width, int height)
        {
            CleanupExistingButtons();

            this.Log("Spawning GameBoard with width {0}, height {1} (from {2}).", width, height, space);
            // i runs across the width (columns) and j across the height (rows). Each location gets
            // a holder under the board, placed by assigning the Location to its local position,
            // with the button prefab centred inside it.
            for (var i = 0; i < width; i++)
            {
                for (var j = 0; j < height; j++)
                {
                    var location = new Location(i, j);
                    
                    var buttonHolder = new GameObject("ButtonHolder", typeof(RectTransform));
                    var rect = buttonHolder.GetComponent<RectTransform>();
                    rect.SetParent(_transform, false);
                    // Every holder and button is sized 1 by 1 at unit scale.
                    rect.sizeDelta = new Vector2(1f, 1f);
                    rect.localScale = new Vector3(1f, 1f, 1f);
                    rect.localPosition = location;
                    
                    var buttonObj = Instantiate(ButtonPrefab);
                    var unityButton = buttonObj.GetComponent<UnityButton>();
                    // The button receives a back reference to this board and its location before
                    // it is registered.
                    unityButton.GameBoard = this;
                    unityButton.Location = location;
                    
                    var receiverRect = buttonObj.GetComponent<RectTransform>();
                    receiverRect.SetParent(rect, false);
                    receiverRect.sizeDelta = new Vector2(1f, 1f);
                    receiverRect.localScale = new Vector3(1f, 1f, 1f);
                    receiverRect.localPosition = Vector2.zero;
                    
                    // Dictionary.Add throws on a duplicate location. CleanupExistingButtons
                    // empties the dictionary first, so a respawn does not collide with the old
                    // grid.
                    _unityButtons.Add(location, unityButton);
                }
            }
        }

        private void CleanupExistingButtons()
        {
            if (_unityButtons.Count == 0)
            {
                this.Log("No stale state to clean up.");
                return;
            }
            
            this.Log("Destroying {0} active unity buttons in SpawnGameBoard.", _unityButtons.Count);
            foreach (var unityButton in _unityButtons.Values)
            {
                // Unity's Destroy takes effect at the end of the frame, so the old objects still
                // exist for the rest of this frame. Their dictionary entries are dropped straight
                // away.
                Destroy(unityButton.gameObject);
            }

            _unityButtons.Clear();
        }

        /// <summary>
        /// Compares only the fields the views display: removed, must-use and type. States differing
        /// in anything else count as equal here and are not animated.
        /// </summary>
        private static bool UiEquals(ButtonState before, ButtonState after)
        {
            return before.Removed == after.Removed && before.MustUse == after.MustUse && before.Type == after.Type;
        }
    }
}

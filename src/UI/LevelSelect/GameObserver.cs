/*
 * Coordinates switching between the menus and the game board, and watches the board to save
 * progress and classify how a level was finished. The public NextLevel, SwitchToGame and
 * SwitchToLevelSelect methods only queue work. LateUpdate runs at most one queued action per
 * frame, then handles the Escape key, then checks the board. Each transition is a coroutine that
 * fades the overlays in, swaps which of the board and main GUI objects is active, and unloads or
 * loads a level. The _inCoroutine flag drops any transition requested while one is running.
 * Completion detection writes moves through ProgressionDao, picks a LevelCompletionMode and passes
 * it to GameBoard.OnLevelComplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Core.Extension;
using Assets.Scripts.Extensions;
using Assets.Scripts.Game;
using Assets.Scripts.Models;
using Assets.Scripts.Persistence;
using Assets.Scripts.UI.Buttons;
using Assets.Scripts.UI.Endless;
using Assets.Scripts.UI.Game;
using Assets.Scripts.UI.MainMenu;
using Assets.Scripts.Utility;
using JetBrains.Annotations;
using UnityEngine;

namespace Assets.Scripts.UI.LevelSelect
{
    /// <summary>
    /// When this component is added, Unity also adds a ProceduralLevelObserver to the same
    /// GameObject if it has none.
    /// </summary>
    [RequireComponent(typeof(ProceduralLevelObserver))]
    public sealed class GameObserver : MonoBehaviour
    {
        /// <summary>
        /// Unity tag that Load searches for, so the GameObject carrying this component must have
        /// it.
        /// </summary>
        public const string Tag = "GameObserver";

        /// <summary>
        /// Number of consecutive frames the move count must stay unchanged before the moves are
        /// saved. At 60 frames per second this is one second, so a burst of moves causes one write
        /// rather than one per move.
        /// </summary>
        private const long FrameStabilizationBuffer = 60;

        public GameObject GameBoardObject;
        public UnityGameBoard GameBoard;
        public GameObject MainGuiObject;
        public LevelSelector LevelSelector;
        public AutoSwipe FromEndless;
        public AutoSwipe FromLevelSelect;
        public InView EndlessInView;
        public InView MainMenuInView;
        public InView LevelSelectInView;
        public LockedOnLevelCompletion LockedOnLevelCompletion;
        public GameObject ButtonOverlay;
        public GameObject MenuOverlay;

        /// <summary>
        /// Fade components taken from the overlay objects in Start. Transitions fade both in to
        /// cover the screen while objects are swapped.
        /// </summary>
        private Fade _buttonOverlay;
        private Fade _menuOverlay;

        private Persistence.Persistence _persistence;
        /// <summary>
        /// Actions queued by the public methods, run in request order at one per LateUpdate. Two
        /// requests made in the same frame therefore run on consecutive frames.
        /// </summary>
        private readonly Queue<Action> _delayedUiActions;
        /// <summary>
        /// Last seen GameBoard.MovesMade. It is null after ResetState, so the first frame on a
        /// level always counts as a change.
        /// </summary>
        private int? _movesMade;
        /// <summary>
        /// Latched once completion is handled, so it is not handled again every frame. ResetState
        /// clears it when a level loads or level select is shown.
        /// </summary>
        private bool _levelComplete;
        /// <summary>
        /// Frames in a row with an unchanged move count, compared against FrameStabilizationBuffer.
        /// </summary>
        private long _currentFramesWithSameMoves;
        /// <summary>
        /// Buttons checked when Escape is pressed. If this is null, no confirmation is cancelled.
        /// </summary>
        public List<AbstractUIButton> UiButtonsToTrack;

        /// <summary>
        /// True while a transition coroutine runs. While it is set, InternalSwitchToGame and
        /// InternalSwitchToLevelSelect refuse and discard new transitions instead of queuing them.
        /// </summary>
        private bool _inCoroutine;
        public bool Animating => _inCoroutine;

        public float FadeTimeSeconds = 0.5f;
        public float EndlessUnlockSwipeTimeSeconds = 1.0f;

        /// <summary>
        /// Creates the queue here because the field is readonly and has no initializer.
        /// </summary>
        public GameObserver()
        {
            _delayedUiActions = new Queue<Action>();
        }

        /// <summary>
        /// Finds the GameObserver through its tag. Returns null, with a warning, when the tagged
        /// object or the component is absent.
        /// </summary>
        [CanBeNull]
        public static GameObserver Load([NotNull] MonoBehaviour requester)
        {
            var gameObserverGameObject = GameObject.FindGameObjectWithTag(Tag);
            // Checks both a true null and a destroyed Unity object, which compares as false.
            if (null == gameObserverGameObject || !gameObserverGameObject)
            {
                requester.LogWarn("Failed to find GameObserver.");
                return null;
            }

            var gameObserver = gameObserverGameObject.GetComponent<GameObserver>();
            // When the component is missing this only warns, and the null result is still
            // returned.
            if (null == gameObserver || !gameObserver)
            {
                requester.LogWarn("Failed to find GameObserver on tagged GameObject {0}.", gameObserverGameObject.transform);
            }

            return gameObserver;
        }

        [UsedImplicitly]
        private void Start()
        {
            // Each missing reference only logs a warning. Nothing here stops the component from
            // running without it.
            if (!GameBoard)
            {
                this.LogWarn("No GameBoard assigned.");
            }

            if (!GameBoardObject)
            {
                this.LogWarn("No GameBoardObject assigned.");
            }

            if (!LevelSelector)
            {
                this.LogWarn("No LevelSelector assigned.");
            }

            if (!MainGuiObject)
            {
                this.LogWarn("No MainGuiObject assigned.");
            }

            if (!ButtonOverlay)
            {
                this.LogWarn("No ButtonOverlay assigned.");
            }

            if (!MenuOverlay)
            {
                this.LogWarn("No MenuOverlay assigned.");
            }

            if (!FromEndless)
            {
                this.LogWarn("No FromEndless assigned.");
            }

            if (!FromLevelSelect)
            {
                this.LogWarn("No FromLevelSelect assigned.");
            }

            if (!EndlessInView)
            {
                this.LogWarn("No EndlessInView assigned.");
            }

            if (!MainMenuInView)
            {
                this.LogWarn("No MainMenuInView assigned.");
            }

            if (!LevelSelectInView)
            {
                this.LogWarn("No LevelSelectInView assigned.");
            }

            if (!LockedOnLevelCompletion)
            {
                this.LogWarn("No LockedOnLevelCompletion assigned.");
            }

            _buttonOverlay = ButtonOverlay?.GetComponent<Fade>();
            if (!_buttonOverlay)
            {
                this.LogWarn("No Fade found on ButtonOverlay.");
            }

            _menuOverlay = MenuOverlay?.GetComponent<Fade>();
            if (!_menuOverlay)
            {
                this.LogWarn("No Fade found on MenuOverlay.");
            }

            // Persistence is needed by progress tracking, completion detection and quitting.
            // ResetState starts tracking fresh with no moves seen.
            _persistence = Persistence.Persistence.Load(this);
            ResetState();
            _inCoroutine = false;
        }

        [UsedImplicitly]
        private void LateUpdate()
        {
            // At most one queued action runs per frame, so an action queued by another action runs
            // on a later frame.
            if (0 < _delayedUiActions.Count)
            {
                _delayedUiActions.Dequeue()();
            }

            // A handled Escape press skips board tracking for that frame.
            if (CheckExitConditions())
            {
                return;
            }

            // the boards changes its own state in updates
            UpdateGameBoardProgress();
        }

        /// <summary>
        /// Handles an Escape release in priority order: cancel a pending confirmation, leave the
        /// board, swipe back from Endless or level select, or quit from the main menu. Returns true
        /// when the press was used.
        /// </summary>
        private bool CheckExitConditions()
        {
            if (!Input.GetKeyUp(KeyCode.Escape))
            {
                return false;
            }

            // Sorting ascending and taking the last element picks the button whose
            // ConfirmationTime is latest. Only that one button is cancelled per press.
            var buttonToCancel = UiButtonsToTrack
                ?.Where(uiButton => uiButton.isActiveAndEnabled)
                .Where(uiButton => uiButton.ConfirmationTime != null)
                .OrderBy(uiButton => uiButton.ConfirmationTime!.Value)
                .LastOrDefault();
            if (buttonToCancel != null)
            {
                buttonToCancel.Cancel();
                return true;
            }

            // From the board, Escape queues the switch to level select rather than running it
            // immediately.
            if (GameBoardObject.activeSelf)
            {
                SwitchToLevelSelect();
                return true;
            }

            // Endless and level select swipe back only while the main menu is not also visible.
            if (EndlessInView.Visible && !MainMenuInView.Visible)
            {
                FromEndless.Swipe();
                return true;
            }

            if (LevelSelectInView.Visible && !MainMenuInView.Visible)
            {
                FromLevelSelect.Swipe();
                return true;
            }

            // Cleanup runs before Application.Quit. In the Unity editor Quit has no effect, so
            // play continues there.
            if (MainMenuInView.Visible)
            {
                this.Log("Quitting due to escape key pressed in level select.");
                _persistence.Cleanup();
                Application.Quit();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Saves moves for unsolved levels once they stop changing, then detects a solved board
        /// once per level and classifies the completion.
        /// </summary>
        private void UpdateGameBoardProgress()
        {
            if (!GameBoardObject.activeSelf)
            {
                return;
            }

            // track the latest progress made on this level if it hasn't been solved yet
            var level = GameBoard?.GameBoard?.Level;
            // Stays null when the level has no ID or no stored progression, which disables the
            // saving block below.
            LevelProgression? existingProgression = null;
            if (level != null && level.Id != null && !_persistence.ProgressionDao.TryGet(level.Id.Value, out existingProgression))
            {
                existingProgression = null;
            }

            // The saving block runs only for a level with an ID whose stored progression exists
            // and is not yet Solved.
            if (level != null
                && GameBoard.GameBoard.Level.Id != null
                && existingProgression is { Availability: not LevelAvailability.Solved })
            {
                // Any change in the move count, including the first frame on a level, restarts the
                // count and returns early. This also skips completion detection for that frame.
                if (_movesMade == null || _movesMade.Value != GameBoard.MovesMade)
                {
                    _movesMade = GameBoard.MovesMade;
                    _currentFramesWithSameMoves = 0;
                    return;
                }

                _currentFramesWithSameMoves++;
                if (_currentFramesWithSameMoves < FrameStabilizationBuffer)
                {
                    return;
                }

                // Equality rather than >= makes the save happen once per stable period, while the
                // counter keeps rising. For example, if moves change on frame 100, the count
                // reaches 60 on frame 160 and only that frame saves.
                if (_currentFramesWithSameMoves == FrameStabilizationBuffer)
                {
                    // Values are captured now so the local function below uses this frame's board
                    // state.
                    var currentLevelId = GameBoard.GameBoard.Level.Id.Value;
                    var gameSolved = GameBoard.GameBoard.Solved;
                    var currentMoves = GameBoard.GameBoard.Moves.ToList();
                    // Builds the stored entry from the found one with the current moves. Solved is
                    // kept if it was already set and is added if the board is solved now;
                    // otherwise availability is unchanged.
                    LevelProgression UpdateLevelProgression(LevelProgression found)
                    {
                        var solved = gameSolved || found.Availability == LevelAvailability.Solved;
                        var updated = LevelProgression.NewBuilder()
                            .WithLevelProgression(found)
                            .WithMoves(currentMoves);
                        if (solved)
                        {
                            updated = updated.WithAvailability(LevelAvailability.Solved);
                        }

                        return updated.Build();
                    }

                    this.Log("Moves have stabilized after {0} frames. Updating level {1} with {2} moves: [{3}].", _currentFramesWithSameMoves, currentLevelId, currentMoves.Count, string.Join(",", currentMoves));
                    _persistence.ProgressionDao.Update(currentLevelId, UpdateLevelProgression);
                }
            }

            // Completion needs a solved board with at least one move. For an unsolved level with
            // stored progression, this point is reached only on the save frame, because earlier
            // frames returned above. existingProgression was read before that save, so the level
            // is not treated as already solved.
            if (GameBoard is not { GameBoard: { Solved: true, Moves.Count: > 0 } } || level == null)
            {
                return;
            }

            if (_levelComplete)
            {
                // don't execute this more than once
                return;
            }

            // Latched, and input disabled, before classifying. Interactable is turned back on only
            // when the switch-to-game coroutine ends.
            _levelComplete = true;
            GameBoard.Interactable = false;

            var completionMode = LevelCompletionMode.None;
            if (level.Id == null)
            {
                this.LogWarn("Current level {0} does not have an ID.", level);
            }
            else
            {
                var currentLevelId = level.Id.Value;
                // Looks for the next level whose availability is Available. The branches below
                // decide the mode from where that level sits.
                if (_persistence.ProgressionDao.TryGetNextLevel(currentLevelId, out var nextLevelId, out _, LevelAvailability.Available))
                {
                    this.Log("Discovered next level {0} after current level {1}.", nextLevelId, currentLevelId);
                    // A next available level with a smaller ID means an earlier level is still
                    // unsolved.
                    if (nextLevelId < currentLevelId)
                    {
                        this.Log("Found previous level {0} as next level (after {1}), pointing arrow into the past.", nextLevelId, currentLevelId);
                        completionMode = LevelCompletionMode.NeedToCompletePreviousLevel;
                    }
                    else
                    {
                        // determine whether next level was the start of a new row, allowing us to celebrate if so
                        var levelIds = _persistence.LevelDao.OrderedLevels;
                        var nextLevelIndex = levelIds.IndexOf(nextLevelId);
                        var currentLevelIndex = levelIds.IndexOf(currentLevelId);
                        // True when the current level is the N-th in order, where N is the unlock
                        // threshold. For example, a threshold of 10 matches current index 9.
                        var unlockedEndlessLevel = LockedOnLevelCompletion != null && LockedOnLevelCompletion.LevelsRequiredToUnlock == currentLevelIndex + 1;
                        // IndexOf returns -1 when the next ID is not in the ordered list.
                        if (nextLevelIndex < 0)
                        {
                            this.LogWarn("Failed to find current level id [{0}] in known levels [{1}]. Defaulting to Ordinary.", level.Id, levelIds);
                            completionMode = LevelCompletionMode.Ordinary;
                        }
                        else if (existingProgression is { Availability: LevelAvailability.Solved })
                        {
                            this.Log("Re-solved already solved level {0}.", currentLevelId);
                            completionMode = LevelCompletionMode.Replay;
                        }
                        else if (unlockedEndlessLevel)
                        {
                            this.Log("Successfully completed a total of {0} levels, endless is unlocked!");
                            completionMode = LevelCompletionMode.UnlockedEndless;
                        }
                        else if (nextLevelIndex % ProgressionDao.LevelsPerRow == 0)
                        {
                            this.Log("Unlocked row {0}! Good job.", (nextLevelIndex / ProgressionDao.LevelsPerRow) + 1);
                            completionMode = LevelCompletionMode.UnlockedRow;
                        }
                        else
                        {
                            this.Log("Ordinary level complete detected for {0}, how disappointing.", currentLevelId);
                            completionMode = LevelCompletionMode.Ordinary;
                        }
                    }
                }
                else
                {
                    // either this is the final level, or it's been completed before (or is currently being replayed), meaning it's a replay or a victory
                    var levelIds = _persistence.LevelDao.OrderedLevels;
                    // IndexOf gives -1 for an unknown ID, which only the last branch below
                    // catches.
                    var currentLevelIndex = levelIds.IndexOf(currentLevelId);
                    if (existingProgression is { Availability: LevelAvailability.Solved })
                    {
                        this.Log("Level {0} was beaten, but was already solved. Assuming replay.", level);
                        completionMode = LevelCompletionMode.Replay;
                    }
                    else if (currentLevelIndex == levelIds.Count - 1)
                    {
                        this.Log("Found no next level - assuming game is finished! Good job.");
                        completionMode = LevelCompletionMode.FinalLevel;
                    }
                    else if (0 <= currentLevelIndex)
                    {
                        this.Log("Level {0} was beaten without a next level - assuming replay.", level);
                        completionMode = LevelCompletionMode.Replay;
                    }
                    else
                    {
                        this.LogWarn("Failed to find next level after {0}, assuming row unlock.", level);
                        completionMode = LevelCompletionMode.UnlockedRow;
                    }
                }
            }

            // Hands the chosen mode to the board, which is expected to show the completion UI.
            // None is passed when the level has no ID.
            GameBoard.OnLevelComplete(completionMode);
        }

        /// <summary>
        /// Loads the next level depending on the given completion mode as a UI action.
        /// </summary>
        public void NextLevel(LevelCompletionMode completionMode)
        {
            // Queued, so the transition starts on a later LateUpdate rather than inside the
            // caller.
            _delayedUiActions.Enqueue(() => InternalNextLevel(completionMode));
        }

        /// <summary>
        /// Picks what to load after a completion. Special cases are Replay, FinalLevel and
        /// UnlockedEndless; all other modes load the next Available level. Any lookup failure
        /// returns to level select.
        /// </summary>
        private void InternalNextLevel(LevelCompletionMode completionMode)
        {
            this.Log("Handling completion mode {0}.", completionMode);
            var completedLevel = GameBoard.GameBoard.Level;
            if (completedLevel == null)
            {
                this.LogWarn("Current level is null, moving back to level select.");
                InternalSwitchToLevelSelect();
                return;
            }

            if (completedLevel.Id == null)
            {
                this.LogWarn("Current level {0} does not have an Id, unable to determine next level.", completedLevel);
                InternalSwitchToLevelSelect();
                return;
            }

            var currentId = completedLevel.Id.Value;
            switch (completionMode)
            {
                case LevelCompletionMode.Replay:
                {
                    // Replay moves to the level whose ID is one greater, regardless of the order
                    // in LevelDao. If that level is missing, it returns to level select.
                    var desiredId = currentId + 1;
                    if (!_persistence.LevelDao.TryGetLevel(desiredId, out var levelToReplay))
                    {
                        this.LogWarn("Failed to find existing level {0}, defaulting to level select.", desiredId);
                        InternalSwitchToLevelSelect();
                        return;
                    }

                    // Without stored progression, the level is still loaded, with no moves
                    // restored.
                    if (!_persistence.ProgressionDao.TryGet(desiredId, out var existingProgression))
                    {
                        this.LogWarn("Failed to find existing level progression {0}, defaulting to level select.", desiredId);
                        existingProgression = null;
                    }
                    else if (existingProgression is { Availability: not (LevelAvailability.Solved or LevelAvailability.Available) })
                    {
                        this.LogWarn("Replayed level {0} at the end of a row, nexte level is currently {1}. Defaulting to ordinary completion.", currentId, existingProgression.Availability);
                        break;
                    }

                    // if the progression is solved, don't restore the user's progression (clear it)
                    if (existingProgression is { Availability: LevelAvailability.Solved })
                    {
                        InternalSwitchToGame(levelToReplay, null);
                    }
                    else
                    {
                        // An Available progression restores its saved moves, so a partly played
                        // level resumes where it stopped.
                        InternalSwitchToGame(levelToReplay, existingProgression?.Moves);
                    }

                    return;
                }
                case LevelCompletionMode.FinalLevel:
                {
                    this.Log("Final level finished, switching back to level select to view the king and witness the legendary KingMe.");
                    InternalSwitchToLevelSelect();
                    return;
                }
                case LevelCompletionMode.UnlockedEndless:
                {
                    this.Log("Unlocked Endless. Switching back to level select to have transition to the main menu, eventually.");
                    // Passing true makes the level-select coroutine swipe on from level select,
                    // using the endless-unlock duration.
                    InternalSwitchToLevelSelect(true, EndlessUnlockSwipeTimeSeconds);
                    return;
                }
            }

            // Reached by Ordinary, UnlockedRow, NeedToCompletePreviousLevel, None, and by Replay
            // when the next level is locked. Loads the next Available level with its saved moves.
            if (_persistence.ProgressionDao.TryGetNextLevel(currentId, out var nextId, out var nextProgression, LevelAvailability.Available))
            {
                this.Log("Found next level {0} with progression {1}.", nextId, nextProgression);
                if (!_persistence.LevelDao.TryGetLevel(nextId, out var levelToSwitchTo))
                {
                    this.LogWarn("Failed to find existing level for level {0}, defaulting to level select.", nextId);
                    InternalSwitchToLevelSelect();
                    return;
                }

                InternalSwitchToGame(levelToSwitchTo, nextProgression?.Moves);
                return;
            }

            this.LogWarn("No level found after {0}, switching to level select.", currentId);
            InternalSwitchToLevelSelect();
        }

        /// <summary>
        /// Switches to the game after fading the game board in as a UI action.
        /// </summary>
        public void SwitchToGame(Level level, List<Move> moves = null)
        {
            // Queued like the other public transitions. Moves defaults to null, meaning the level
            // starts with no restored moves.
            _delayedUiActions.Enqueue(() => InternalSwitchToGame(level, moves));
        }

        private void InternalSwitchToGame(Level level, List<Move> moves)
        {
            // A request made during a running transition is discarded, not retried.
            if (_inCoroutine)
            {
                this.Log("Currently in coroutine, can't do any more ({0}.", nameof(InternalSwitchToGame));
                return;
            }

            StartCoroutine(InternalSwitchToGameCoroutine(level, moves));
        }

        /// <summary>
        /// Covers the screen with both overlays while fading out any visible LevelComplete panel.
        /// It then activates the board, unloads and clears it, and fades the new level in.
        /// </summary>
        private IEnumerator InternalSwitchToGameCoroutine(Level level, List<Move> moves)
        {
            _inCoroutine = true;
            try
            {
                Fade nextLevelFade = null;
                if (GameBoard.LevelComplete.isActiveAndEnabled)
                {
                    this.Log("Fading LevelComplete out.");
                    nextLevelFade = GameBoard.LevelComplete.GetComponent<Fade>();
                    nextLevelFade?.FadeOut();
                }

                _buttonOverlay.FadeIn(FadeTimeSeconds);
                _menuOverlay.FadeIn(FadeTimeSeconds);
                // Waits until all three fades have finished before anything is swapped.
                while (_buttonOverlay.Fading || _menuOverlay.Fading || (nextLevelFade?.Fading ?? false))
                {
                    yield return null;
                }

                this.Log("Finished fade in.");
                nextLevelFade?.Deactivate();
                this.Log("LevelComplete Deactivated.");

                // The yields after each activation change give Unity a frame to apply it before
                // the next step.
                if (MainGuiObject.activeSelf)
                {
                    // We just pulled up the next level, we don't need that first part of the GUI anymore.
                    MainGuiObject.SetActive(false);
                    yield return null;
                }

                if (!GameBoardObject.activeSelf)
                {
                    // We're about to load a level, ensure that it's active.
                    GameBoardObject.SetActive(true);
                    yield return null;
                }

                // Unloads the previous level before clearing overlays and loading the new one.
                GameBoard.Unload();
                yield return null;

                GameBoard.ClearInProgressOverlays();
                yield return null;

                // The board's fade enumerator is stepped by hand, one MoveNext per frame, so this
                // coroutine runs until the fade ends. LoadLevel is passed for FadeGameIn to call.
                var fade = GameBoard.FadeGameIn(() => LoadLevel(level, moves));
                while (fade.MoveNext())
                {
                    yield return null;
                }
            }
            finally
            {
                // Runs on normal completion and also when a step throws, so input and the
                // transition flag are always restored.
                GameBoard.Interactable = true;
                _inCoroutine = false;
            }
        }

        /// <summary>
        /// Switches to the level select after fading as a UI action.
        /// </summary>
        public void SwitchToLevelSelect(bool lockToMainMenu = false)
        {
            // Queued for a later LateUpdate. Passing true also swipes from level select to the
            // main menu once the main GUI is shown.
            _delayedUiActions.Enqueue(() => InternalSwitchToLevelSelect(lockToMainMenu));
        }

        private void InternalSwitchToLevelSelect(bool lockToMainMenu = false, float? swipeDurationSecondsOverride = null)
        {
            // A request made during a running transition is discarded, not retried.
            if (_inCoroutine)
            {
                this.Log("Currently in coroutine, can't do any more ({0}.", nameof(InternalSwitchToLevelSelect));
                return;
            }

            StartCoroutine(InternalSwitchToLevelSelectCoroutine(lockToMainMenu, swipeDurationSecondsOverride));
        }

        /// <summary>
        /// Covers the screen, hides LevelComplete, unloads the level and hides the board, then
        /// shows the main GUI and uncovers the screen. There is no finally block here; _inCoroutine
        /// is cleared by the ResetState call at the end.
        /// </summary>
        private IEnumerator InternalSwitchToLevelSelectCoroutine(bool lockToMainMenu, float? swipeDurationSecondsOverride = null)
        {
            _inCoroutine = true;
            _buttonOverlay.FadeIn(FadeTimeSeconds);
            _menuOverlay.FadeIn(FadeTimeSeconds);
            while (_buttonOverlay.Fading || _menuOverlay.Fading)
            {
                yield return null;
            }

            // LevelComplete is hidden only after the overlays fully cover the screen.
            if (GameBoard.LevelComplete.isActiveAndEnabled)
            {
                this.Log("Deactivating LevelComplete.");
                GameBoard.LevelComplete.Deactivate();
            }

            GameBoard.Unload();
            yield return null;

            // Overlays are cleared and the board hidden only when the board is active, such as
            // after a completion or an Escape press.
            if (GameBoardObject.activeSelf)
            {
                GameBoard.ClearInProgressOverlays();
                yield return null;
                GameBoardObject.SetActive(false);
                yield return null;
            }

            if (!MainGuiObject.activeSelf)
            {
                // We just finished the level board, switch back to the main GUI if it's not already active.
                MainGuiObject.SetActive(true);
                yield return null;

                // The swipe happens only when the main GUI was inactive before, so an already
                // visible menu is not swiped again.
                if (lockToMainMenu)
                {
                    FromLevelSelect.Swipe(swipeDurationSecondsOverride);
                    yield return null;
                }
            }

            // Fading the overlays out reveals the main GUI. ResetState waits until that fade has
            // finished.
            _buttonOverlay.FadeOut();
            _menuOverlay.FadeOut();
            while (_buttonOverlay.Fading || _menuOverlay.Fading)
            {
                yield return null;
            }

            // Clears completion tracking and the transition flag for the next level.
            ResetState();
        }

        /// <summary>
        /// Unloads again before loading, then resets state, so completion detection and move
        /// tracking start over for the new level.
        /// </summary>
        private void LoadLevel(Level level, List<Move> moves)
        {
            GameBoard.Unload();
            GameBoard.LoadLevel(level, moves);
            ResetState();
        }

        /// <summary>
        /// Clears the move baseline, the completion latch and the transition flag, which together
        /// reset tracking for the next level.
        /// </summary>
        private void ResetState()
        {
            _movesMade = null;
            _levelComplete = false;
            _inCoroutine = false;
        }
    }
}

/*
 * Builds and runs a scrollable level-select grid: tiles for the persisted levels are laid out five
 * per row, with a row label per row and an optional KingMe element that takes a row of its own.
 * Each LateUpdate rebuilds tiles when the persisted level set changes, pushes progression onto
 * them, refreshes row labels, and scrolls once to the latest unlocked row. Pointer input goes
 * through one gesture: OnPointerDown records the press and enters Choosing, OnDrag may promote it
 * to a horizontal swipe (forwarded to SwipeControl) or a vertical drag (moves the grid), and
 * OnPointerUp treats a still-Choosing gesture as a tap and then resets. The gesture fields, the
 * level-to-tile map and the KingMe row are shared by nearly every method, and the KingMe row
 * shifts every row index at or after it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using Assets.Scripts.StateMachine;
using Assets.Scripts.UI.EndGame;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Assets.Scripts.UI.LevelSelect {
    /// <summary>
    /// Start fetches these three components with GetComponent; the BoxCollider2D and RectTransform
    /// together define the area where presses are accepted.
    /// </summary>
    [RequireComponent(typeof(SwipeControl))]
    [RequireComponent(typeof(BoxCollider2D))]
    [RequireComponent(typeof(RectTransform))]
    public sealed class LevelSelector : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler {

        /// <summary>
        /// Grid position comes from a level's index in id order: row = index / 5 and column = index
        /// % 5, so index 12 lands in row 2, column 2, before any KingMe shift.
        /// </summary>
        private const int LevelsPerRow = 5;

        /// <summary>
        /// Prefab instantiated under the level grid in Start; it needs a KingMe component, and an
        /// Animator for its state to be tracked.
        /// </summary>
        public GameObject KingMe;
        /// <summary>
        /// When false, LateUpdate never reacts to KingMe state changes, so the FreshlyBeaten scroll
        /// and input lock never happen.
        /// </summary>
        public bool PlayKingMe = true;
        /// <summary>
        /// When true, tile progression is only refreshed while the observer is not Animating.
        /// </summary>
        public bool WaitUntilFadeCompleteToAnimate;
        /// <summary>
        /// When true, row labels and the initial scroll wait until the observer is not Animating.
        /// </summary>
        public bool WaitUntilAnimationCompleteForSfx = true;
        /// <summary>
        /// When true, LateUpdate retries the initial scroll every frame until
        /// TryScrollToLatestUnlockedRow returns true once.
        /// </summary>
        public bool InitializeViewToLatestUnlockedRow = true;
        /// <summary>
        /// Tile prefab; it must carry a LevelProgress component. RowNumber below must carry a
        /// RowNumber component.
        /// </summary>
        public GameObject Progress;
        public GameObject RowNumber;
        /// <summary>
        /// Level id to spawned tile; the key set is compared with persistence each frame to decide
        /// whether to rebuild.
        /// </summary>
        private readonly Dictionary<int, LevelProgress> _selectors = new Dictionary<int, LevelProgress>();
        /// <summary>
        /// Row labels keyed by grid row, already shifted past the KingMe row; kept across rebuilds
        /// and reused.
        /// </summary>
        private readonly Dictionary<int, RowNumber> _rowNumbers = new Dictionary<int, RowNumber>();
        private RectTransform _transform;
        private BoxCollider2D _collider;
        private GameObject _levelSelectGrid;
        private Persistence.Persistence _persistence;
        private GameObserver _observer;
        private SwipeControl _swipeControl;
        private KingMe _kingMe;
        /// <summary>
        /// World position captured on press; it is the reference for choosing the swipe axis, and
        /// hit tests return null while it is unset.
        /// </summary>
        private Vector3? _initialPointerWorldPosition;
        /// <summary>
        /// Current gesture phase; None means any further drag or release is ignored until the next
        /// press.
        /// </summary>
        private LevelSelectInteractionMode _interactionMode = LevelSelectInteractionMode.None;
        /// <summary>
        /// Pointer position from the previous vertical drag step, in this object's local space;
        /// each step moves the grid by the difference.
        /// </summary>
        private Vector2? _localPointerPositionLastFrame;
        /// <summary>
        /// Tile under the pointer at press time, or null.
        /// </summary>
        private LevelProgress _levelProgress;
        private KingMe _tappingKingMe;
        private bool _initialViewSetup;
        private int _latestUnlockedRow;
        /// <summary>
        /// Grid row reserved for KingMe, LevelsToKing / 5; 0 until a KingMe component is found.
        /// </summary>
        private int _kingMeRow;
        /// <summary>
        /// Set while KingsNewCourt runs; it makes Interactable false so presses and drags are
        /// dropped.
        /// </summary>
        private bool _ongoingKingMe;
        /// <summary>
        /// Last KingMe state handled; being non-null is the condition, in several methods, for
        /// KingMe claiming its own row.
        /// </summary>
        private AnimatorEnumStateMachine<KingMe.KingState> _kingMeState;
        private bool Interactable =>
            !_ongoingKingMe;

        /// <summary>
        /// Ascending ids, rebuilt on every call; an id's index here is its position in the grid.
        /// </summary>
        private List<int> OrderedLevels =>
            _selectors.Keys.OrderBy(a => a).ToList();

        [UsedImplicitly]
        private void Start() {
            // Missing prefabs only produce warnings; startup continues.
            if (!Progress) {
                this.LogWarn("No Progress assigned.");
            }
            if (!RowNumber) {
                this.LogWarn("No RowNumber assigned.");
            }
            _persistence = Persistence.Persistence.Load(this);
            _observer = GameObserver.Load(this);
            _transform = GetComponent<RectTransform>();
            _swipeControl = GetComponent<SwipeControl>();
            _collider = GetComponent<BoxCollider2D>();
            // The first direct child tagged LevelGrid becomes the scrolled content that holds
            // tiles, labels and KingMe.
            var childCount = _transform.childCount;
            for (var i = 0; i < childCount; i++) {
                var child = _transform.GetChild(i);
                if (child.CompareTag("LevelGrid")) {
                    _levelSelectGrid = child.gameObject;
                    break;
                }
            }
            if (!_levelSelectGrid) {
                this.LogWarn("Failed to find LevelSelectGrid among {0} children.", childCount);
            }
            if (!KingMe) {
                this.LogWarn("No KingMe assigned.");
            } else {
                var kingMeObject = Instantiate(KingMe, _levelSelectGrid.transform);
                kingMeObject.name = "KingMe";
                _kingMe = kingMeObject.GetComponent<KingMe>();
                if (_kingMe is null) {
                    this.LogWarn("Created KingMe object, but no KingMe script found.");
                } else {
                    // For example LevelsToKing 23 gives row 4.
                    _kingMeRow = _kingMe.LevelsToKing / LevelsPerRow;
                    this.Log("Found KingMe row at {0} for final level {1}.", _kingMeRow, _kingMe.LevelsToKing);
                    var kingMeTransform = _kingMe.GetComponent<RectTransform>();
                    if (kingMeTransform is null) {
                        this.LogWarn("Failed to find RectTransform on KingMe.");
                    } else {
                        // Same rotation each spawned tile gets, so KingMe is oriented like the
                        // tiles.
                        kingMeTransform.localRotation = Quaternion.Euler(new Vector3(0, 180, 180));
                        // Placed at half its own width on x, with y = _kingMeRow - LevelsPerRow;
                        // row 4 gives y = -1.
                        kingMeTransform.localPosition = new Vector3(kingMeTransform.rect.width / 2.0f, _kingMeRow - LevelsPerRow);
                    }
                    var animator = _kingMe.GetComponent<Animator>();
                    if (animator is null) {
                        this.LogWarn("No KingMe Animator found.");
                    } else {
                        // Starts as Hidden, so a KingMe already in another state is handled by the
                        // first LateUpdate that has tiles and labels.
                        _kingMeState = new AnimatorEnumStateMachine<KingMe.KingState>(animator, EndGame.KingMe.KingState.Hidden);
                    }
                }
            }
            // First spawn attempt; LateUpdate repeats it, so tiles appear once persistence has
            // levels.
            EnsureLevelProgressExists();
        }

        [UsedImplicitly]
        private void LateUpdate() {
            // Runs every frame so levels added or removed in persistence are reflected in the
            // grid.
            EnsureLevelProgressExists();
            // Only a change of KingMe state is handled, and only once tiles and row labels exist;
            // only FreshlyBeaten starts anything, every other state is just recorded.
            if (PlayKingMe && _kingMeState != null && _kingMe && _selectors.Count > 0 && _rowNumbers.Count > 0 && _kingMeState.Value != _kingMe.State) {
                this.Log("Updating KingMe state from {0} to {1}.", _kingMeState.Value, _kingMe.State);
                switch (_kingMe.State) {
                    case EndGame.KingMe.KingState.FreshlyBeaten:
                        // Sneakily: This will take a frame or two, but should to ensure that KingMe is properly visible.
                        ScrollToRow(_kingMeRow);
                        // Locks input until the FreshlyBeaten animation is nearly finished.
                        StartCoroutine(KingsNewCourt());
                        break;
                }
                // Recording the state stops the same transition from being handled on later
                // frames.
                _kingMeState.Value = _kingMe.State;
            }
            if (!WaitUntilFadeCompleteToAnimate || !_observer.Animating) {
                UpdateLevelProgressAnimations();
            }
            if (!WaitUntilAnimationCompleteForSfx || !_observer.Animating) {
                EnsureRowNumbersAreVisible();
                // A false result (persistence missing or disabled, or no Available or Solved row)
                // leaves the flag unset, so the attempt is repeated next frame.
                if (InitializeViewToLatestUnlockedRow && !_initialViewSetup) {
                    _initialViewSetup = TryScrollToLatestUnlockedRow();
                }
            }
        }

        [UsedImplicitly]
        private void OnEnable() {
            // Clears any half-finished gesture so a press begun before disabling cannot complete
            // as a tap or drag later.
            _interactionMode = LevelSelectInteractionMode.None;
            _localPointerPositionLastFrame = null;
            _levelProgress = null;
            _tappingKingMe = null;
        }

        [UsedImplicitly]
        private void OnDisable() {
            _interactionMode = LevelSelectInteractionMode.None;
            _localPointerPositionLastFrame = null;
            _levelProgress = null;
            _tappingKingMe = null;
            // Also lifts the KingMe input lock, so input isn't left blocked after re-enabling.
            _ongoingKingMe = false;
        }

        [UsedImplicitly]
        private void OnApplicationPause(bool paused) {
            // Pause is handled like disabling and resume like enabling; focus below does the same.
            if (paused) {
                OnDisable();
            } else {
                OnEnable();
            }
        }

        [UsedImplicitly]
        private void OnApplicationFocus(bool hasFocus) {
            if (hasFocus) {
                OnEnable();
            } else {
                OnDisable();
            }
        }

        public void OnPointerDown(PointerEventData pointerEventData) {
            // During a KingMe sequence the press is dropped and the gesture cleared, so the drag
            // and release that follow do nothing.
            if (!Interactable) {
                this.Log("Ignoring pointer event, currently not interactable.");
                _interactionMode = LevelSelectInteractionMode.None;
                _levelProgress = null;
                return;
            }
            // The press is rejected only when the point is outside both the collider box (built
            // from offset and size in local space) and the RectTransform rect; if the local point
            // can't be computed, this check is skipped.
            if (pointerEventData.TryGetLocalPoint(_transform, out var localPosition)) {
                var colliderRect = new Rect(_collider.offset - _collider.size / 2f, _collider.size);
                if (!colliderRect.Contains(localPosition)) {
                    if (!_transform.rect.Contains(localPosition)) {
                        this.LogWarn("Pointer down outside of contact area, ignoring. Pointer local: [{0}], Contact area: [{1}], Collider area: [{2}].", localPosition, _transform.rect, colliderRect);
                        _interactionMode = LevelSelectInteractionMode.None;
                        _levelProgress = null;
                        return;
                    }
                }
            }
            if (pointerEventData.TryGetWorldPoint(_transform, out var worldPosition)) {
                _initialPointerWorldPosition = worldPosition;
            }
            // Every accepted press starts as Choosing; OnDrag may turn it into a swipe, otherwise
            // release treats it as a tap.
            _interactionMode = LevelSelectInteractionMode.Choosing;
            _levelProgress = TryGetLevelProgress(pointerEventData);
            _tappingKingMe = TryGetKingMe(pointerEventData);
            // SwipeControl gets every accepted press so a horizontal swipe that follows has its
            // start.
            _swipeControl.OnPointerDown(pointerEventData);
        }

        public void OnDrag(PointerEventData pointerEventData) {
            if (_interactionMode == LevelSelectInteractionMode.None || !Interactable) {
                return;
            }
            // The axis is chosen once per gesture: later drag events skip the first switch and go
            // straight to the movement for that mode.
            switch (_interactionMode) {
                case LevelSelectInteractionMode.HorizontalSwiping:
                case LevelSelectInteractionMode.VerticalSwiping:
                    break;
                default:
                    // False keeps the gesture as Choosing (pointer still on the pressed tile) or
                    // ends it (no world point), and this event moves nothing.
                    if (!TryUpdateInteractionToSwiping(pointerEventData)) {
                        return;
                    }
                    // Records the starting local point so the first vertical step has a reference.
                    StartDrag(pointerEventData);
                    break;
            }
            switch (_interactionMode) {
                case LevelSelectInteractionMode.HorizontalSwiping:
                    _swipeControl.OnDrag(pointerEventData);
                    break;
                case LevelSelectInteractionMode.VerticalSwiping:
                    if (!_localPointerPositionLastFrame.HasValue) {
                        _interactionMode = LevelSelectInteractionMode.None;
                        this.LogWarn("OnDrag without an LocalPointerPositionLastFrame.");
                        return;
                    }
                    if (!TryGetScrollableHeight(out var scrollObjectHeight)) {
                        this.LogWarn("Expected to be able to retrieve scollable height while on drag and stuff is working as expected, but couldn't.");
                        return;
                    }
                    var height = _transform.rect.height;
                    var previousScreenPosition = _localPointerPositionLastFrame.Value;
                    var scrollObject = _levelSelectGrid.GetComponent<RectTransform>();
                    // Playroom is how much taller the content is than the view; below zero nothing
                    // scrolls and only the reference point is updated.
                    var playroom = scrollObjectHeight - height;
                    if (!pointerEventData.TryGetLocalPoint(_transform, out var localPointerPosition)) {
                        break;
                    }
                    if (playroom < 0) {
                        _localPointerPositionLastFrame = localPointerPosition;
                        break;
                    }
                    // The grid's y is kept within [view height, view height + playroom]; with view
                    // height 6 and playroom 2, moving up 0.5 from 7.8 would give 8.3, clamped to
                    // 8.
                    var minimumHeight = _transform.rect.height;
                    var maximumHeight = _transform.rect.height + playroom;
                    // The grid moves by the same local y distance as the pointer, so it follows
                    // the finger.
                    var deltaScreenPosition = localPointerPosition.y - previousScreenPosition.y;
                    var localPosition = (Vector2)scrollObject.localPosition;
                    localPosition.y += deltaScreenPosition;
                    localPosition.y = Math.Max(minimumHeight, localPosition.y);
                    localPosition.y = Math.Min(maximumHeight, localPosition.y);
                    scrollObject.localPosition = localPosition;
                    _localPointerPositionLastFrame = localPointerPosition;
                    break;
            }
        }

        public void OnPointerUp(PointerEventData pointerEventData) {
            switch (_interactionMode) {
                case LevelSelectInteractionMode.Choosing:
                    // A tap on KingMe wins over a tile hit by the same press.
                    if (_tappingKingMe) {
                        this.Log("Found tapping king me, routing.");
                        _kingMe?.OnPointerUp(pointerEventData);
                    } else if (_levelProgress) {
                        var levelId = TryGetLevelId(_levelProgress);
                        if (!levelId.HasValue) {
                            this.LogWarn("Failed to retrieve LevelId for LevelProgress {0}.", _levelProgress);
                            break;
                        }
                        // A tap on a non-interactable tile is ignored before persistence is
                        // queried, but for a Foreshadowed one, which gets its feedback below.
                        if (!_levelProgress.Interactable && _levelProgress.Progression?.Availability != LevelAvailability.Foreshadowed) {
                            this.Log("Ignoring attempted press on Level {0}, current progress is {1}.", levelId, _levelProgress);
                            break;
                        }
                        if (!_persistence.LevelDao.TryGetLevel(levelId, out var level)) {
                            this.LogWarn("Failed to retrieve Level for LevelId {0}.", levelId);
                            break;
                        }
                        // A level with no stored progression is treated as locked and only logged.
                        if (!_persistence.ProgressionDao.TryGet(levelId.Value, out var progression) || progression == null) {
                            this.Log("No progression found for level {0}, assuming locked.", levelId);
                        } else if (progression.Availability != LevelAvailability.Solved && progression.Availability != LevelAvailability.Available) {
                            this.Log("Found invalid progression for level {0} ({1}), requires Solved or Available.", levelId, progression);
                            // Of the unplayable states, only Foreshadowed gets visible feedback on
                            // the tile.
                            if (progression.Availability == LevelAvailability.Foreshadowed) {
                                _levelProgress.OnInvalid();
                            }
                        } else {
                            this.Log("Loading level {0}.", levelId);
                            // A Solved level is opened with null moves, an Available one with its
                            // stored Moves.
                            _observer.SwitchToGame(
                                level,
                                progression.Availability == LevelAvailability.Solved ? null : progression.Moves
                            );
                        }
                    }
                    break;
                // Only horizontal swipes are finished here; a vertical drag has already moved the
                // grid and needs no release step.
                case LevelSelectInteractionMode.HorizontalSwiping:
                    _swipeControl.OnPointerUp(pointerEventData);
                    break;
            }
            // Every release, whatever the mode, ends the gesture.
            _interactionMode = LevelSelectInteractionMode.None;
            _localPointerPositionLastFrame = null;
            _levelProgress = null;
            _tappingKingMe = null;
        }

        private IEnumerator KingsNewCourt() {
            // The finally block clears the flag on every exit, including the early yield break.
            _ongoingKingMe = true;
            try {
                if (_kingMeState == null) {
                    this.LogWarn("{0} started but no valid KingMe AnimatorStateMachine set up.", nameof(KingsNewCourt));
                    yield break;
                }
                // Waits until animator layer 0 is in the state whose name matches the
                // FreshlyBeaten enum value.
                while (!_kingMeState.Animator.GetCurrentAnimatorStateInfo(0).IsName(nameof(EndGame.KingMe.KingState.FreshlyBeaten))) {
                    yield return null;
                }
                // The fraction of the current loop is normalizedTime % 1; for example 2.96 gives
                // 0.96, which ends the wait.
                while (_kingMeState.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1f < .95f) {
                    yield return null;
                }
                this.Log("KingMe animation is currently at {0:0.000}, finishing ongoing KingMe.", _kingMeState.Animator.GetCurrentAnimatorStateInfo(0).normalizedTime % 1f);
            } finally {
                _ongoingKingMe = false;
            }
        }

        private bool TryScrollToLatestUnlockedRow(int? rowOverride = null) {
            // Returning false lets LateUpdate retry; every other exit returns true, except when no
            // row is Available or Solved.
            if (_persistence is null || !_persistence.Enabled) {
                return false;
            }
            if (!rowOverride.HasValue) {
                if (TryGetLastVisibleRow(out var rowAvailibility)) {
                    // Takes the highest row whose availability (the smallest value among its
                    // levels) is Available or Solved.
                    var nextRow = rowAvailibility.OrderBy(rowAndAvailability => -1 * rowAndAvailability.Key)
                        .Where(rowAndAvailability => rowAndAvailability.Value == LevelAvailability.Available || rowAndAvailability.Value == LevelAvailability.Solved)
                        .Select(rowAndAvailability => (int?) rowAndAvailability.Key).FirstOrDefault();
                    if (!nextRow.HasValue) {
                        this.Log("No currently available or solved rows, no movement necessary.");
                        return false;
                    }
                    var previousUnlocked = _latestUnlockedRow;
                    _latestUnlockedRow = nextRow.Value;
                    // A row at or before the KingMe row moves down by one; row 3 with KingMe at
                    // row 4 becomes 4.
                    if (_latestUnlockedRow <= _kingMeRow && !(_kingMe is null) && _kingMeState != null) { // KingMe takes up a row of its own, shifting the rows around it by one.
                        this.Log("Adjusting latest unlocked row {0} to compensate for KingMe row {1}.", _latestUnlockedRow, _kingMeRow);
                        _latestUnlockedRow++;
                    }
                    // ScrollToRow offsets from the current position, so scrolling only on a change
                    // keeps repeated calls from moving the grid further each frame.
                    if (previousUnlocked != _latestUnlockedRow) {
                        ScrollToRow(_latestUnlockedRow);
                    }
                } else {
                    this.LogWarn("Failed to get visible rows, no scroll available.");
                }
            } else {
                this.Log("Scrolling to row {0} via override.", rowOverride);
                ScrollToRow(rowOverride.Value);
            }
            return true;
        }

        private void ScrollToRow(int rowNumber) {
            this.Log("Scrolling to row {0}.", rowNumber);
            // Does nothing when the visible content fits the view or no level is visible yet.
            if (!CanSwipeVertically()) {
                this.Log("Currently can't swipe vertically.");
                return;
            }
            if (!TryGetScrollableHeight(out var scrollObjectHeight)) {
                this.LogWarn("Expected to be able to retrieve scollable height while on drag and stuff is working as expected, but couldn't.");
                return;
            }
            var height = _transform.rect.height;
            var scrollObject = _levelSelectGrid.GetComponent<RectTransform>();
            var playroom = scrollObjectHeight - height;
            var minimumHeight = _transform.rect.height;
            var maximumHeight = _transform.rect.height + playroom;
            // The row number is added to the current y rather than set, then clamped like a drag;
            // y 6 with row 3 and range [6, 8] ends at 8.
            var deltaScreenPosition = rowNumber;
            var localPosition = (Vector2)scrollObject.localPosition;
            localPosition.y += deltaScreenPosition;
            localPosition.y = Math.Max(minimumHeight, localPosition.y);
            localPosition.y = Math.Min(maximumHeight, localPosition.y);
            scrollObject.localPosition = localPosition;
        }

        private bool UpdateLevelProgressAnimations() {
            // Nothing is refreshed until persistence and its progression store are available.
            if (!_persistence || _persistence?.ProgressionDao == null) {
                return false;
            }
            var updated = false;
            foreach (var levelAndSelector in _selectors) {
                var level = levelAndSelector.Key;
                // Tiles whose level has no stored progression keep their current value.
                if (!_persistence.ProgressionDao.TryGet(level, out var progression)) {
                    continue;
                }
                var selector = levelAndSelector.Value;
                var previousProgression = selector.Progression;
                selector.Progression = progression;
                // Once any tile's availability changes, the result stays true for the rest of the
                // loop.
                if (updated || previousProgression?.Availability != progression?.Availability) {
                    updated = true;
                }
            }
            return updated;
        }

        private void EnsureRowNumbersAreVisible() {
            if (!_observer || !_persistence) {
                return;
            }
            // Each labelled row takes the smallest availability among its levels; rows without a
            // label are skipped.
            if (TryGetLastVisibleRow(out var rowAvailibility)) {
                foreach (var rowAndAvailability in rowAvailibility) {
                    var row = rowAndAvailability.Key;
                    if (!_rowNumbers.TryGetValue(row, out var rowNumber)) {
                        continue;
                    }
                    rowNumber.Availability = rowAndAvailability.Value;
                }
            }
        }

        // ReSharper disable once SuggestBaseTypeForParameter
        private int? TryGetLevelId(LevelProgress levelProgress) =>
            _selectors
                .Where(levelAndSelector => ReferenceEquals(levelProgress, levelAndSelector.Value))
                .Select(a => a.Key)
                .FirstOrDefault();

        private bool TryUpdateInteractionToSwiping(PointerEventData pointerEventData) {
            // The axis is taken from the total movement since the press: vertical when |dy| >=
            // |dx| and vertical scrolling is possible, otherwise horizontal. A delta of (0.3, 0.1)
            // is horizontal; (0.1, 0.3) is vertical only if the content can scroll.
            bool DetermineHorizontalOrVertical() {
                if (!pointerEventData.TryGetWorldPoint(_transform, out var pointerWorldPosition) || !_initialPointerWorldPosition.HasValue) {
                    this.LogWarn("Failed to get pointerWorldPosition from {0}, failing out of swipe resolution.", pointerEventData);
                    _interactionMode = LevelSelectInteractionMode.None;
                    return false;
                }
                var delta = _initialPointerWorldPosition.Value - pointerWorldPosition;
                if (Math.Abs(delta.y) < Math.Abs(delta.x) || !CanSwipeVertically()) {
                    _interactionMode = LevelSelectInteractionMode.HorizontalSwiping;
                    return true;
                }
                _interactionMode = LevelSelectInteractionMode.VerticalSwiping;
                return true;
            }

            {
                // While the pointer stays inside the collider of the interactable tile it pressed,
                // no swipe starts, so small jitter still counts as a tap; a non-interactable tile
                // never holds the gesture.
                var levelProgress = _levelProgress;
                if (levelProgress) {
                    var screenPoint = pointerEventData.position;
                    if (RectTransformUtility.ScreenPointToWorldPointInRectangle((RectTransform) levelProgress.transform, screenPoint, pointerEventData.pressEventCamera, out var worldPoint)) {
                        if (levelProgress.Interactable && levelProgress.GetComponent<Collider2D>().OverlapPoint(worldPoint)) {
                            return false;
                        }
                    }
                }
            }
            return DetermineHorizontalOrVertical();
        }

        /// <summary>
        /// True when the visible content is at least as tall as the view, which allows a zero
        /// playroom; false when no level is visible yet.
        /// </summary>
        private bool CanSwipeVertically() {
            if (!TryGetScrollableHeight(out var scrollObjectHeight)) {
                this.LogWarn("Failed to retrieve scrollable height.");
                return false;
            }
            var height = _transform.rect.height;
            var playroom = scrollObjectHeight - height;
            this.Log("Horizontal playroom: [{0:0.00}], scrollable height: [{1:0.00}], view area height: [{2:0.00}].", playroom, scrollObjectHeight, height);
            return 0 <= playroom;
        }

        private bool TryGetScrollableHeight(out float scrollObjectHeight) {
            if (_selectors.Count == 0) {
                scrollObjectHeight = 0;
                return false;
            }
            // The highest level id that has progression other than Locked or None; int.MinValue
            // means no level is visible.
            var lastVisibleLevel = _selectors.Where(a => {
                if (a.Value.Progression == null) {
                    return false;
                }
                switch (a.Value.Progression.Availability) {
                    case LevelAvailability.Locked:
                    case LevelAvailability.None:
                        return false;
                }
                return true;
            }).Select(a => a.Key).DefaultIfEmpty(int.MinValue).Max();
            if (lastVisibleLevel == int.MinValue) {
                scrollObjectHeight = 0;
                return false;
            }
            var levels = OrderedLevels;
            // The position in id order decides how many rows are visible.
            var selectorOffsetFromLastLevel = levels.IndexOf(lastVisibleLevel);
            if (selectorOffsetFromLastLevel < 0) {
                this.LogWarn("Expected OrderedLevels [{0}] to contain last unlocked level {1}, but it didn't (index: {2}).", string.Join(",", levels), lastVisibleLevel, selectorOffsetFromLastLevel);
                scrollObjectHeight = 0;
                return false;
            }
            var scrollObject = _levelSelectGrid.GetComponent<RectTransform>();
            // Rows needed up to that level, plus one when KingMe's row falls within them; index 12
            // gives 3 rows, and with KingMe at row 2 it becomes 4.
            var height = selectorOffsetFromLastLevel / LevelsPerRow + 1;
            if (_kingMeRow <= height && _kingMeState != null) { // KingMe takes up a row of its own.
                height++;
            }
            // Capped at the grid's own height, which EnsureLevelProgressExists sets to the total
            // row count.
            scrollObjectHeight = Math.Min(height, scrollObject.rect.height);
            return true;
        }

        private void StartDrag(PointerEventData pointerEventData) {
            if (pointerEventData.TryGetLocalPoint(_transform, out var localPoint)) {
                _localPointerPositionLastFrame = localPoint;
            }
        }

        private void EnsureLevelProgressExists() {
            // && binds tighter than ||: it also returns early when a KingMe exists but is not
            // active and enabled.
            if (!_persistence || _persistence.LevelDao == null || !(_kingMe is null) && !_kingMe.isActiveAndEnabled) {
                return;
            }
            var currentLevels = new HashSet<int>(_selectors.Keys);
            var newLevels = _persistence.LevelDao.OrderedLevels;
            // Only a different set of ids triggers a rebuild; a reordering of the same ids does
            // not.
            if (currentLevels.SetEquals(newLevels)) {
                return;
            }
            this.Log("Mismatch between {0} current levels and {1} new levels, spawning / adjusting progress.", currentLevels.Count, newLevels.Count);
            var previousLevels = currentLevels.OrderBy(a => a).ToList();
            var scrollObject = _levelSelectGrid.GetComponent<RectTransform>();
            // Height in rows, with one extra for KingMe; 23 levels give 5 rows, 6 with KingMe.
            var height = (int) Math.Ceiling(newLevels.Count / (double) LevelsPerRow);
            if (!(_kingMe is null) && _kingMeState != null) { // KingMe takes up a row of its own.
                height++;
            }
            scrollObject.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            // Starts at -1 so the first level, column 0, increments it to row 0.
            var row = -1;
            for (var index = 0; index < newLevels.Count; index++) {
                var level = newLevels[index];
                var column = index % LevelsPerRow;
                if (column == 0) {
                    row++;
                    // Levels never share the KingMe row: with KingMe at row 2, indices 10 to 14 go
                    // to row 3.
                    if (row == _kingMeRow) {
                        this.LogWarn("Found level index {0}, id {1} that is on KingMe row {2} for KingMe level target {3}. Increasing row to compensate.", index, level, _kingMeRow, _kingMe?.LevelsToKing);
                        row++;
                    }
                    if (!_rowNumbers.TryGetValue(row, out var currentRow)) {
                        var rowObject = Instantiate(RowNumber);
                        rowObject.name = $"Row {row}";
                        var rowTransform = rowObject.transform;
                        rowTransform.SetParent(scrollObject, false);
                        // The label sits at column -1 with a small x offset, then gets the same
                        // 180 degree turn and a negative x scale.
                        rowTransform.localPosition = new Location(-1, row) + new Vector2(.125f, 0);
                        rowTransform.Rotate(Vector3.forward * 180);
                        rowTransform.localScale = new Vector2(-.5f, .5f);
                        var rowNumber = rowObject.GetComponent<RowNumber>();
                        _rowNumbers[row] = rowNumber;
                        currentRow = rowNumber;
                    }
                    // Labels stay consecutive around KingMe: with KingMe at row 2, rows 0, 1 and 3
                    // show 1, 2 and 3.
                    currentRow.Row = _kingMeRow <= row ? row : row + 1; // Keeps row numbers from colliding with the KingMe row.
                }
                var location = new Location(column, row);
                // An existing tile is only moved when its index in the sorted old ids differs from
                // its index in the new list; the move is applied to its container.
                if (_selectors.TryGetValue(level, out var selector)) {
                    if (previousLevels.IndexOf(level) != newLevels.IndexOf(level)) {
                        this.Log("Found mismatched order for level {0} during spawn - updating to {1}.", level, location);
                        selector.transform.parent.localPosition = location;
                    }
                    continue;
                }
                var name = $"{level} Progression";
                this.Log("Spawning {0} at {1}.", name, location);
                // Each tile sits inside a 1 by 1 container placed at the grid location; moving or
                // removing a tile acts on that container.
                var levelContainer = new GameObject(name, typeof(RectTransform));
                var containerTransform = levelContainer.GetComponent<RectTransform>();
                containerTransform.SetParent(scrollObject, false);
                containerTransform.sizeDelta = new Vector2(1, 1);
                containerTransform.localScale = new Vector3(1f, 1f, 1f);
                containerTransform.localPosition = location;
                var levelObj = Instantiate(Progress);
                levelObj.name = name;
                var levelProgress = levelObj.GetComponent<LevelProgress>();
                levelProgress.LevelId = level;
                var selectorTransform = levelObj.GetComponent<RectTransform>();
                selectorTransform.SetParent(containerTransform, false);
                selectorTransform.localRotation = Quaternion.Euler(new Vector3(0, 180, 180));
                selectorTransform.sizeDelta = new Vector2(1, 1);
                selectorTransform.localScale = new Vector3(1f, 1f, 1f);
                selectorTransform.localPosition = new Vector2(0, 0);
                // Registering the tile makes the next frame's set comparison match, so it is not
                // spawned again.
                _selectors[level] = levelProgress;
            }
            // Levels that no longer exist are destroyed along with their container, and then
            // removed from the map.
            foreach (var item in previousLevels) {
                if (newLevels.Contains(item)) {
                    continue;
                }
                // The unary ! also catches tiles whose objects Unity has already destroyed.
                if (!_selectors.TryGetValue(item, out var existing) || !existing) {
                    this.LogWarn("Failed to find previously existing level {0}.", item);
                    continue;
                }
                this.Log("Destroying outdated progression for {0}.", item);
                Destroy(existing.transform.parent.gameObject);
                _selectors.Remove(item);
            }
        }

        private LevelProgress TryGetLevelProgress(PointerEventData pointerEventData) {
            // No hit test without a recorded press position.
            if (_initialPointerWorldPosition == null) {
                return null;
            }
            if (!pointerEventData.TryGetWorldPoint(_transform, out var currentWorldPosition)) {
                return null;
            }
            // The first tile whose Collider2D contains the point, or null if none does.
            return _selectors.Values
                .Where(selector => {
                    var selectorCollider = selector.GetComponent<Collider2D>();
                    return selectorCollider && selectorCollider.OverlapPoint(currentWorldPosition);
                })
                .FirstOrDefault();
        }

        private KingMe TryGetKingMe(PointerEventData pointerEventData) {
            if (_initialPointerWorldPosition == null) {
                return null;
            }
            if (!pointerEventData.TryGetWorldPoint(_transform, out var currentWorldPosition)) {
                return null;
            }
            // KingMe counts as tapped only when it has a Collider2D containing the point.
            if (_kingMe?.GetComponent<Collider2D>()?.OverlapPoint(currentWorldPosition) != true) {
                return null;
            }
            return _kingMe;
        }

        public bool TryGetLastVisibleRow(out Dictionary<int, LevelAvailability> rowAvailibility) {
            if (!_persistence || _persistence.LevelDao == null) {
                rowAvailibility = null;
                return false;
            }
            // Levels without an id are dropped, and progressions for unknown levels are ignored
            // below.
            var levels = _persistence.LevelDao.GetAll().Where(level => level.Id.HasValue).ToDictionary(level => level.Id.Value, a => a);
            var orderedLevels = OrderedLevels;
            var visibleRowToOrderedAvailabilities = new Dictionary<int, List<LevelAvailability>>(levels.Count / LevelsPerRow);
            foreach (var idAndProgression in _persistence.ProgressionDao.GetAll().Where(idAndProgression => levels.ContainsKey(idAndProgression.Key))) {
                var level = idAndProgression.Key;
                // Levels that have no tile yet are skipped.
                var levelOffsetFromStart = orderedLevels.IndexOf(level);
                if (levelOffsetFromStart < 0) {
                    continue;
                }
                // Row follows the same layout as the grid: index 12 is row 2, and with KingMe at
                // row 2 it becomes row 3.
                var row = levelOffsetFromStart / LevelsPerRow;
                if (_kingMeRow <= row) { // KingMe takes up a row of its own.
                    row++;
                }
                visibleRowToOrderedAvailabilities.GetOrAdd(row, () => new List<LevelAvailability>()).Add(idAndProgression.Value.Availability);
            }
            // A row reports the smallest availability value among its levels with progression;
            // rows with none are absent, and an empty result still returns true.
            rowAvailibility = visibleRowToOrderedAvailabilities.ToDictionary(rowAndAvailability => rowAndAvailability.Key, rowAndAvailability => rowAndAvailability.Value.Min());
            return true;
        }
    }
}

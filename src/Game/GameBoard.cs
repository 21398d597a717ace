/*
 * Holds the live state of one level. It keeps a Button for each occupied Location in a forward
 * dictionary and its reverse, along with the list of moves made. LoadLevel and Restart rebuild
 * every button from the Level and clear the moves. The copy constructor instead copies the buttons
 * and keeps the history. MakeMove only appends a move and changes no button, whereas Undo writes
 * each changed button's Before state back and drops the move. Neighbour lookups see only buttons
 * that are not removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Game
{
    [DataContract, Serializable]
    public sealed class GameBoard
    {
        /// <summary>
        /// Holds every button placed by the last load, including removed ones. Removal is a state
        /// flag, and only Unload or a reload drops entries.
        /// </summary>
        private Dictionary<Location, Button> _boardState;
        /// <summary>
        /// The reverse of _boardState, always rebuilt together with it. TryGetLocation and
        /// TryGetLocationNoFilter use it for button-to-location lookups.
        /// </summary>
        private Dictionary<Button, Location> _locationsByButton;
        private readonly List<Move> _moves;

        #region Properties

        public Level Level { get; private set; }

        #endregion

        #region Construction

        /// <summary>
        /// With a null level the board stays empty, because LoadLevel returns early.
        /// </summary>
        public GameBoard(Level level = null)
        {
            _boardState = new Dictionary<Location, Button>();
            _locationsByButton = new Dictionary<Button, Location>();
            _moves = new List<Move>();
            Level = level;

            LoadLevel(level);
        }

        public GameBoard(GameBoard copy)
        {
            if (copy == null) {
                throw new ArgumentNullException(nameof(copy));
            }

            _boardState = new Dictionary<Location, Button>(copy._boardState.Count);

            foreach (var keyValue in copy._boardState) {
                // Each button is copied through Copy(this), which passes the new board rather than
                // the source.
                _boardState[keyValue.Key] = keyValue.Value.Copy(this);
            }

            // The reverse map is built from the copies, so its keys are the new Button objects,
            // not the source board's.
            _locationsByButton = _boardState.Reverse();

            Level = copy.Level;
            // The list is new, but the Move objects in it are shared with the source board.
            _moves = new List<Move>(copy._moves);
        }

        #endregion

        #region Other Properties

        public Dictionary<Location, ButtonState> BoardState
        {
            get
            {
                // Builds a new dictionary on each read, so changing it does not change the board.
                var stateDictionary = new Dictionary<Location, ButtonState>(_boardState.Count);

                foreach (var keyValue in _boardState) {
                    stateDictionary[keyValue.Key] = keyValue.Value.State;
                }

                return stateDictionary;
            }
        }

        public int MovesMade
        {
            get { return _moves.Count; }
        }

        public bool Solved
        {
            get { return SolvedNoMovesCheck && !(0 > MovesLeft); }
        }

        /// <summary>
        /// Checks if the board is solved, but doesn't take into account if we are actually out of moves.
        /// </summary>
        public bool SolvedNoMovesCheck
        {
            // All over an empty board returns true, so a board with no buttons counts as solved.
            get { return _boardState.Values.All(button => button.Removed); }
        }

        public List<Move> Moves
        {
            // Returns a copy, so editing the returned list leaves the history unchanged.
            get { return _moves.ToList(); }
        }

        public int MovesLeft
        {
            get
            {
                // E.g. MaxMovesToWin 5 after 7 moves gives 0, not -2, and with no level loaded it
                // is 0.
                return Level == null
                    ? 0
                    : Math.Max(0, Level.MaxMovesToWin - MovesMade);
            }
        }

        public Move LastMove
        {
            // Null when no move has been made.
            get { return _moves.Count <= 0 ? null : _moves[_moves.Count - 1]; }
        }

        public bool CanMakeMove
        {
            // False when no level is loaded, because MovesLeft is then 0.
            get { return 0 < MovesLeft; }
        }

        #endregion

        #region Undo

        /// <summary>
        /// Reverts only the last move and returns it. Throws ArgumentException when the history is
        /// empty.
        /// </summary>
        public Move Undo()
        {
            if (_moves.Count <= 0) {
                throw new ArgumentException($"Cannot undo, moves is currently {_moves.Count}.");
            }

            var last = _moves.Count - 1;
            var move = _moves[last];

            foreach (var change in move.Changes) {
                var before = change.Value.Before;
                // A change whose key is not on the board makes the indexer throw
                // KeyNotFoundException before the move is removed.
                _boardState[change.Key].State = before;
            }

            _moves.RemoveAt(last);
            return move;
        }

        #endregion

        #region Moves

        /// <summary>
        /// Appends to the history only. CanMakeMove is not checked, so moves past the limit are
        /// still recorded.
        /// </summary>
        public void MakeMove(Move move)
        {
            if (move == null) {
                throw new ArgumentNullException(nameof(move));
            }

            _moves.Add(move);
        }

        #endregion

        #region Reset / Restart / Reinitialize

        /// <summary>
        /// With no level loaded, LoadLevel returns at once and the buttons stay as they are, though
        /// the moves are still cleared.
        /// </summary>
        public void Restart()
        {
            _moves.Clear();
            LoadLevel(Level);
        }

        #endregion
        
        #region Board operations

        public List<Button> RemainingButtons()
        {
            return _boardState.Values.Where(button => !button.Removed).ToList();
        }

        /// <summary>
        /// Lazy, unlike RemainingButtons: the filter runs when the result is enumerated, so it
        /// reflects the board at that moment.
        /// </summary>
        public IEnumerable<Button> RemainingButtonsEnumerable()
        {
            return _boardState.Values.Where(button => !button.Removed);
        }

        #endregion
        
        #region Get methods

        public bool TryGetButton(Location location, out Button button)
        {
            return _boardState.TryGetValue(location, out button);
        }

        /// <summary>
        /// A removed button gives false and Location.Invalid even though it is still in the map.
        /// TryGetLocationNoFilter returns its location anyway.
        /// </summary>
        public bool TryGetLocation(Button button, out Location location)
        {
            // We are not allowed to get removed buttons.
            if (button.Removed) {
                location = Location.Invalid;
                return false;
            }

            var found = _locationsByButton.TryGetValue(button, out location);
            if (!found) {
                location = Location.Invalid;
            }

            return found;
        }

        public bool TryGetLocationNoFilter(Button button, out Location location)
        {
            var found = _locationsByButton.TryGetValue(button, out location);
            if (!found) {
                location = Location.Invalid;
            }

            return found;
        }

        /// <summary>
        /// The strict variants look exactly one cell away, while the others scan along the
        /// direction past empty and removed cells.
        /// </summary>
        public bool TryGetStrictNeighbor(Button button, out Button neighbor)
        {
            return TryGetStrictNeighbor(button, button.Direction, out neighbor);
        }

        public bool TryGetNeighbor(Button button, out Button neighbor)
        {
            return TryGetNeighbor(button, button.Direction, out neighbor);
        }

        public bool TryGetStrictNeighbor(Button button, Direction direction, out Button neighbor)
        {
            if (!TryGetLocation(button, out var location)) {
                neighbor = null;
                return false;
            }

            return TryGetStrictNeighbor(location, direction, out neighbor);
        }

        public bool TryGetNeighbor(Button button, Direction direction, out Button neighbor)
        {
            if (!TryGetLocation(button, out var location)) {
                neighbor = null;
                return false;
            }

            return TryGetNeighbor(location, direction, out neighbor);
        }

        /// <summary>
        /// Tries to get a single in direction, one button away.  Only returns true if the neighbor exists, and isn't removed.
        /// </summary>
        public bool TryGetStrictNeighbor(Location location, Direction direction, out Button neighbor)
        {
            if (direction == Direction.None) {
                neighbor = null;
                return false;
            }

            location += direction;

            // An existing but removed button still gives false, with neighbor left set to that
            // removed button.
            return _boardState.TryGetValue(location, out neighbor) && !neighbor.State.Removed;
        }

        /// <summary>
        /// Gets the next button in the path.  Only returns true if a button is found, and is not removed.
        /// </summary>
        public bool TryGetNeighbor(Location location, Direction direction, out Button neighbor)
        {
            // Scanning needs the Level for bounds, so with no level loaded nothing is found.
            if (Level == null || direction == Direction.None) {
                neighbor = null;
                return false;
            }

            // Bounds are checked before each step, so the walk can take one step past the edge
            // before the next check ends the loop.
            while (Level.InBounds(ref location)) {
                location += direction;

                if (_boardState.TryGetValue(location, out neighbor) && !neighbor.State.Removed) {
                    return true;
                }
            }

            // On failure neighbor is null, unlike the strict lookup, which can leave a removed
            // button in it.
            neighbor = null;
            return false;
        }

        #endregion
        
        #region Public Methods
        
        /// <summary>
        /// Clears Level too, so a later Restart does nothing until LoadLevel is called again.
        /// </summary>
        public void Unload()
        {
            _moves.Clear();
            Level = null;
            _boardState.Clear();
            _locationsByButton.Clear();
        }

        public void LoadLevel(Level level)
        {
            if (level == null) {
                return;
            }

            _moves.Clear();
            Level = level;
            // Both dictionaries are filled before PlaceOnBoard runs, so any lookup made on this
            // board during placement sees every button.
            FillBoardStateFromLevel(level);
            InitializeBoard();
        }

        #endregion
        
        #region Board filling methods

        private void InitializeBoard()
        {
            foreach (var button in _boardState.Values) {
                button.PlaceOnBoard();
            }
        }
        
        private void FillBoardStateFromLevel(Level level)
        {
            // New dictionaries replace the old ones, so buttons from an earlier load are dropped
            // rather than merged.
            _boardState = new Dictionary<Location, Button>(level.Board.Count);
            _locationsByButton = new Dictionary<Button, Location>(level.Board.Count);

            foreach (var keyValue in level.Board) {
                var location = keyValue.Key;
                var button = keyValue.Value;

                // A level button with no direction gets Direction.None, for which every neighbour
                // lookup returns false.
                var direction = button.Direction ?? Direction.None;
                var mappedButton = Map(button.Type, direction);

                _boardState[location] = mappedButton;
                _locationsByButton[mappedButton] = location;
            }
        }

        private Button Map(ButtonType buttonType, Direction direction)
        {
            // Every button starts from a fresh state: type and direction come from the level, the
            // number is 0 and all five flags are false.
            var buttonState = new ButtonState(buttonType, direction, 0, false, false, false, false, false);
            return new Button(this, buttonState);
        }

        #endregion
    }
}

using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Models;

namespace Assets.Scripts.Game
{
    /// <summary>
    /// A live button on a GameBoard. It never moves; its State is replaced by each move that
    /// changes it. Equality is identity, since buttons are dictionary keys while their state
    /// changes.
    /// <para>The rules: a tap removes First (only before any move), Last (only when it is the last
    /// button left), Inside (with four neighbours), NearNothing (with none), Solid, Follow,
    /// Twice_Second and Next; Twice_First turns into Twice_Second; Destroy removes itself and the
    /// button it faces. A tapped Next makes the button it faces MustUse; a Follow waits until the
    /// first button in its line has made a move, and is then MustUse. While any button is MustUse
    /// no other can start a move. A drag takes Half onto Empty (a Half) or onto Half (a Solid),
    /// Solid onto Empty (a Solid), Key onto Lock (both go), Erase onto any button (both go) and
    /// Swap onto any button (the types change places and the Swap ends removed). A Disable blocks
    /// the first button in its line. Disable, Lock and Empty never start a move.</para>
    /// </summary>
    public sealed class Button
    {
        public Button(GameBoard gameBoard, ButtonState state)
        {
            GameBoard = gameBoard;
            State = state;
        }

        public GameBoard GameBoard { get; }

        public ButtonState State { get; set; }

        public ButtonType Type => State.Type;

        public Direction Direction => State.Direction;

        public bool Removed => State.Removed;

        public bool MustUse => State.MustUse;

        /// <summary>The number of Disables whose line stops at this button.</summary>
        public int DisableCount => GameBoard.RemainingButtonsEnumerable()
            .Count(button => button.Type == ButtonType.Disable && Faces(button));

        public bool PreventedByDisable => 0 < DisableCount;

        /// <summary>A Follow whose button has not made its move yet.</summary>
        public bool PreventedByFollow => Type == ButtonType.Follow && !MustUse && TryGetRelevantNeighbor(out _);

        /// <summary>Another button is MustUse, so the next move has to start there.</summary>
        public bool PreventedByNext => GameBoard.RemainingButtonsEnumerable()
            .Any(button => button.MustUse && !ReferenceEquals(button, this));

        /// <summary>Can be the target of a drag, or be destroyed.</summary>
        public bool Interactable => !Removed && !PreventedByDisable;

        /// <summary>Can start a move now.</summary>
        public bool Useable => Interactable && !PreventedByFollow && !PreventedByNext && GameBoard.CanMakeMove;

        public bool CanDrag
        {
            get
            {
                switch (Type) {
                    case ButtonType.Half:
                    case ButtonType.Solid:
                    case ButtonType.Key:
                    case ButtonType.Erase:
                    case ButtonType.Swap:
                        return Useable;
                    default:
                        return false;
                }
            }
        }

        public bool CanTap
        {
            get
            {
                if (!Useable) {
                    return false;
                }

                switch (Type) {
                    case ButtonType.First:
                        return GameBoard.MovesMade == 0;
                    case ButtonType.Last:
                        return GameBoard.RemainingButtonsEnumerable().All(button => ReferenceEquals(button, this));
                    case ButtonType.Inside:
                        return StrictNeighborCount == 4;
                    case ButtonType.NearNothing:
                        return StrictNeighborCount == 0;
                    case ButtonType.Destroy:
                        return TryGetRelevantNeighbor(out var target) && target.Interactable;
                    case ButtonType.Next:
                        return TryGetRelevantNeighbor(out _);
                    case ButtonType.Solid:
                    case ButtonType.Follow:
                    case ButtonType.Twice_First:
                    case ButtonType.Twice_Second:
                        return true;
                    default:
                        return false;
                }
            }
        }

        /// <summary>A tap now would take this button off the board.</summary>
        public bool Removeable => CanTap && Type != ButtonType.Twice_First;

        private int StrictNeighborCount => new[] { Direction.Up, Direction.Right, Direction.Down, Direction.Left }
            .Count(direction => GameBoard.TryGetStrictNeighbor(this, direction, out _));

        /// <summary>
        /// The button this one acts on: the one right beside it for Destroy and Next, the first in
        /// its line for Disable and Follow. Removed buttons are never found.
        /// </summary>
        public bool TryGetRelevantNeighbor(out Button neighbor)
        {
            switch (Type) {
                case ButtonType.Destroy:
                case ButtonType.Next:
                    return GameBoard.TryGetStrictNeighbor(this, out neighbor);
                case ButtonType.Disable:
                case ButtonType.Follow:
                    return GameBoard.TryGetNeighbor(this, out neighbor);
                default:
                    neighbor = null;
                    return false;
            }
        }

        private bool Faces(Button other)
        {
            return other.TryGetRelevantNeighbor(out var neighbor) && ReferenceEquals(neighbor, this);
        }

        public bool CanInteractWith(Button target)
        {
            if (target == null || ReferenceEquals(target, this) || !CanDrag || !target.Interactable) {
                return false;
            }

            switch (Type) {
                case ButtonType.Half:
                    return target.Type == ButtonType.Empty || target.Type == ButtonType.Half;
                case ButtonType.Solid:
                    return target.Type == ButtonType.Empty;
                case ButtonType.Key:
                    return target.Type == ButtonType.Lock;
                case ButtonType.Erase:
                case ButtonType.Swap:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Drags this button onto the target and changes the board. Check CanInteractWith first.
        /// </summary>
        public Move InteractWith(Button target)
        {
            var source = State;
            var before = GameBoard.BoardState;
            var followers = Followers();
            GameBoard.TryGetLocation(this, out var location);
            GameBoard.TryGetLocation(target, out var targetLocation);
            var targetState = target.State;

            switch (Type) {
                case ButtonType.Half:
                    target.State = Changed(targetState, targetState.Type == ButtonType.Half ? ButtonType.Solid : ButtonType.Half, targetState.Direction, false, targeted: true);
                    State = Changed(source, source.Type, source.Direction, true, dragged: true);
                    break;
                case ButtonType.Solid:
                    target.State = Changed(targetState, ButtonType.Solid, targetState.Direction, false, targeted: true);
                    State = Changed(source, source.Type, source.Direction, true, dragged: true);
                    break;
                case ButtonType.Swap:
                    // Buttons never move, so the two states change places and the Swap ends on
                    // the target's cell, removed.
                    State = Changed(targetState, targetState.Type, targetState.Direction, false, dragged: true);
                    target.State = Changed(source, source.Type, source.Direction, true, targeted: true);
                    break;
                default:
                    target.State = Changed(targetState, targetState.Type, targetState.Direction, true, targeted: true);
                    State = Changed(source, source.Type, source.Direction, true, dragged: true);
                    break;
            }

            Follow(followers);
            return Move.FromStateDiff(source, before, GameBoard.BoardState, location, targetLocation);
        }

        /// <summary>
        /// Taps this button and changes the board. Check CanTap first.
        /// </summary>
        public Move Tap()
        {
            var source = State;
            var before = GameBoard.BoardState;
            var followers = Followers();
            GameBoard.TryGetLocation(this, out var location);
            TryGetRelevantNeighbor(out var neighbor);

            switch (Type) {
                case ButtonType.Twice_First:
                    State = Changed(source, ButtonType.Twice_Second, source.Direction, false, tapped: true);
                    break;
                case ButtonType.Destroy:
                    State = Changed(source, source.Type, source.Direction, true, tapped: true);
                    neighbor.State = Changed(neighbor.State, neighbor.Type, neighbor.Direction, true, targeted: true);
                    break;
                case ButtonType.Next:
                    State = Changed(source, source.Type, source.Direction, true, tapped: true);
                    neighbor.State = Changed(neighbor.State, neighbor.Type, neighbor.Direction, false, true);
                    break;
                default:
                    State = Changed(source, source.Type, source.Direction, true, tapped: true);
                    break;
            }

            Follow(followers);
            return Move.FromStateDiff(source, before, GameBoard.BoardState, location);
        }

        /// <summary>The Follows waiting for this button's move.</summary>
        private List<Button> Followers()
        {
            return GameBoard.RemainingButtonsEnumerable()
                .Where(button => button.Type == ButtonType.Follow && Faces(button))
                .ToList();
        }

        /// <summary>Once this button has moved, the Follows that waited for it are MustUse.</summary>
        private static void Follow(List<Button> followers)
        {
            foreach (var follower in followers.Where(button => !button.Removed)) {
                follower.State = Changed(follower.State, follower.Type, follower.Direction, false, true);
            }
        }

        private static ButtonState Changed(ButtonState state, ButtonType type, Direction direction, bool removed,
            bool mustUse = false, bool tapped = false, bool dragged = false, bool targeted = false)
        {
            return new ButtonState(type, direction, state.Number, removed, mustUse, tapped, dragged, targeted);
        }

        public Button Copy(GameBoard gameBoard)
        {
            return new Button(gameBoard, State);
        }

        /// <summary>
        /// Called once the whole board is built. Everything that depends on the neighbours is
        /// looked up when it is read, so there is nothing to set up.
        /// </summary>
        public void PlaceOnBoard()
        {
        }
    }
}

/*
 * Checks the button rules on small hand-built boards, with no engine running. Board builds a
 * GameBoard from tuples. At reads the live button at a location, and Tap and Drag build a move
 * from that button and apply it with MakeMove. Each test plays a fixed sequence and checks CanTap,
 * CanDrag, MustUse, removal, type changes, Solved and MovesLeft between steps. The order of the
 * steps is part of what is tested.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Game;
using Assets.Scripts.Models;
using Xunit;
using Button = Assets.Scripts.Game.Button;

namespace Scripts.Tests
{
    public class GameRulesTests
    {
        /// <summary>A 5×8 board from (x, y, type[, direction]) entries.</summary>
        internal static GameBoard Board(int maxMoves, params (int x, int y, ButtonType type, Direction direction)[] buttons)
        {
            // Direction.None is mapped to null, so those buttons match ones built without a
            // direction.
            var board = buttons.ToDictionary(b => new Location(b.x, b.y),
                b => new Assets.Scripts.Models.Button(b.type, b.direction == Direction.None ? null : b.direction));
            return new GameBoard(new Level(1, "test", 8, 5, maxMoves, board));
        }

        private static Button At(GameBoard board, int x, int y)
        {
            // The result of the lookup is ignored; callers only pass locations they placed on the
            // board.
            board.TryGetButton(new Location(x, y), out var button);
            return button;
        }

        private static Move Tap(GameBoard board, int x, int y)
        {
            // Tap only builds the move; MakeMove applies it to the board, and the applied move is
            // returned for inspection.
            var move = At(board, x, y).Tap();
            board.MakeMove(move);
            return move;
        }

        private static void Drag(GameBoard board, int x1, int y1, int x2, int y2)
        {
            board.MakeMove(At(board, x1, y1).InteractWith(At(board, x2, y2)));
        }

        [Fact]
        public void FirstOnlyAtTheStartAndLastOnlyAtTheEnd()
        {
            // First at (0,0), Last at (2,0) and a plain Solid at (4,0).
            var board = Board(5, (0, 0, ButtonType.First, Direction.None), (2, 0, ButtonType.Last, Direction.None),
                (4, 0, ButtonType.Solid, Direction.None));

            // Last cannot be played while other buttons remain.
            Assert.False(At(board, 2, 0).CanTap);
            var move = Tap(board, 4, 0);
            // A tap has no interacted location, and its Source is the very object recorded as the
            // Before state of its own change.
            Assert.Null(move.InteractedLocation);
            Assert.Same(move.Source, move.Changes[new Location(4, 0)].Before);
            // Once another button has moved first, First can no longer be tapped.
            Assert.False(At(board, 0, 0).CanTap);

            // Undo returns to the start so First can open. Solid follows, and Last becomes
            // tappable only when it is the only button left; playing it solves the board.
            board.Undo();
            Tap(board, 0, 0);
            Tap(board, 4, 0);
            Assert.True(At(board, 2, 0).CanTap);
            Tap(board, 2, 0);
            Assert.True(board.Solved);
        }

        [Fact]
        public void TwiceTakesTwoTaps()
        {
            var board = Board(5, (0, 0, ButtonType.Twice_First, Direction.None));
            Tap(board, 0, 0);
            // The first tap turns Twice_First into Twice_Second, which is still on the board, so
            // the level is not solved.
            Assert.Equal(ButtonType.Twice_Second, At(board, 0, 0).Type);
            Assert.False(board.Solved);
            Tap(board, 0, 0);
            Assert.True(board.Solved);
        }

        [Fact]
        public void NextAndFollowHandOnTheNextMove()
        {
            // Next at (0,0) faces Up toward the Solid at (0,1). Follow at (4,0) faces Up along its
            // column toward the Solid at (4,5). The Solid at (2,7) faces neither.
            var board = Board(5, (0, 0, ButtonType.Next, Direction.Up), (0, 1, ButtonType.Solid, Direction.None),
                (4, 0, ButtonType.Follow, Direction.Up), (4, 5, ButtonType.Solid, Direction.None),
                (2, 7, ButtonType.Solid, Direction.None));

            Tap(board, 0, 0);
            // After Next, the button it faces becomes the only legal move, and any other button
            // reports that Next prevents it.
            Assert.True(At(board, 0, 1).MustUse);
            Assert.True(At(board, 2, 7).PreventedByNext);
            Assert.False(At(board, 2, 7).CanTap);
            Tap(board, 0, 1);
            // Follow is blocked until the button it faces has just been played.
            Assert.True(At(board, 4, 0).PreventedByFollow);
            Assert.False(At(board, 4, 0).CanTap);
            Tap(board, 4, 5);
            // Once (4,5) has been played, Follow must be used next, and the other buttons stay
            // blocked.
            Assert.True(At(board, 4, 0).MustUse);
            Assert.False(At(board, 2, 7).CanTap);
            Tap(board, 4, 0);
            Tap(board, 2, 7);
            Assert.True(board.Solved);
        }

        [Fact]
        public void InsideNeedsFourNeighboursAndNearNothingNone()
        {
            // Inside at (2,2) has Solids on three sides and a NearNothing on the fourth, so all
            // four neighbours are filled. The second NearNothing at (4,7) has no neighbours at
            // all.
            var board = Board(9, (2, 2, ButtonType.Inside, Direction.None), (2, 3, ButtonType.Solid, Direction.None),
                (3, 2, ButtonType.Solid, Direction.None), (2, 1, ButtonType.Solid, Direction.None),
                (1, 2, ButtonType.NearNothing, Direction.None), (4, 7, ButtonType.NearNothing, Direction.None));

            Assert.True(At(board, 2, 2).CanTap);
            // The NearNothing at (1,2) touches Inside and cannot be tapped; the one at (4,7)
            // stands alone and can be.
            Assert.False(At(board, 1, 2).CanTap);
            Assert.True(At(board, 4, 7).CanTap);
            Tap(board, 2, 3);
            // Tapping (2,3) takes away one of Inside's four neighbours, so Inside can no longer be
            // tapped.
            Assert.False(At(board, 2, 2).CanTap);
        }

        [Fact]
        public void HalfAndSolidFillEmptyAndHalf()
        {
            // Row 0 holds Half, Empty, Half, Solid, Empty.
            var board = Board(9, (0, 0, ButtonType.Half, Direction.None), (1, 0, ButtonType.Empty, Direction.None),
                (2, 0, ButtonType.Half, Direction.None), (3, 0, ButtonType.Solid, Direction.None),
                (4, 0, ButtonType.Empty, Direction.None));

            // A Half cannot be tapped on its own, and a Solid cannot be dragged onto a Half.
            Assert.False(At(board, 0, 0).CanTap);
            Assert.False(At(board, 3, 0).CanInteractWith(At(board, 2, 0)));
            // A Half dragged onto an Empty turns that cell into a Half and removes the source.
            Drag(board, 0, 0, 1, 0);
            Assert.Equal(ButtonType.Half, At(board, 1, 0).Type);
            Assert.True(At(board, 0, 0).Removed);
            // A second Half dragged onto that Half makes it Solid.
            Drag(board, 2, 0, 1, 0);
            Assert.Equal(ButtonType.Solid, At(board, 1, 0).Type);
            // A Solid dragged onto an Empty fills it with Solid.
            Drag(board, 3, 0, 4, 0);
            Assert.Equal(ButtonType.Solid, At(board, 4, 0).Type);
            // The two Solids are tapped, which takes five moves in all, within the limit of 9, and
            // the board is solved.
            Tap(board, 1, 0);
            Tap(board, 4, 0);
            Assert.True(board.Solved);
        }

        [Fact]
        public void KeyOpensLockAndEraseTakesAnything()
        {
            // Key (0,0), Lock (1,0), Erase (0,1), Last (1,1) and a second Key at (2,2).
            var board = Board(9, (0, 0, ButtonType.Key, Direction.None), (1, 0, ButtonType.Lock, Direction.None),
                (0, 1, ButtonType.Erase, Direction.None), (1, 1, ButtonType.Last, Direction.None),
                (2, 2, ButtonType.Key, Direction.None));

            // A Key cannot be used on another Key, and a Lock cannot be dragged.
            Assert.False(At(board, 0, 0).CanInteractWith(At(board, 2, 2)));
            Assert.False(At(board, 1, 0).CanDrag);
            // A Key dragged onto a Lock removes both.
            Drag(board, 0, 0, 1, 0);
            Assert.True(At(board, 0, 0).Removed && At(board, 1, 0).Removed);
            // Erase dragged onto the spare Key removes both, so Erase takes a button that is
            // neither Lock nor Key.
            Drag(board, 0, 1, 2, 2);
            Assert.True(At(board, 0, 1).Removed && At(board, 2, 2).Removed);
        }

        [Fact]
        public void DestroyTakesTheButtonItFacesAndSwapExchanges()
        {
            // The Destroy at (0,0) faces Right toward the Lock at (1,0). The Destroy at (0,7)
            // faces Up from the top row of eight, so there is nothing for it to take and it cannot
            // be tapped.
            var board = Board(9, (0, 0, ButtonType.Destroy, Direction.Right), (1, 0, ButtonType.Lock, Direction.None),
                (3, 3, ButtonType.Swap, Direction.None), (4, 4, ButtonType.Twice_First, Direction.None),
                (0, 7, ButtonType.Destroy, Direction.Up));

            Assert.False(At(board, 0, 7).CanTap);
            var move = Tap(board, 0, 0);
            // A Destroy tap records two changes: the Destroy itself and the Lock it takes.
            Assert.Equal(2, move.Changes.Count);
            Assert.True(At(board, 1, 0).Removed);

            // Swap dragged onto Twice_First exchanges their types: (3,3) now holds Twice_First and
            // stays on the board, while (4,4) holds Swap and is removed.
            Drag(board, 3, 3, 4, 4);
            Assert.Equal(ButtonType.Twice_First, At(board, 3, 3).Type);
            Assert.False(At(board, 3, 3).Removed);
            Assert.Equal(ButtonType.Swap, At(board, 4, 4).Type);
            Assert.True(At(board, 4, 4).Removed);
        }

        [Fact]
        public void DisableBlocksUntilDestroyedOrErased()
        {
            // The Disable at (0,0) faces Up its column toward the Solid at (0,4). The Disable at
            // (3,0) faces Left toward the Destroy at (1,0), so the Destroy is blocked as well.
            var board = Board(9, (0, 0, ButtonType.Disable, Direction.Up), (0, 4, ButtonType.Solid, Direction.None),
                (1, 0, ButtonType.Destroy, Direction.Left), (3, 0, ButtonType.Disable, Direction.Left));

            // The Solid is faced by one Disable, and that alone stops it being tapped; the Disable
            // itself can be neither tapped nor dragged.
            Assert.Equal(1, At(board, 0, 4).DisableCount);
            Assert.False(At(board, 0, 4).CanTap);
            Assert.False(At(board, 1, 0).CanTap);
            Assert.False(At(board, 0, 0).CanTap);
            Assert.False(At(board, 0, 0).CanDrag);

            // Without the second Disable, the Destroy at (1,0) is free, and tapping it takes the
            // Disable it faces at (0,0), which frees the Solid.
            board = Board(9, (0, 0, ButtonType.Disable, Direction.Up), (0, 4, ButtonType.Solid, Direction.None),
                (1, 0, ButtonType.Destroy, Direction.Left));
            Tap(board, 1, 0);
            Assert.True(At(board, 0, 4).CanTap);
        }

        [Fact]
        public void UndoRestoresAndMovesRunOut()
        {
            // The limit is 2 moves, and solving would need more than that.
            var board = Board(2, (0, 0, ButtonType.Solid, Direction.None), (1, 0, ButtonType.Half, Direction.None),
                (2, 0, ButtonType.Half, Direction.None), (3, 0, ButtonType.Solid, Direction.None));
            // The starting state is kept so it can be compared after undoing.
            var start = board.BoardState;

            Drag(board, 1, 0, 2, 0);
            Tap(board, 0, 0);
            // With no moves left, the remaining Solid cannot be tapped and the board stays
            // unsolved.
            Assert.Equal(0, board.MovesLeft);
            Assert.False(At(board, 3, 0).CanTap);
            Assert.False(board.Solved);

            // Two undos must restore a state equal to the start, along with both moves.
            board.Undo();
            board.Undo();
            Assert.Equal(start, board.BoardState);
            Assert.Equal(2, board.MovesLeft);
        }
    }
}

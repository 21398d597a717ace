/*
 * Searches a level's move tree depth-first for a winning sequence, as an IEnumerator that a caller
 * steps with MoveNext so the search can be spread over many calls. EnumeratorSolve resets the run
 * state and returns the outer enumerator. Each recursive level is itself an enumerator whose
 * yields are passed outward, so one MoveNext resumes the deepest active level. A single GameBoard
 * is shared by every level: each move is made, explored, then undone, so the board is back where
 * it started when a level ends. Results come out through the Solution and Terminal properties, and
 * IsDeadEnd prunes states using cached dead states and move-count bounds.
 */
using System.Collections;
using System.Collections.Generic;

using Assets.Scripts.Game;
using Assets.Scripts.Models;
using Button = Assets.Scripts.Game.Button;
using Assets.Scripts.Extensions;

namespace Assets.Scripts.AlphaGo.Solver
{
    /// <summary>
    /// An instance holds one level and its dead-state cache. The cache is kept between runs, while
    /// each run clears Solution, Terminal and Permutations.
    /// </summary>
    public sealed class EnumerateSolver
    {
        // To speed up solving, a "dead state" is saved. A state is dead if it is not the solution, and has no possible progression.
        private readonly HashSet<BoardState> _invalidStates;

        // Minimum permutations before yielding.
        private const int DefaultPermutationYield = 25;
        /// <summary>
        /// Number of explored states between the extra yields in the search. It is set per run and
        /// never below 1, so the modulo at each step cannot divide by zero.
        /// </summary>
        private int PermutationYield;

        /// <summary>
        /// Counts states that passed IsDeadEnd and were descended into. A Solution records the
        /// count reached at the moment the win was found.
        /// </summary>
        public int Permutations { get; private set; } = 0;

        // The first level data given.
        private readonly Level _level;

        // If a solution is found, this is set.
        public Solution Solution { get; private set; } = null;

        /// <summary>
        /// Set when a comparer throws while sorting, and every active level then returns after
        /// undoing its move. A run that ends with Solution null and Terminal false searched its
        /// whole tree without a win, while Terminal true means the search was cut short.
        /// </summary>
        public bool Terminal { get; private set; } = false;

        public EnumerateSolver(Level level)
        {
            // The solver keeps its own Level built from the argument, and each run starts a fresh
            // GameBoard from it.
            _level = new Level(level);
            _invalidStates = new HashSet<BoardState>();
        }

        /// <summary>
        /// The returned enumerator does nothing until MoveNext is called; each call runs the search
        /// up to its next yield, and the run is over when MoveNext returns false.
        /// draggableComparers picks the sort order for drag targets by the dragged button's type,
        /// with baseDraggableComparer as the fallback.
        /// </summary>
        public IEnumerator EnumeratorSolve(IComparer<Button> baseOuterComparer, IComparer<Button> baseDraggableComparer, Dictionary<ButtonType, IComparer<Button>> draggableComparers, int permutationYield = DefaultPermutationYield)
        {
            // EnumeratorSolve contains no yield, so these resets take effect as soon as it is
            // called, before the first MoveNext.
            Permutations = 0;
            // A run starts without the result of an earlier one.
            Solution = null;
            Terminal = false;
            // Example: a permutationYield of 0 or -5 becomes 1, so the search yields after every
            // explored state.
            PermutationYield = System.Math.Max(1, permutationYield);
            return EnumeratorDepthFirstSolve(baseOuterComparer, baseDraggableComparer, draggableComparers);
        }

        /* Initializes depth-first traversal. */
        private IEnumerator EnumeratorDepthFirstSolve(IComparer<Button> baseOuterComparer, IComparer<Button> baseDraggableComparer, Dictionary<ButtonType, IComparer<Button>> draggableComparers)
        {
            // A fresh board per run; the search below makes and undoes moves on this one instance.
            var gameBoard = new GameBoard(_level);
            return EnumeratorDepthFirstSearch(gameBoard, baseOuterComparer, baseDraggableComparer, draggableComparers);
        }

        /* A depth-first, recursive traversal of a level of the game. */
        private IEnumerator EnumeratorDepthFirstSearch(GameBoard gameBoard, IComparer<Button> baseOuterComparer, IComparer<Button> baseDraggableComparer, Dictionary<ButtonType, IComparer<Button>> draggableComparers)
        {
            // To speed up solving, a "dead state" is saved. A state is dead if it is not the solution, and has no possible progression.
            // Sometimes, the board will take a "path" and hit a dead state. Instead of exploring the entire state, the state should be
            // directly discarded, as other paths will lead to the end result.

            if (gameBoard.Solved)
            {
                // Reached only when the starting board is already solved, because deeper levels
                // check Solved right after each move, before recursing.
                var solutions = gameBoard.Moves;
                Solution = new Solution(solutions, Permutations);
                yield break;
            }
            else if (gameBoard.MovesLeft <= 0)
            {
                // Out of moves without a win: the state is remembered so IsDeadEnd can reject it
                // at once if another move order reaches it.
                if (CacheBoardStates)
                {
                    var currentInvalidState = new BoardState(gameBoard);
                    _invalidStates.Add(currentInvalidState);
                }
                yield break;
            }

            // Stops a level before any sorting once a comparer failure has been flagged.
            if (Terminal)
                yield break;

            // The sort decides the order in which buttons are tried, so the caller's comparer sets
            // which branch is explored first. List.Sort reports a comparer's exception as
            // InvalidOperationException; the catch takes any exception and ends the whole run
            // through Terminal.
            var buttons = gameBoard.RemainingButtons();
            try
            {
                buttons.Sort(baseOuterComparer);
            }
            catch
            {
                Terminal = true;
                yield break;
            }

            // Each useable button is tried in sorted order, first as a drag onto each valid target
            // and then as a tap, so a button that supports both gets both branches.
            for (int i = 0; i < buttons.Count; i++)
            {
                var button = buttons[i];
                if (!button.Useable)
                    continue;

                if (button.CanDrag)
                {
                    // Targets come from the same sorted list of remaining buttons, and only
                    // CanInteractWith decides which count. When the list is empty, the drag branch
                    // is skipped.
                    var interactables = new List<Button>();
                    for (int j = 0; j < buttons.Count; j++)
                    {
                        var buttonInteractable = buttons[j];
                        if (button.CanInteractWith(buttonInteractable))
                            interactables.Add(buttonInteractable);
                    }

                    if (interactables.Count > 0)
                    {
                        // Select the comparer following specific constraints
                        var comparer = draggableComparers.GetOrElse(button.Type, baseDraggableComparer);
                        try
                        {
                            // Each dragged button sorts its targets with the comparer for its own
                            // type, so different button types can rank the same targets
                            // differently.
                            interactables.Sort(comparer);
                        }
                        catch
                        {
                            Terminal = true;
                            yield break;
                        }

                        for (int interactableIndex = 0; interactableIndex < interactables.Count; interactableIndex++)
                        {
                            var buttonInteractable = interactables[interactableIndex];

                            // The move is applied to the shared board, and each path out of this
                            // iteration undoes it exactly once, so the board matches the caller's
                            // state when this level returns.
                            var move = button.InteractWith(buttonInteractable);
                            gameBoard.MakeMove(move);

                            if (gameBoard.Solved)
                            {
                                var solutions = gameBoard.Moves;
                                Solution = new Solution(solutions, Permutations);
                                // Solution copies the move list in its constructor, so undoing
                                // afterwards leaves the recorded moves intact.
                                gameBoard.Undo();
                                yield break;
                            }
                            // IsDeadEnd also hands back the board state for the cache; it is
                            // reused below to mark this branch dead.
                            if (!IsDeadEnd(gameBoard, out var possibleInvalidState))
                            {
                                if (++Permutations % PermutationYield == 0) // allow other stuff to process every once and a while.
                                    yield return null;

                                // The child level is also an enumerator, and each of its yields is
                                // passed up as a yield here. Example with PermutationYield 25: the
                                // 25th, 50th and later explored states each add one extra yield at
                                // the level that counted them.
                                var depthFirst = EnumeratorDepthFirstSearch(gameBoard, baseOuterComparer, baseDraggableComparer, draggableComparers);
                                while (depthFirst.MoveNext())
                                    yield return null;
                                // A solution or a comparer failure below also ends this level
                                // after undoing, which unwinds every level in turn.
                                if (Solution != null || Terminal)
                                {
                                    gameBoard.Undo();
                                    yield break;
                                }
                            }
                            // Reached when IsDeadEnd rejected the state or when the subtree was
                            // searched without a solution, so both kinds of branch are cached as
                            // dead.
                            if (CacheBoardStates)
                            {
                                _invalidStates.Add(possibleInvalidState);
                            }
                            gameBoard.Undo();
                            possibleInvalidState = null;
                        }
                    }
                }

                if (button.CanTap)
                {
                    // The tap branch follows the drag branch step for step: apply, check for a
                    // win, prune or recurse, record as dead, undo.
                    var move = button.Tap();
                    gameBoard.MakeMove(move);

                    if (gameBoard.Solved)
                    {
                        var solutions = gameBoard.Moves;
                        Solution = new Solution(solutions, Permutations);
                        gameBoard.Undo();
                        yield break;
                    }
                    if (!IsDeadEnd(gameBoard, out var possibleInvalidState))
                    {
                        if (++Permutations % PermutationYield == 0) // allow other stuff to process every once and a while.
                            yield return null;

                        var depthFirst = EnumeratorDepthFirstSearch(gameBoard, baseOuterComparer, baseDraggableComparer, draggableComparers);
                        while (depthFirst.MoveNext())
                            yield return null;
                        if (Solution != null || Terminal)
                        {
                            gameBoard.Undo();
                            yield break;
                        }
                    }
                    if (CacheBoardStates)
                    {
                        _invalidStates.Add(possibleInvalidState);
                    }
                    gameBoard.Undo();
                    possibleInvalidState = null;
                }
            }
        }

        /* Checks if the state is not a finished board, and may still continue to be solved. */
        private bool IsDeadEnd(GameBoard gameBoard, out BoardState boardState)
        {
            // Returns true when this state cannot lead to a win: either it is already cached as
            // dead, or the counts below show too few removing buttons for what must be removed. A
            // false result only means nothing was proven.
            if (CacheBoardStates)
            {
                // The state is built before any check, so the caller receives it whether or not
                // this returns true. HashSet lookup relies on BoardState's equality and hash code.
                boardState = new BoardState(gameBoard);
                if (_invalidStates.Contains(boardState))
                    return true;
            }
            else
            {
                boardState = null;
            }
            var buttons = gameBoard.RemainingButtons();

            // Example: 3 moves left and 7 remaining buttons gives 6 < 7, so the state is rejected;
            // 4 moves with 7 buttons passes.
            if (gameBoard.MovesLeft * 2 < buttons.Count)
                return true;

            // The first pass tallies button types into these counts, along with which sides of
            // each Swap have neighbours; the lower bounds below are built from them.
            int disables         = 0;
            int locks            = 0;
            int keys             = 0;
            int emptys           = 0;
            int halves           = 0;
            int solids           = 0;
            int insides          = 0;
            int destroyDown      = 0;
            int destroyUp        = 0;
            int destroyRight     = 0;
            int destroyLeft      = 0;
            int swaps            = 0;
            int surroundedSwaps  = 0;
            int unlinkedSwaps    = 0;
            int neighborUp       = 0;
            int neighborDown     = 0;
            int neighborRight    = 0;
            int neighborLeft     = 0;
            int eraser           = 0;
            int moveDown         = 0;
            int moveUp           = 0;
            int moveRight        = 0;
            int moveLeft         = 0;
            // nearNothings holds NearNothing buttons beside a Last button. potentialNearNothings
            // holds NearNothing buttons paired with an adjacent NearNothing, each button in at
            // most one pair.
            var nearNothings  = new HashSet<Button>();
            var potentialNearNothings = new HashSet<Button>();

            for (int i = 0; i < buttons.Count; i++)
            {
                var button = buttons[i];
                switch (button.Type)
                {
                    case ButtonType.First:
                        // A First button still on the board after any move has been made rejects
                        // the state at once.
                        if (gameBoard.MovesMade != 0)
                            return true;
                        continue;
                    case ButtonType.Disable:
                        disables += 1;
                        continue;
                    case ButtonType.Erase:
                        eraser += 1;
                        continue;
                    case ButtonType.Destroy:
                        // A Destroy with no relevant neighbour also counts as a stranded mover in
                        // its direction. Every Destroy counts toward its direction's destroy
                        // total, and continue skips the shared directional check at the bottom of
                        // the loop.
                        if (!button.TryGetRelevantNeighbor(out var relevantNeighbor))
                            switch (button.Direction)
                            {
                                case Direction.Up:    moveUp    += 1; break;
                                case Direction.Down:  moveDown  += 1; break;
                                case Direction.Left:  moveLeft  += 1; break;
                                case Direction.Right: moveRight += 1; break;
                            }

                        switch (button.Direction)
                        {
                            case Direction.Up:    destroyUp    += 1; break;
                            case Direction.Down:  destroyDown  += 1; break;
                            case Direction.Left:  destroyLeft  += 1; break;
                            case Direction.Right: destroyRight += 1; break;
                        }
                        continue;
                    case ButtonType.Key:
                        keys += 1;
                        continue;
                    case ButtonType.Lock:
                        locks += 1;
                        continue;
                    case ButtonType.Empty:
                        emptys += 1;
                        continue;
                    case ButtonType.Half:
                        halves += 1;
                        continue;
                    case ButtonType.Solid:
                        solids += 1;
                        continue;
                    case ButtonType.Swap:
                        swaps += 1;
                        // surroundedSwaps counts swaps with strict neighbours on all four sides.
                        // unlinkedSwaps counts swaps that have no Last as a strict neighbour on
                        // any side.
                        if (gameBoard.TryGetStrictNeighbor(button,Direction.Up   ,out _) &&
                            gameBoard.TryGetStrictNeighbor(button,Direction.Right,out _) &&
                            gameBoard.TryGetStrictNeighbor(button,Direction.Down ,out _) &&
                            gameBoard.TryGetStrictNeighbor(button,Direction.Left ,out _))
                            surroundedSwaps += 1;
                        if (!(gameBoard.TryGetStrictNeighbor(button,Direction.Up   ,out var swapNeighbor) && swapNeighbor.Type == ButtonType.Last) &&
                            !(gameBoard.TryGetStrictNeighbor(button,Direction.Right,out     swapNeighbor) && swapNeighbor.Type == ButtonType.Last) &&
                            !(gameBoard.TryGetStrictNeighbor(button,Direction.Down ,out     swapNeighbor) && swapNeighbor.Type == ButtonType.Last) &&
                            !(gameBoard.TryGetStrictNeighbor(button,Direction.Left ,out     swapNeighbor) && swapNeighbor.Type == ButtonType.Last))
                            unlinkedSwaps += 1;
                        // These counts use TryGetNeighbor rather than TryGetStrictNeighbor and
                        // count swaps by side. Below, they are subtracted from the stranded-mover
                        // count for the same direction.
                        if (gameBoard.TryGetNeighbor(button,Direction.Up   ,out _))
                            neighborUp    += 1;
                        if (gameBoard.TryGetNeighbor(button,Direction.Down ,out _))
                            neighborDown  += 1;
                        if (gameBoard.TryGetNeighbor(button,Direction.Right,out _))
                            neighborRight += 1;
                        if (gameBoard.TryGetNeighbor(button,Direction.Left ,out _))
                            neighborLeft  += 1;
                        continue;
                    case ButtonType.Inside:
                        // An Inside button counts only when it lacks a strict neighbour on at
                        // least one side; the out value is not read.
                        if (!(gameBoard.TryGetStrictNeighbor(button,Direction.Up   ,out var insideNeighbor) &&
                              gameBoard.TryGetStrictNeighbor(button,Direction.Right,out     insideNeighbor) &&
                              gameBoard.TryGetStrictNeighbor(button,Direction.Down ,out     insideNeighbor) &&
                              gameBoard.TryGetStrictNeighbor(button,Direction.Left ,out     insideNeighbor)))
                            insides += 1;
                        continue;
                    case ButtonType.NearNothing:
                        // A NearNothing counts here when any of its four strict neighbours is a
                        // Last button.
                        if ( gameBoard.TryGetStrictNeighbor(button,Direction.Up   ,out var nearNothingNeighbor) && nearNothingNeighbor.Type == ButtonType.Last ||
                             gameBoard.TryGetStrictNeighbor(button,Direction.Right,out     nearNothingNeighbor) && nearNothingNeighbor.Type == ButtonType.Last ||
                             gameBoard.TryGetStrictNeighbor(button,Direction.Down ,out     nearNothingNeighbor) && nearNothingNeighbor.Type == ButtonType.Last ||
                             gameBoard.TryGetStrictNeighbor(button,Direction.Left ,out     nearNothingNeighbor) && nearNothingNeighbor.Type == ButtonType.Last )
                            nearNothings.Add(button);
                        // Pairs adjacent NearNothing buttons that are not yet paired.
                        // nearNothingNeighbor holds the neighbour from the branch that matched,
                        // because || stops at the first true test.
                        if (!potentialNearNothings.Contains(button) &&
                            ((gameBoard.TryGetStrictNeighbor(button,Direction.Up   ,out     nearNothingNeighbor) && nearNothingNeighbor.Type == ButtonType.NearNothing && !potentialNearNothings.Contains(nearNothingNeighbor)) ||
                             (gameBoard.TryGetStrictNeighbor(button,Direction.Right,out     nearNothingNeighbor) && nearNothingNeighbor.Type == ButtonType.NearNothing && !potentialNearNothings.Contains(nearNothingNeighbor)) ||
                             (gameBoard.TryGetStrictNeighbor(button,Direction.Down ,out     nearNothingNeighbor) && nearNothingNeighbor.Type == ButtonType.NearNothing && !potentialNearNothings.Contains(nearNothingNeighbor)) ||
                             (gameBoard.TryGetStrictNeighbor(button,Direction.Left ,out     nearNothingNeighbor) && nearNothingNeighbor.Type == ButtonType.NearNothing && !potentialNearNothings.Contains(nearNothingNeighbor))))
                        {
                            potentialNearNothings.Add(button);
                            potentialNearNothings.Add(nearNothingNeighbor);
                        }
                        continue;
                }
                // Reached only by types with no case above, since every case ends in continue. &&
                // binds tighter than ||: a Follow whose relevant neighbour is a Last and that is
                // not MustUse counts as a mover. So does any directional button with no relevant
                // neighbour, except a useable Follow.
                if (button.Type == ButtonType.Follow && button.TryGetRelevantNeighbor(out var potentialLink) && potentialLink.Type == ButtonType.Last && !button.MustUse ||
                    button.Direction != Direction.None && !button.TryGetRelevantNeighbor(out _) && (button.Type != ButtonType.Follow || !button.Useable))
                    switch (button.Direction)
                    {
                        case Direction.Up:    moveUp    += 1; break;
                        case Direction.Down:  moveDown  += 1; break;
                        case Direction.Left:  moveLeft  += 1; break;
                        case Direction.Right: moveRight += 1; break;
                    }
            }

            /* Computes least required number of moves based on different constraints. */
            int invalidMoves = 0;
            // invalidMoves is a lower bound on buttons that need an eraser or a destroy. Example:
            // 2 disables, 1 key, 0 locks and 3 halves give 2 + 1 + 1 = 4.
            invalidMoves += disables;
            invalidMoves += System.Math.Abs(keys - locks);

            invalidMoves += halves % 2;

            // Empty buttons add to the bound only when no Half or Solid remains. Example: 2 emptys
            // with no halves or solids adds 2, but a single half or solid makes it 0.
            int usableEmpty = halves + solids == 0 ? emptys : 0;
            invalidMoves += usableEmpty;

            // Movers beyond the swaps with a neighbour on that side add to the bound. Example: 3
            // moveDown and 1 neighborDown add 2, while 1 moveDown and 3 neighborDown add 0, never
            // a negative.
            invalidMoves += System.Math.Max(0, moveDown - neighborDown);
            invalidMoves += System.Math.Max(0, moveUp - neighborUp);
            invalidMoves += System.Math.Max(0, moveLeft - neighborLeft);
            invalidMoves += System.Math.Max(0, moveRight - neighborRight);

            // Example: 3 unsurrounded insides and 1 surrounded swap add 2.
            invalidMoves += System.Math.Max(0, insides - surroundedSwaps);

            // Removing the buttons already counted as beside a Last keeps a button from counting
            // twice. Each remaining pair counts once by integer division (3 entries add 1), and
            // unlinked swaps are subtracted from the sum, floored at 0.
            potentialNearNothings.ExceptWith(nearNothings);
            invalidMoves += System.Math.Max(0, nearNothings.Count + (potentialNearNothings.Count / 2) - unlinkedSwaps);

            // Check if the number of moves is untenable.
            if (eraser + destroyLeft + destroyRight + destroyUp + destroyDown < invalidMoves)
                return true;

            /* Initialize. */
            int eraserNecessities = 0;
            // The second pass charges each button that needs removal to a remover: a Destroy
            // facing it along its row or column, a swap, or an eraser. It rejects the state as
            // soon as one kind runs out.
            int eraserNecessitiesPossible = 0;
            int movesRightNecessities = 0;
            int movesDownNecessities = 0;
            int movesUpNecessities = 0;
            int movesLeftNecessities = 0;
            int swapNecessities = 0;

            // Loop over the buttons again.
            for (int i = 0; i < buttons.Count; i++)
            {
                var button = buttons[i];
                if (!gameBoard.TryGetLocation(button, out var location)) // This won't happen, but acts as a sanity check
                    return true;

                // Destroy buttons themselves are never counted as needing removal in this pass.
                if (button.Type != ButtonType.Destroy)
                {
                    var isDisable = button.Type == ButtonType.Disable;
                    // A stranded directional has no relevant neighbour, is not a MustUse Follow,
                    // and points to a side on which no Swap has a neighbour.
                    var strandedDirectional =  button.Direction != Direction.None &&
                        !button.TryGetRelevantNeighbor(out _) &&
                        (button.Type != ButtonType.Follow || !button.MustUse) &&
                        (button.Direction == Direction.Up && neighborUp <= 0 ||
                         button.Direction == Direction.Right && neighborRight <= 0 ||
                         button.Direction == Direction.Down && neighborDown <= 0 ||
                         button.Direction == Direction.Left && neighborLeft <= 0);

                    // These flags mark buttons with no partner left on the board: a key with no
                    // lock, a lock with no key, an empty with no half or solid, or the only half
                    // with no empty.
                    var keyWithoutLock = button.Type == ButtonType.Key && locks == 0;
                    var lockWithoutKey = button.Type == ButtonType.Lock && keys == 0;

                    var emptyWithoutFiller = button.Type == ButtonType.Empty && halves == 0 && solids == 0;

                    var loneHalf = button.Type == ButtonType.Half && halves == 1 && emptys == 0;

                    // An Inside that is not fully surrounded counts only when no surrounded swap
                    // exists at all.
                    var unsurroundedInside = button.Type == ButtonType.Inside && surroundedSwaps == 0 &&
                              (!gameBoard.TryGetStrictNeighbor(button, Direction.Up   , out _) ||
                               !gameBoard.TryGetStrictNeighbor(button, Direction.Right, out _) ||
                               !gameBoard.TryGetStrictNeighbor(button, Direction.Down , out _) ||
                               !gameBoard.TryGetStrictNeighbor(button, Direction.Left , out _));

                    // A NearNothing beside a Last counts only when unlinkedSwaps is 0, meaning
                    // every swap has a Last as a strict neighbour.
                    var nearNothingBesideLast = button.Type == ButtonType.NearNothing && unlinkedSwaps == 0 &&
                               (gameBoard.TryGetStrictNeighbor(button, Direction.Up   , out var neighbor) && neighbor.Type == ButtonType.Last ||
                                gameBoard.TryGetStrictNeighbor(button, Direction.Right, out     neighbor) && neighbor.Type == ButtonType.Last ||
                                gameBoard.TryGetStrictNeighbor(button, Direction.Down , out     neighbor) && neighbor.Type == ButtonType.Last ||
                                gameBoard.TryGetStrictNeighbor(button, Direction.Left , out     neighbor) && neighbor.Type == ButtonType.Last);

                    var typeNeedsRemoval = keyWithoutLock || lockWithoutKey || emptyWithoutFiller || loneHalf || unsurroundedInside || nearNothingBesideLast;
                    if (isDisable || strandedDirectional || typeNeedsRemoval)
                    {
                        // Every button counted here raises eraserNecessities, which is checked
                        // against all removers together after the loop.
                        eraserNecessities += 1;
                        bool destroyRightNecessityProhibited = false;
                        // Scans leftward along the row from the button for a right-facing Destroy
                        // or a Swap, stopping at a Last; cells with no button are skipped. Finding
                        // one sets the flag.
                        if ((destroyRight != 0 &&
                            ((button.Type != ButtonType.Disable || button.Direction != Direction.Left) &&
                             destroyRight != 1)) ||
                            (button.Type != ButtonType.Destroy || button.Direction != Direction.Right))
                            for (int x = location.X - 1; 0 <= x; x -= 1)
                                if ( gameBoard.TryGetButton(new Location(x, location.Y), out var buttonOther) )
                                {
                                    if (buttonOther.Type == ButtonType.Last)
                                        break;
                                    if (buttonOther.Type == ButtonType.Destroy && buttonOther.Direction == Direction.Right || buttonOther.Type == ButtonType.Swap)
                                    {
                                        destroyRightNecessityProhibited = true;
                                        break;
                                    }
                                }
                        bool destroyLeftNecessityProhibited = false;
                        // Mirror scan: rightward along the row, up to ColumnCount, for a
                        // left-facing Destroy or a Swap.
                        if ((destroyLeft != 0 &&
                            ((button.Type != ButtonType.Disable || button.Direction != Direction.Right) &&
                             destroyLeft != 1)) ||
                            (button.Type != ButtonType.Destroy || button.Direction != Direction.Left))
                            for (int x = location.X + 1; x < gameBoard.Level.ColumnCount; x += 1)
                                if ( gameBoard.TryGetButton(new Location(x, location.Y), out var buttonOther) )
                                {
                                    if (buttonOther.Type == ButtonType.Last)
                                        break;
                                    if (buttonOther.Type == ButtonType.Destroy && buttonOther.Direction == Direction.Left || buttonOther.Type == ButtonType.Swap)
                                    {
                                        destroyLeftNecessityProhibited = true;
                                        break;
                                    }
                                }
                        // The column scans run only when at least one row scan found nothing.
                        if (!destroyLeftNecessityProhibited || !destroyRightNecessityProhibited)
                        {
                            bool destroyDownNecessityProhibited = false;
                            // Downward scan: increasing Y up to RowCount, for a down-facing
                            // Destroy or a Swap.
                            if ((destroyDown != 0 &&
                                ((button.Type != ButtonType.Disable || button.Direction != Direction.Up) &&
                                 destroyDown != 1)) ||
                                (button.Type != ButtonType.Destroy || button.Direction != Direction.Down))
                                for (int y = location.Y + 1; y < gameBoard.Level.RowCount; y += 1)
                                    if ( gameBoard.TryGetButton(new Location(location.X, y), out var buttonOther) )
                                    {
                                        if (buttonOther.Type == ButtonType.Last)
                                            break;
                                        if (buttonOther.Type == ButtonType.Destroy && buttonOther.Direction == Direction.Down || buttonOther.Type == ButtonType.Swap)
                                        {
                                            destroyDownNecessityProhibited = true;
                                            break;
                                        }
                                    }
                            // && binds tighter than ||, so the up scan runs when the down scan
                            // found nothing or when both row scans found nothing.
                            if (!destroyDownNecessityProhibited || !destroyRightNecessityProhibited && !destroyLeftNecessityProhibited)
                            {
                                bool destroyUpNecessityProhibited = false;
                                // Upward scan: decreasing Y to 0, for an up-facing Destroy or a
                                // Swap.
                                if ((destroyUp != 0 &&
                                    ((button.Type != ButtonType.Disable || button.Direction != Direction.Down) &&
                                     destroyUp != 1)) ||
                                    (button.Type != ButtonType.Destroy || button.Direction != Direction.Up))
                                    for (int y = location.Y - 1; 0 <= y; y -= 1)
                                        if ( gameBoard.TryGetButton(new Location(location.X, y), out var buttonOther) )
                                        {
                                            if (buttonOther.Type == ButtonType.Last)
                                                break;
                                            if (buttonOther.Type == ButtonType.Destroy && buttonOther.Direction == Direction.Up || buttonOther.Type == ButtonType.Swap)
                                            {
                                                destroyUpNecessityProhibited = true;
                                                break;
                                            }
                                        }
                                // With no flag set, the button is charged to a spare swap if any
                                // remain, otherwise to an eraser. Example: 1 swap and 1 eraser
                                // cover two such buttons, and a third returns true.
                                if (!destroyUpNecessityProhibited &&
                                !destroyDownNecessityProhibited &&
                                !destroyRightNecessityProhibited &&
                                !destroyLeftNecessityProhibited)
                                {
                                    // Check swaps.
                                    if (swapNecessities < swaps)
                                        swapNecessities += 1;
                                    else
                                    {
                                        // If we get here we know there are no destroys, so an eraser is needed.
                                        eraserNecessitiesPossible += 1;
                                        if (eraser < eraserNecessitiesPossible)
                                            return true;
                                    }
                                }
                                // Check moves.
                                else if (destroyUpNecessityProhibited &&
                                    !destroyDownNecessityProhibited &&
                                    !destroyRightNecessityProhibited &&
                                    !destroyLeftNecessityProhibited)
                                {
                                    // With exactly one flag set, the button is charged to destroys
                                    // of that direction; once their count is exceeded, the excess
                                    // goes to swaps, then erasers. Example: destroyUp 1 and two
                                    // such buttons, so the second spills to a swap.
                                    movesUpNecessities += 1;
                                    if (destroyUp < movesUpNecessities)
                                    {
                                        if (swapNecessities < swaps)
                                            swapNecessities += 1;
                                        else
                                        {
                                            eraserNecessitiesPossible += 1;
                                            if (eraser < eraserNecessitiesPossible)
                                                return true;
                                        }
                                    }
                                }
                                else if (destroyDownNecessityProhibited &&
                                    !destroyUpNecessityProhibited &&
                                    !destroyRightNecessityProhibited &&
                                    !destroyLeftNecessityProhibited)
                                {
                                    // Same charging rule, using down-facing destroys.
                                    movesDownNecessities += 1;
                                    if (destroyDown < movesDownNecessities)
                                    {
                                        if (swapNecessities < swaps)
                                            swapNecessities += 1;
                                        else
                                        {
                                            eraserNecessitiesPossible += 1;
                                            if (eraser < eraserNecessitiesPossible)
                                                return true;
                                        }
                                    }
                                }
                                else if (destroyRightNecessityProhibited &&
                                    !destroyLeftNecessityProhibited &&
                                    !destroyUpNecessityProhibited &&
                                    !destroyDownNecessityProhibited)
                                {
                                    // Same charging rule, using right-facing destroys.
                                    movesRightNecessities += 1;
                                    if (destroyRight < movesRightNecessities)
                                    {
                                        if (swapNecessities < swaps)
                                            swapNecessities += 1;
                                        else
                                        {
                                            eraserNecessitiesPossible += 1;
                                            if (eraser < eraserNecessitiesPossible)
                                                return true;
                                        }
                                    }
                                }
                                else if (destroyLeftNecessityProhibited &&
                                    !destroyRightNecessityProhibited &&
                                    !destroyUpNecessityProhibited &&
                                    !destroyDownNecessityProhibited)
                                {
                                    // Same charging rule, using left-facing destroys.
                                    movesLeftNecessities += 1;
                                    if (destroyLeft < movesLeftNecessities)
                                    {
                                        if (swapNecessities < swaps)
                                            swapNecessities += 1;
                                        else
                                        {
                                            eraserNecessitiesPossible += 1;
                                            if (eraser < eraserNecessitiesPossible)
                                                return true;
                                        }
                                    }
                                }
                                // Nothing proven.
                            }
                        }
                    }
                }
            }

            // Final bound: all removers together must cover every button counted in
            // eraserNecessities. Example: 1 eraser, 1 destroy and 1 swap against 4 such buttons
            // returns true.
            if (eraser + destroyLeft + destroyRight + destroyUp + destroyDown + swaps < eraserNecessities)
                return true;

            // false means no bound was broken; the state may still be unsolvable.
            return false;
        }

        /// <summary>
        /// Static, so one setting applies to every solver instance and run. When false, IsDeadEnd
        /// returns a null state and the search neither reads nor adds cache entries.
        /// </summary>
        public static bool CacheBoardStates = true;
    }
}

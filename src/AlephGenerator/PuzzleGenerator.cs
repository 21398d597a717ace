/*
 * Builds a random puzzle level from nothing by repeatedly sampling a button kind from the
 * distribution. The sampled kind is sent to a matching generator, which proposes move elements:
 * buttons, their cells, and an Actor flag. Each success writes those buttons into a shared
 * LevelBuilder and marks their cells occupied in the evolving PuzzleShape. It also passes the new
 * elements on as the "last move elements" that the next generator builds around. A step adds its
 * generator's move count to a running total until the target is met exactly. A step fails the
 * whole run after MaxTries failed samples in a row.
 */
using Assets.Scripts.AlephGenerator.Models;
using Assets.Scripts.Core.Extension;
using Assets.Scripts.Core.Random;
using Assets.Scripts.Extensions;
using Assets.Scripts.Game;
using Assets.Scripts.Models;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Button = Assets.Scripts.Models.Button;
using LevelBuilder = Assets.Scripts.Models.Level.LevelBuilder;

namespace Assets.Scripts.AlephGenerator
{
    /// <summary>
    /// Configured once per puzzle and then run through TryGenerate or the coroutine-style
    /// TryGenerateEnumerable. Each run starts from a fresh shape and builder, so repeated calls
    /// give independent puzzles; only the shared static random source is common to them.
    /// </summary>
    public sealed class PuzzleGenerator
    {
        /// <summary>
        /// The number of consecutive failed samples allowed for one step. The counter restarts at
        /// every step, so a run can make up to MaxTries times the number of steps attempts in
        /// total.
        /// </summary>
        public const int MaxTries = 250;

        /// <summary>
        /// Sampled once per try to choose the generator, and again inside several generators to
        /// choose a partner button kind.
        /// </summary>
        private readonly ButtonDistribution _distribution;
        /// <summary>
        /// The exact total of moves the finished level must have; it is also written as
        /// MaxMovesToWin on the result.
        /// </summary>
        private readonly int _targetMoveCount;
        /// <summary>
        /// Passed to PuzzleShapeGenerator to build the starting shape; Nonstandard is rejected by
        /// the constructor.
        /// </summary>
        private readonly PuzzleLayout _layout;
        /// <summary>
        /// Holds the probabilities that gate some pairings, such as Destroy destroying an Erase or
        /// Swap targeting another Swap.
        /// </summary>
        private readonly MoveGenerationRestrictions _restrictions;

        /// <summary>
        /// One process-wide PCG instance; every draw in this class comes from it, so runs on any
        /// generator advance the same sequence.
        /// </summary>
        private static IRandom Random => PcgRandom.Instance;

        /// <summary>
        /// Distribution must be non-null, targetMoveCount must be positive and layout must not be
        /// Nonstandard, or an exception is thrown. A null restrictions argument is replaced by a
        /// default MoveGenerationRestrictions.
        /// </summary>
        public PuzzleGenerator(ButtonDistribution distribution, PuzzleLayout layout, int targetMoveCount,
            MoveGenerationRestrictions generationRestrictions = null)
        {
            if (distribution == null)
                throw new ArgumentNullException(nameof(distribution));
            _distribution = distribution;
            _targetMoveCount = targetMoveCount;
            _restrictions = generationRestrictions ?? new MoveGenerationRestrictions();
            
            if (targetMoveCount <= 0)
                throw new ArgumentException(nameof(targetMoveCount));

            _layout = layout;
            if (layout == PuzzleLayout.Nonstandard)
                throw new ArgumentException(nameof(layout));
        }

        /// <summary>
        /// A Unity-style coroutine doing the same work as TryGenerate. It yields null after every
        /// try so the caller can spread the work across frames. On success the last item yielded is
        /// the finished Level; on failure the enumeration simply ends, so callers must check
        /// whether a Level came out.
        /// </summary>
        public IEnumerator TryGenerateEnumerable()
        {
            // The shape starts with the cells the layout allows; each step narrows it by marking
            // cells occupied or invalid.
            var generator = new PuzzleShapeGenerator(_layout, _targetMoveCount);
            var shape = generator.Generate();
            // The builder is immutable in use here: every With call returns the builder that is
            // kept, so buttons accumulate across steps through reassignment.
            var levelBuilder = new LevelBuilder()
                .WithId(0)
                .WithName("Not completed")
                .WithColumnCount(Level.DefaultColumns)
                .WithRowCount(Level.DefaultRows);

            // Empty at the first step, so generators that need a previous step, such as Disable,
            // Next, Follow and Swap, can only fail there.
            var lastMoveElements = new List<MoveElement>();
            var moves = 0;
            // Generators only return a move count no larger than the remaining budget they are
            // given. Moves therefore reaches the target exactly and never passes it. For example,
            // with a target of 5 and 3 moves made, a three-move Half triple cannot be chosen.
            while (moves < _targetMoveCount)
            {
                // A snapshot of the board before this step's buttons. At the first step moves is
                // 0, so MaxMovesToWin is held at 1.
                var currentLevel = levelBuilder
                    .WithMaxMovesToWin(Math.Max(1, moves))
                    .Build();

                bool moveElementsGenerated = false;
                var tryCount = 0;
                while (tryCount < MaxTries)
                {
                    var buttonType = _distribution.Sample();

                    // The remaining budget, target minus moves, is passed as maxMoves. Each
                    // generator checks it against the number of moves it would add.
                    if (!TryGenerateMoveElements(buttonType, currentLevel, shape, _targetMoveCount - moves, lastMoveElements, out var moveElements, out var newMoves))
                    {
                        // A failed try still yields, so each attempt costs one coroutine tick.
                        yield return null;
                        tryCount++;
                        continue;
                    }

                    yield return null;
                    
                    // A copy is kept so the next step reads a list that is not shared with the
                    // generator's result.
                    lastMoveElements = moveElements.ToList();
                    var puzzleShapeBuilder = new PuzzleShape.Builder()
                        .WithPuzzleShape(shape);
                    foreach (var moveElement in moveElements)
                    {
                        // Later WithButton calls for a cell already holding a button pass through
                        // the builder again. Disable and Follow re-emit the previous elements, so
                        // this happens for them.
                        levelBuilder = levelBuilder.WithButton(moveElement.Location, moveElement.Button);
                        puzzleShapeBuilder = puzzleShapeBuilder.WithOccupiedLocation(moveElement.Location);
                    }

                    // Built before the invalidation pass so that shape.Occupied already contains
                    // the cells placed in this step. The walk below then stops at them too.
                    shape = puzzleShapeBuilder.Build();

                    //Invalidate locations behind newly generated Follow and Disable moveElements
                    foreach (var moveElement in moveElements)
                    {
                        if (moveElement.Button.Type != ButtonType.Follow && moveElement.Button.Type != ButtonType.Disable)
                            continue;
                        if (!moveElement.Button.Direction.HasValue || moveElement.Button.Direction.Value == Direction.None)
                            continue;

                        // Walks outward from a directional Follow or Disable and marks every free
                        // cell it faces as invalid, stopping at the first occupied cell or the
                        // board edge. For example, a Disable at (2,3) facing Up, with the next
                        // button at (2,6), invalidates (2,4) and (2,5). Up adds one to Y.
                        var location = moveElement.Location;
                        var direction = moveElement.Button.Direction.Value;
                        location += direction;
                        // Bounds come from the pre-step snapshot. Its column and row counts are
                        // the same defaults throughout, so the limit does not change from step to
                        // step.
                        while (currentLevel.InBounds(ref location) && !shape.Occupied.Contains(location))
                        {
                            puzzleShapeBuilder = puzzleShapeBuilder.WithInvalidLocation(location);
                            location += direction;
                        }
                    }
                    
                    // Rebuilt so the shape carries both the new occupied cells and the newly
                    // invalid cells into the next step.
                    shape = puzzleShapeBuilder.Build();

                    moveElementsGenerated = true;
                    moves += newMoves;
                    break;
                }

                // All MaxTries samples failed for this step. Generation stops, and the partly
                // built level is dropped.
                if (!moveElementsGenerated)
                {
                    yield break;
                }
            }

            // A random GUID replaces the placeholder name. MaxMovesToWin is set to the full target
            // instead of the running count used in the snapshots.
            var name = Guid.NewGuid().ToString();
            var level = levelBuilder
                .WithName(name)
                .WithMaxMovesToWin(_targetMoveCount)
                .Build();

            // The only non-null item the enumeration ever yields.
            yield return level;
        }

        /// <summary>
        /// The synchronous form of TryGenerateEnumerable. It returns false with a null level when a
        /// step exhausts MaxTries. It also records each successful step's elements in order in
        /// generatedMoveElements, which holds the steps completed so far even when generation
        /// fails.
        /// </summary>
        public bool TryGenerate(out Level level, out List<List<MoveElement>> generatedMoveElements)
        {
            var generator = new PuzzleShapeGenerator(_layout, _targetMoveCount);
            var shape = generator.Generate();
            var levelBuilder = new LevelBuilder()
                .WithId(0)
                .WithName("Not completed")
                .WithColumnCount(Level.DefaultColumns)
                .WithRowCount(Level.DefaultRows);
            
            // One inner list per successful step; each is the same list instance later handed to
            // the next step as lastMoveElements.
            generatedMoveElements = new List<List<MoveElement>>();
            var lastMoveElements = new List<MoveElement>();
            var moves = 0;
            // The same step loop as the coroutine; the two bodies must be kept in step with each
            // other when either changes.
            while (moves < _targetMoveCount)
            {
                var currentLevel = levelBuilder
                    .WithMaxMovesToWin(Math.Max(1, moves))
                    .Build();

                var moveElementsGenerated = false;
                // Failures simply advance the counter; unlike the coroutine there is no yield
                // between tries.
                for (var tryCount = 0; tryCount < MaxTries; tryCount++)
                {
                    var buttonType = _distribution.Sample();

                    if (!TryGenerateMoveElements(buttonType, currentLevel, shape, _targetMoveCount - moves, lastMoveElements, out var moveElements, out var newMoves))
                        continue;
                    
                    lastMoveElements = moveElements.ToList();
                    // Adds the copy, not the generator's own list, so the recorded step matches
                    // what the next generator sees.
                    generatedMoveElements.Add(lastMoveElements);
                    var puzzleShapeBuilder = new PuzzleShape.Builder()
                        .WithPuzzleShape(shape);
                    foreach (var moveElement in moveElements)
                    {
                        levelBuilder = levelBuilder.WithButton(moveElement.Location, moveElement.Button);
                        puzzleShapeBuilder = puzzleShapeBuilder.WithOccupiedLocation(moveElement.Location);
                    }
                
                    shape = puzzleShapeBuilder.Build();

                    //Invalidate locations behind newly generated Follow and Disable moveElements
                    foreach (var moveElement in moveElements)
                    {
                        if (moveElement.Button.Type != ButtonType.Follow && moveElement.Button.Type != ButtonType.Disable)
                            continue;
                        if (!moveElement.Button.Direction.HasValue || moveElement.Button.Direction.Value == Direction.None)
                            continue;

                        var location = moveElement.Location;
                        var direction = moveElement.Button.Direction.Value;
                        location += direction;
                        // Stops at any cell occupied in the shape just built, which includes
                        // buttons placed earlier in this same step.
                        while (currentLevel.InBounds(ref location) && !shape.Occupied.Contains(location))
                        {
                            puzzleShapeBuilder = puzzleShapeBuilder.WithInvalidLocation(location);
                            location += direction;
                        }
                    }
                    
                    shape = puzzleShapeBuilder.Build();

                    moveElementsGenerated = true;
                    moves += newMoves;
                    break;
                }

                // Reached only when every try for this step failed.
                if (!moveElementsGenerated)
                {
                    level = null;
                    return false;
                }
            }

            var name = Guid.NewGuid().ToString();
            // The name and the full target replace the placeholder name and the running move
            // count.
            level = levelBuilder
                .WithName(name)
                .WithMaxMovesToWin(_targetMoveCount)
                .Build();

            return true;
        }

        /// <summary>
        /// The common signature of every per-kind generator. On success it returns the elements to
        /// place and the moves they add; on failure it returns null and 0 through
        /// ButtonGenerationFailed.
        /// </summary>
        private delegate bool TryGenerateButtonType(Level currentLevel, PuzzleShape shape,
            List<MoveElement> lastMoveElements, int maxMoves,
            out List<MoveElement> moveElements, out int moves);

        /// <summary>
        /// Maps a sampled button kind to its generator. The dispatcher takes maxMoves before
        /// lastMoveElements while the delegate takes them in the opposite order, so the final call
        /// reorders them.
        /// </summary>
        private bool TryGenerateMoveElements(ButtonType buttonType, Level currentLevel, PuzzleShape shape,
            int maxMoves, List<MoveElement> lastMoveElements,
            out List<MoveElement> moveElements, out int moves)
        {
            TryGenerateButtonType method;
            switch (buttonType)
            {
                case ButtonType.Destroy:
                    method = TryGenerateDestroy;
                    break;
                case ButtonType.Disable:
                    method = TryGenerateDisable;
                    break;
                case ButtonType.Erase:
                    method = TryGenerateErase;
                    break;
                case ButtonType.Solid:
                    method = TryGenerateSolid;
                    break;
                case ButtonType.Half:
                    method = TryGenerateHalf;
                    break;
                case ButtonType.Empty:
                    method = TryGenerateEmpty;
                    break;
                case ButtonType.Key:
                    method = TryGenerateKey;
                    break;
                case ButtonType.Lock:
                    method = TryGenerateLock;
                    break;
                case ButtonType.First:
                    method = TryGenerateFirst;
                    break;
                case ButtonType.Last:
                    method = TryGenerateLast;
                    break;
                case ButtonType.Swap:
                    method = TryGenerateSwap;
                    break;
                case ButtonType.Inside:
                    method = TryGenerateInside;
                    break;
                case ButtonType.NearNothing:
                    method = TryGenerateNearNothing;
                    break;
                case ButtonType.Twice_First:
                    method = TryGenerateTwiceFirst;
                    break;
                case ButtonType.Twice_Second:
                    method = TryGenerateTwiceSecond;
                    break;
                case ButtonType.Next:
                    method = TryGenerateNext;
                    break;
                case ButtonType.Follow:
                    method = TryGenerateFollow;
                    break;
                default:
                    // A kind in the enum without a case here throws instead of failing quietly,
                    // and that exception propagates out of TryGenerate.
                    throw new NotImplementedException($"{nameof(TryGenerateMoveElements)} not implemented for {buttonType}.");
            }

            return method(currentLevel, shape, lastMoveElements, maxMoves, out moveElements, out moves);
        }

        /// <summary>
        /// Proposes a Destroy and the button it points at. The Destroy is placed on an existing
        /// cell of the shape, and a second, sampled button goes on an empty neighbour of that cell.
        /// The Destroy is the actor and faces the new button. The move adds 1.
        /// </summary>
        private bool TryGenerateDestroy(Level currentLevel, PuzzleShape shape, List<MoveElement> lastMoveElements, int maxMoves, out List<MoveElement> moveElements, out int moves)
        {
            // A Destroy needs its own cell and one for its target, and at least one move of
            // budget.
            if (shape.Spaces < 2 || maxMoves < 1)
                return ButtonGenerationFailed(out moveElements, out moves);
            
            // Shuffled so each candidate cell is tried in random order; the first one with an
            // empty neighbour and an acceptable partner wins.
            var locations = new List<Location>(shape.Shape);
            locations.Shuffle();
            for (var i = 0; i < locations.Count; i++)
            {
                var destroyedButtonLocation = locations[i];

                // newButtonDirection points from the Destroy's cell toward the target cell, so it
                // becomes the Destroy's own direction below.
                if (!shape.TryGetRandomEmptyNeighbor(destroyedButtonLocation, out var newButtonLocation, out var newButtonDirection))
                    continue;

                // First and Last are never destroy targets. Erase, Destroy and Swap survive only
                // when the draw falls below their restriction probability. With 0.3, a draw of 0.2
                // keeps the pairing and 0.5 skips to the next cell.
                var buttonType = _distribution.Sample();
                switch(buttonType)
                {
                    case ButtonType.First:
                    case ButtonType.Last:
                        continue;
                }

                if (buttonType == ButtonType.Erase && _restrictions.DestroyDestroyingEraseProbability <= Random.NextDouble())
                    continue;
                if (buttonType == ButtonType.Destroy && _restrictions.DestroyDestroyingDestroyProbability <= Random.NextDouble())
                    continue;
                if (buttonType == ButtonType.Swap && _restrictions.DestroyDestroyingSwapProbability <= Random.NextDouble())
                    continue;

                // Stays null for non-directional kinds. For directional ones, the first usable
                // direction from the infinite sequence is taken, so the loop always ends.
                Direction? newButtonButtonDirection = null;
                if (buttonType.Directional())
                {
                    var directions = TryGenerateDirectionTowardsExistingButtons(shape, newButtonLocation);
                    foreach (var direction in directions)
                    {
                        if (direction == Direction.None)
                            continue;
                        // A Disable target may not face back at the Destroy that will remove it.
                        if (buttonType == ButtonType.Disable && direction == newButtonDirection.Opposite())
                            continue;

                        newButtonButtonDirection = direction;
                        break;
                    }
                }

                var moveElementList = new List<MoveElement>(2);
                // Only the Destroy carries the Actor flag; the target is marked as not acting.
                moveElementList.Add(new MoveElement(destroyedButtonLocation, new Button(ButtonType.Destroy, newButtonDirection), true));
                moveElementList.Add(new MoveElement(newButtonLocation, new Button(buttonType, newButtonButtonDirection), false));

                moveElements = moveElementList;
                moves = 1;
                return true;
            }

            return ButtonGenerationFailed(out moveElements, out moves);
        }

        /// <summary>
        /// Lazy and infinite. It first yields, in random order, the direction from the new location
        /// toward each existing button in the same column or row. After that it yields random
        /// non-None directions forever. Callers must stop the enumeration with break.
        /// </summary>
        private IEnumerable<Direction> TryGenerateDirectionTowardsExistingButtons(PuzzleShape shape, Location newButtonLocation)
        {
            // Only cells already occupied in the shape count, so on an empty board the method goes
            // straight to random directions.
            var existingButtonLocations = new List<Location>(shape.Occupied);
            existingButtonLocations.Shuffle();

            for (var i = 0; i < existingButtonLocations.Count; i++)
            {
                var existingButtonLocation = existingButtonLocations[i];
                if (existingButtonLocation.X == newButtonLocation.X)
                {
                    // Up increases Y: an existing button below the new cell gives Down, and one
                    // above or at the same Y gives Up.
                    var direction = existingButtonLocation.Y < newButtonLocation.Y
                        ? Direction.Down
                        : Direction.Up;
                    yield return direction;
                }
                else if (existingButtonLocation.Y == newButtonLocation.Y)
                {
                    // An existing button with a smaller X gives Left; otherwise Right.
                    var direction = existingButtonLocation.X < newButtonLocation.X
                        ? Direction.Left
                        : Direction.Right;
                    yield return direction;
                }
            }

            // Cells at X 0 or 4 and Y 0 or 7 are treated as the board edges, and the direction
            // leaving the board is marked invalid.
            var invalidDirections = new HashSet<Direction>();
            if (newButtonLocation.X == 0)
                invalidDirections.Add(Direction.Left);
            if (newButtonLocation.X == 4)
                invalidDirections.Add(Direction.Right);
            if (newButtonLocation.Y == 0)
                invalidDirections.Add(Direction.Down);
            if (newButtonLocation.Y == 7)
                invalidDirections.Add(Direction.Up);

            // This loop never ends on its own, which is why every caller breaks out as soon as it
            // accepts a direction.
            while (true)
            {
                Direction direction = Random.NextEnum<Direction>();
                if (direction == Direction.None)
                    continue;

                // An edge-facing direction is skipped when the draw exceeds 0.25, so about a
                // quarter of such draws still get through.
                const double invalidChance = 0.25f;
                if (invalidChance < Random.NextDouble() && invalidDirections.Contains(direction))
                    continue;

                yield return direction;
            }
        }

        /// <summary>
        /// Protects a button from the previous step with a Disable placed on one of its empty
        /// neighbours and facing it. The Disable is paired with either a Destroy aimed at it or an
        /// Erase elsewhere, which is the actor. Any other sampled kind moves on to the next
        /// candidate. The previous step's elements are re-emitted as non-actors, and the move adds
        /// 1.
        /// </summary>
        private bool TryGenerateDisable(Level currentLevel, PuzzleShape shape, List<MoveElement> lastMoveElements, int maxMoves, out List<MoveElement> moveElements, out int moves)
        {
            if (shape.Spaces < 2 || maxMoves < 1 || lastMoveElements == null || lastMoveElements.Count == 0)
                return ButtonGenerationFailed(out moveElements, out moves);

            // First buttons from the previous step are never protected.
            var puzzleLocations = lastMoveElements
                .Where(moveElement => moveElement.Button.Type != ButtonType.First)
                .Select(moveElement => moveElement.Location);
            foreach (var protectedButtonLocation in puzzleLocations.Shuffled())
            {
                if (!shape.TryGetRandomEmptyNeighbor(protectedButtonLocation,
                    out var newButtonLocation, out var newButtonDirection))
                    continue;
                
                // Reversing the direction from the protected cell to the new cell makes the
                // Disable face the protected button.
                var protectedButtonDirection = newButtonDirection.Opposite();
                // A trial board with the Disable added. The candidate is rejected when that
                // Disable would itself be disabled by another button.
                var gameBoard =
                    new GameBoard(new LevelBuilder()
                            .WithLevel(currentLevel)
                            .WithButton(
                                newButtonLocation,
                                new Button(ButtonType.Disable, protectedButtonDirection)).Build());
                if (!gameBoard.TryGetButton(newButtonLocation, out var newButton) || newButton.PreventedByDisable)
                    continue;

                var buttonType = _distribution.Sample();

                if (buttonType == ButtonType.Destroy)
                {
                    if (!shape.TryGetRandomEmptyNeighbor(newButtonLocation,
                        out var newButtonNewButtonLocation, out var newButtonNewButtonDirection))
                        continue;
                    
                    // These four checks reject a Destroy that sits on the Disable's facing side
                    // along the same column or row. For example, a Disable facing Down with the
                    // Destroy in the same column at a lower Y is rejected.
                    if      (newButtonNewButtonLocation.X == newButtonLocation.X &&  newButtonNewButtonLocation.Y < newButtonLocation.Y && protectedButtonDirection == Direction.Down) continue;
                    else if (newButtonNewButtonLocation.X == newButtonLocation.X &&  newButtonLocation.Y < newButtonNewButtonLocation.Y && protectedButtonDirection == Direction.Up) continue;
                    else if (newButtonNewButtonLocation.Y == newButtonLocation.Y &&  newButtonNewButtonLocation.X < newButtonLocation.X && protectedButtonDirection == Direction.Left) continue;
                    else if (newButtonNewButtonLocation.Y == newButtonLocation.Y &&  newButtonLocation.X < newButtonNewButtonLocation.X && protectedButtonDirection == Direction.Right) continue;

                    // The Destroy faces back toward the Disable it will remove.
                    var newButtonDirectionRelativeToNewButton = newButtonNewButtonDirection.Opposite();

                    var newMoveElements = new List<MoveElement>(lastMoveElements.Count + 2);
                    newMoveElements.Add(new MoveElement(newButtonLocation, new Button(ButtonType.Disable, protectedButtonDirection), false));
                    newMoveElements.Add(new MoveElement(newButtonNewButtonLocation, new Button(ButtonType.Destroy, newButtonDirectionRelativeToNewButton), true));
                    moveElements = newMoveElements;
                    foreach (var element in lastMoveElements)
                    {
                        // The previous step's buttons are copied into this step as non-actors, so
                        // the next step's generators still see them but cannot treat them as
                        // acting.
                        moveElements.Add(new MoveElement(element.Location, element.Button, false));
                    }
                    moves = 1;
                    return true;
                }
                
                if (buttonType == ButtonType.Erase)
                {
                    Location eraseButtonLocation;
                    do
                    {
                        // Redrawn until it differs from the Disable's cell; the guard above
                        // ensures at least two spaces exist.
                        eraseButtonLocation = Random.Next(shape.Shape);
                    }
                    while (eraseButtonLocation == newButtonLocation);
                    // An Erase that shape.IsNeighbor reports as the Disable's neighbour in its
                    // facing direction is rejected, and the next protected candidate is tried.
                    if (shape.IsNeighbor(newButtonLocation, eraseButtonLocation, protectedButtonDirection))
                        continue;

                    var newMoveElements = new List<MoveElement>(lastMoveElements.Count + 2);
                    newMoveElements.Add(new MoveElement(newButtonLocation, new Button(ButtonType.Disable, protectedButtonDirection), false));
                    newMoveElements.Add(new MoveElement(eraseButtonLocation, new Button(ButtonType.Erase), true));
                    moveElements = newMoveElements;
                    foreach (var element in lastMoveElements)
                    {
                        moveElements.Add(new MoveElement(element.Location, element.Button, false));
                    }
                    moves = 1;
                    return true;
                }
            }

            return ButtonGenerationFailed(out moveElements, out moves);
        }

        /// <summary>
        /// Proposes an Erase, the actor, at one random cell of the shape, and a sampled second
        /// button at a different random cell. The move adds 1.
        /// </summary>
        private bool TryGenerateErase(Level currentLevel, PuzzleShape shape, List<MoveElement> lastMoveElements, int maxMoves, out List<MoveElement> moveElements, out int moves)
        {
            if (shape.Spaces < 2 || maxMoves < 1)
                return ButtonGenerationFailed(out moveElements, out moves);

            var eraseButtonLocation = Random.Next(shape.Shape);
            var movingButtonLocation = Random.Next(shape.Shape);
            // Redraws until the two cells differ; Spaces of at least 2 is checked first.
            while (movingButtonLocation == eraseButtonLocation)
            {
                movingButtonLocation = Random.Next(shape.Shape);
            }

            // Recorded before the direction is chosen so the loop below can refuse directions that
            // face the Erase along a shared line.
            var sameColumn = movingButtonLocation.X == eraseButtonLocation.X;
            var sameRow = movingButtonLocation.Y == eraseButtonLocation.Y;

            var buttonType = _distribution.Sample();
            switch (buttonType)
            {
                case ButtonType.First:
                case ButtonType.Last:
                // Each when clause draws a fresh random number only if its kind matched. So, for
                // example, an Erase sample is kept only when the draw falls below
                // EraseErasingEraseProbability.
                case ButtonType.Erase when _restrictions.EraseErasingEraseProbability <= Random.NextDouble():
                case ButtonType.Destroy when _restrictions.EraseErasingDestroyProbability <= Random.NextDouble():
                case ButtonType.Swap when _restrictions.EraseErasingSwapProbability <= Random.NextDouble():
                    return ButtonGenerationFailed(out moveElements, out moves);
            }

            Direction? direction = null;
            if (buttonType.Directional())
            {
                var directions = TryGenerateDirectionTowardsExistingButtons(shape, movingButtonLocation);
                foreach (var newDirection in directions)
                {
                    direction = newDirection;
                    // None is not a usable direction and is skipped.
                    if (direction.Value == Direction.None) continue;
                    // In the same column or row, a direction facing the Erase button is rejected.
                    if (sameColumn && (movingButtonLocation.Y < eraseButtonLocation.Y ? direction == Direction.Up : direction == Direction.Down)) continue;
                    if (sameRow && (movingButtonLocation.X < eraseButtonLocation.X ? direction == Direction.Right : direction == Direction.Left)) continue;

                    break;
                }
            }

            var moveElementList = new List<MoveElement>(2);
            moveElementList.Add(new MoveElement(eraseButtonLocation, new Button(ButtonType.Erase), true));
            moveElementList.Add(new MoveElement(movingButtonLocation, new Button(buttonType, direction), false));

            moveElements = moveElementList;
            moves = 1;
            return true;
        }
        
        /// <summary>
        /// Places a Next, the actor, on an empty neighbour of an acting element from the previous
        /// step, facing that element. Follow and First actors are not chosen as targets. The move
        /// adds 1, and only the Next itself is returned.
        /// </summary>
        private bool TryGenerateNext(Level currentLevel, PuzzleShape shape, List<MoveElement> lastMoveElements, int maxMoves, out List<MoveElement> moveElements, out int moves)
        {
            if (shape.Spaces < 1 || maxMoves < 1)
                return ButtonGenerationFailed(out moveElements, out moves);

            var nextTargetLocations = lastMoveElements
                .Where(moveElement => moveElement.Button.Type != ButtonType.Follow)
                .Where(moveElement => moveElement.Button.Type != ButtonType.First)
                .Where(moveElement => moveElement.Actor)
                .Select(moveElement => moveElement.Location);
            
            foreach (var nextLocation in nextTargetLocations.Shuffled())
            {
                if (!shape.TryGetRandomEmptyNeighbor(nextLocation, out var buttonLocation, out var buttonDirection))
                    continue;
                
                // Reversing the direction from target to new cell makes the Next face the button
                // it targets.
                var direction = buttonDirection.Opposite();

                var moveElementList = new List<MoveElement>(1);
                moveElementList.Add(new MoveElement(buttonLocation, new Button(ButtonType.Next, direction), true));
                moveElements = moveElementList;
                moves = 1;
                return true;
            }

            return ButtonGenerationFailed(out moveElements, out moves);
        }

        /// <summary>
        /// Places a Follow, the actor, on an empty neighbour of an acting previous-step element and
        /// faces it back at that element. The previous elements are re-emitted as non-actors. Cells
        /// already followed on the board and the surroundings of a lone NearNothing are excluded,
        /// and placements that clash with neighbouring directions are rejected. The move adds 1.
        /// </summary>
        private bool TryGenerateFollow(Level currentLevel, PuzzleShape shape, List<MoveElement> lastMoveElements, int maxMoves, out List<MoveElement> moveElements, out int moves)
        {
            if (shape.Spaces < 1 || maxMoves < 1)
                return ButtonGenerationFailed(out moveElements, out moves);

            // Every remaining Follow on the current board reserves the cell of its neighbour, so
            // two Follows never target the same button.
            var gameBoard = new GameBoard(currentLevel);
            var invalidFollowLocations = new HashSet<Location>();
            foreach (var gameButton in gameBoard.RemainingButtonsEnumerable())
            {
                if (gameButton.Type == ButtonType.Follow
                    && gameBoard.TryGetNeighbor(gameButton, out var neighbor)
                    && gameBoard.TryGetLocation(neighbor, out var neighborLocation))
                    invalidFollowLocations.Add(neighborLocation);
            }

            // When the previous step placed a NearNothing without an Erase or Destroy, all cells
            // around it, None included, are excluded. That keeps its neighbourhood empty.
            if (lastMoveElements.Any(moveElement => moveElement.Button.Type == ButtonType.NearNothing))
            {
                if (lastMoveElements.All(moveElement => moveElement.Button.Type != ButtonType.Erase) &&
                    lastMoveElements.All(moveElement => moveElement.Button.Type != ButtonType.Destroy))
                {
                    foreach (var lastMoveElement in lastMoveElements)
                    {
                        if (lastMoveElement.Button.Type != ButtonType.NearNothing)
                            continue;

                        foreach (Direction direction in Enum.GetValues(typeof(Direction)))
                        {
                            var loc = lastMoveElement.Location + direction;
                            invalidFollowLocations.Add(loc);
                        }
                    }
                }
            }

            // Last and Next elements, non-actors and reserved cells are dropped before shuffling.
            foreach (var followedElement in lastMoveElements
                .Where(moveElement => moveElement.Button.Type != ButtonType.Last)
                .Where(moveElement => moveElement.Button.Type != ButtonType.Next)
                .Where(moveElement => moveElement.Actor)
                .Where(moveElement => !invalidFollowLocations.Contains(moveElement.Location))
                .Shuffled())
            {
                var followLocation = followedElement.Location;
                if (!shape.TryGetRandomEmptyNeighbor(followLocation, out var buttonLocation, out var buttonDirection))
                    continue;

                // When following a NearNothing, a Follow directly beside it is rejected. Only a
                // neighbour farther along the line is accepted. For example, an empty neighbour
                // found Up at Y+1 is refused, while one found Up at Y+2 passes.
                if (followedElement.Button.Type == ButtonType.NearNothing
                    && (buttonDirection == Direction.Up && followLocation.Y + 1 == buttonLocation.Y
                        || buttonDirection == Direction.Down && followLocation.Y - 1 == buttonLocation.Y
                        || buttonDirection == Direction.Left && followLocation.X - 1 == buttonLocation.X
                        || buttonDirection == Direction.Right && followLocation.X + 1 == buttonLocation.X))
                    continue;

                var buttonDirectionRelativeToButton = buttonDirection.Opposite();

                // A Follow is not placed on the side a followed Destroy points toward.
                if (followedElement.Button.Type == ButtonType.Destroy && buttonDirection == followedElement.Button.Direction)
                    continue;

                // Rejects the cell when any previous directional element on the same column or row
                // points toward it. For example, a button in the same column at a higher or equal
                // Y facing Down counts as pointing at it.
                if (lastMoveElements.Any(moveElement => moveElement.Button.Direction.HasValue && (
                    (moveElement.Location.X == buttonLocation.X && (
                        moveElement.Location.Y >= buttonLocation.Y && moveElement.Button.Direction.Value == Direction.Down
                        || moveElement.Location.Y < buttonLocation.Y && moveElement.Button.Direction.Value == Direction.Up
                    )) || (moveElement.Location.Y == buttonLocation.Y && (
                        moveElement.Location.X >= buttonLocation.X && moveElement.Button.Direction.Value == Direction.Left
                        || moveElement.Location.X < buttonLocation.X && moveElement.Button.Direction.Value == Direction.Right
                    )))))
                    continue;
                
                var moveElementList = new List<MoveElement>(lastMoveElements.Count + 1);
                moveElementList.Add(new MoveElement(buttonLocation, new Button(ButtonType.Follow, buttonDirectionRelativeToButton), true));
                moveElements = moveElementList;
                foreach (var element in lastMoveElements)
                {
                    moveElements.Add(new MoveElement(element.Location, element.Button, false));
                }
                moves = 1;
                return true;
            }
            
            return ButtonGenerationFailed(out moveElements, out moves);
        }
        
        /// <summary>
        /// Places a Twice_First, the actor, at a random cell and counts it as two moves, so it
        /// needs at least two moves of budget. It also passes only when the draw is below
        /// TwiceSolveableBySelfProbability.
        /// </summary>
        private bool TryGenerateTwiceFirst(Level currentLevel, PuzzleShape shape, List<MoveElement> lastMoveElements, int maxMoves, out List<MoveElement> moveElements, out int moves)
        {
            if (shape.Spaces < 1 || maxMoves < 2 || _restrictions.TwiceSolveableBySelfProbability <= Random.NextDouble())
                return ButtonGenerationFailed(out moveElements, out moves);

            var location = Random.Next(shape.Shape);
            var moveElementList = new List<MoveElement>(1);
            moveElementList.Add(new MoveElement(location, new Button(ButtonType.Twice_First), true));
            moveElements = moveElementList;
            moves = 2;
            return true;
        }
        /// <summary>
        /// The one-move counterpart: a Twice_Second, the actor, at a random cell, with no
        /// restriction draw.
        /// </summary>
        private bool TryGenerateTwiceSecond(Level currentLevel, PuzzleShape shape, List<MoveElement> lastMoveElements, int maxMoves, out List<MoveElement> moveElements, out int moves)
        {
            if (shape.Spaces < 1 || maxMoves < 1)
                return ButtonGenerationFailed(out moveElements, out moves);
            
            var location = Random.Next(shape.Shape);
            var moveElementList = new List<MoveElement>(1);
            moveElementList.Add(new MoveElement(location, new Button(ButtonType.Twice_Second), true));
            moveElements = moveElementList;
            moves = 1;
            return true;
        }

        /// <summary>
        /// Needs at least four buttons already on the board. It looks for a shape cell surrounded
        /// on all four sides by buttons, none of them First and none a Disable facing the cell, and
        /// places a directionless Inside there as actor.
        /// </summary>
        private bool TryGenerateInside(Level currentLevel, PuzzleShape shape, List<MoveElement> lastMoveElements, int maxMoves, out List<MoveElement> moveElements, out int moves)
        {
            if (currentLevel.Board.Count < 4 || shape.Spaces < 1 || maxMoves < 1)
                return ButtonGenerationFailed(out moveElements, out moves);

            var locations = new List<Location>(shape.Shape);
            locations.Shuffle();
            for (var i = 0; i < locations.Count; i++) {
                var location = locations[i];
                // Each side is checked with the same rule. A missing button, a First, or a Disable
                // pointing back at the candidate cell rules the cell out.
                if (!currentLevel.Board.TryGetValue(location + Direction.Up, out var buttonUp) || buttonUp.Type == ButtonType.First || (buttonUp.Type == ButtonType.Disable && buttonUp.Direction == Direction.Down))
                    continue;
                if (!currentLevel.Board.TryGetValue(location + Direction.Right, out var buttonRight) || buttonRight.Type == ButtonType.First || (buttonRight.Type == ButtonType.Disable && buttonRight.Direction == Direction.Left))
                    continue;
                if (!currentLevel.Board.TryGetValue(location + Direction.Down, out var buttonDown) || buttonDown.Type == ButtonType.First || (buttonDown.Type == ButtonType.Disable && buttonDown.Direction == Direction.Up))
                    continue;
                if (!currentLevel.Board.TryGetValue(location + Direction.Left, out var buttonLeft) || buttonLeft.Type == ButtonType.First || (buttonLeft.Type == ButtonType.Disable && buttonLeft.Direction == Direction.Right))
                    continue;

                var moveElementList = new List<MoveElement>(1);
                moveElementList.Add(new MoveElement(location, new Button(ButtonType.Inside, null), true));
                moveElements = moveElementList;
                moves = 1;
                return true;
            }

            return ButtonGenerationFailed(out moveElements, out moves);
        }
        /// <summary>
        /// Places a NearNothing, the actor, on a shape cell whose four side cells hold no button on
        /// the current board. It fails when no cell in the shuffled shape qualifies.
        /// </summary>
        private bool TryGenerateNearNothing(Level currentLevel, PuzzleShape shape, List<MoveElement> lastMoveElements, int maxMoves, out List<MoveElement> moveElements, out int moves)
        {
            if (shape.Spaces < 1 || maxMoves < 1)
                return ButtonGenerationFailed(out moveElements, out moves);

            var locations = new List<Location>(shape.Shape);
            locations.Shuffle();
            for (var i = 0; i < locations.Count; i++) {
                var location = locations[i];
                if (currentLevel.Board.TryGetValue(location + Direction.Up, out var _))
                    continue;
                if (currentLevel.Board.TryGetValue(location + Direction.Right, out var _))
                    continue;
                if (currentLevel.Board.TryGetValue(location + Direction.Left, out var _))
                    continue;
                if (currentLevel.Board.TryGetValue(location + Direction.Down, out var _))
                    continue;

                var moveElementList = new List<MoveElement>(1);
                moveElementList.Add(new MoveElement(location, new Button(ButtonType.NearNothing), true));
                moveElements = moveElementList;
                moves = 1;
                return true;
            }

            return ButtonGenerationFailed(out moveElements, out moves);
        }

        /// <summary>
        /// Proposes a Swap placed on a previous-step element's cell, with a copy of that element's
        /// button placed at a random shape cell. The Swap is the actor. Candidates are filtered by
        /// invalid cells gathered from the previous step and from the current board, and by
        /// restriction probabilities. The move adds 1.
        /// </summary>
        private bool TryGenerateSwap(Level currentLevel, PuzzleShape shape, List<MoveElement> lastMoveElements, int maxMoves, out List<MoveElement> moveElements, out int moves)
        {
            // A previous step holding any First button rules out a Swap.
            if (lastMoveElements == null || shape.Spaces < 1 || maxMoves < 1 ||
                lastMoveElements.Count(moveElement => moveElement.Button.Type == ButtonType.First) != 0) {
                return ButtonGenerationFailed(out moveElements, out moves);
            }

            var location = Random.Next(shape.Shape);

            var invalidSwapLocations = new HashSet<Location>();
            // When every previous element is Last or Next, Last cells are protected. Otherwise, if
            // a Follow is present, Destroy and Erase cells are protected instead.
            if (lastMoveElements.Count(moveElement => moveElement.Button.Type == ButtonType.Last) + lastMoveElements.Count(moveElement => moveElement.Button.Type == ButtonType.Next) == lastMoveElements.Count) {
                foreach (var lastMoveElement in lastMoveElements) {
                    if (lastMoveElement.Button.Type == ButtonType.Last)
                        invalidSwapLocations.Add(lastMoveElement.Location);
                }
            } else if (lastMoveElements.Count(moveElement => moveElement.Button.Type == ButtonType.Follow) != 0) {
                foreach (var lastMoveElement in lastMoveElements) {
                    if (lastMoveElement.Button.Type == ButtonType.Destroy || lastMoveElement.Button.Type == ButtonType.Erase)
                        invalidSwapLocations.Add(lastMoveElement.Location);
                }
            }

            var gameBoard = new GameBoard(currentLevel);
            foreach (var gameButton in gameBoard.RemainingButtonsEnumerable()) {
                // Buttons currently disabled on the board cannot be swap targets.
                if (gameButton.DisableCount > 0) {
                    if (gameBoard.TryGetLocation(gameButton, out var gameButtonLocation)) {
                        invalidSwapLocations.Add(gameButtonLocation);
                    }
                    continue;
                } else if (gameButton.Type == ButtonType.Disable || gameButton.Type == ButtonType.Next) {
                    // A Disable or Next is protected when shape.TryGetRandomEmptyNeighbor yields
                    // an empty neighbour of the chosen cell that has a First neighbour in this
                    // button's direction.
                    if (gameBoard.TryGetLocation(gameButton, out var gameButtonLocation) &&
                        shape.TryGetRandomEmptyNeighbor(location, out var emptyNeighbor) &&
                        gameBoard.TryGetNeighbor(emptyNeighbor, gameButton.Direction, out var neighbor) &&
                        neighbor.Type == ButtonType.First) {
                        invalidSwapLocations.Add(gameButtonLocation);
                    }
                    continue;
                } else if (gameButton.Type == ButtonType.Follow) {
                    // A Follow protects the button its relevant neighbour points to, much as the
                    // Follow generator reserves those cells.
                    if (gameButton.TryGetRelevantNeighbor(out var neighbor) &&
                        gameBoard.TryGetLocation(neighbor, out var neighborLocation)) {
                        invalidSwapLocations.Add(neighborLocation);
                    }
                    continue;
                }
            }
            // Follows may be swapped only if the previous step was made of Follows alone or had an
            // acting Follow.
            var canSwapFollows = lastMoveElements.All(lastMoveElement => lastMoveElement.Button.Type == ButtonType.Follow) || lastMoveElements.Any(lastMoveElement => lastMoveElement.Actor && lastMoveElement.Button.Type == ButtonType.Follow);
            foreach (var externalElement in lastMoveElements
                .Where(lastMoveElement => !invalidSwapLocations.Contains(lastMoveElement.Location))
                .Where(lastMoveElement => canSwapFollows || lastMoveElement.Button.Type != ButtonType.Follow)
                .Where(lastMoveElement => lastMoveElement.Button.Type != ButtonType.Disable)
                .Shuffled()) {

                if (externalElement.Button.Type == ButtonType.Swap) {
                    // A Swap targeting another Swap is kept only when the draw falls below
                    // SwapTargetingSwapProbability.
                    if (_restrictions.SwapTargetingSwapProbability <= Random.NextDouble())
                        continue;
                } else {
                    // Non-directional kinds other than NearNothing and Inside use the
                    // non-direction targeting probability.
                    if (!externalElement.Button.Type.Directional()
                        && externalElement.Button.Type != ButtonType.NearNothing
                        && externalElement.Button.Type != ButtonType.Inside
                        && _restrictions.SwapTargetingNonDirectionProbability <= Random.NextDouble())
                        continue;
                }

                if (externalElement.Button.Type == ButtonType.Disable || externalElement.Button.Type == ButtonType.Follow) {
                    // These four checks reject a Disable or Follow target that faces the chosen
                    // cell along a shared column or row.
                    if (externalElement.Location.X == location.X && externalElement.Location.Y < location.Y && externalElement.Button.Direction == Direction.Down)
                        continue;
                    if (externalElement.Location.X == location.X && externalElement.Button.Direction == Direction.Up && location.Y < externalElement.Location.Y)
                        continue;
                    if (externalElement.Location.Y == location.Y && externalElement.Location.X < location.X && externalElement.Button.Direction == Direction.Left)
                        continue;
                    if (externalElement.Location.Y == location.Y && externalElement.Button.Direction == Direction.Right && location.X < externalElement.Location.X)
                        continue;
                }

                var elements = new List<MoveElement>(2);
                // The target's button is copied to the chosen cell, and the Swap takes the
                // target's old cell.
                elements.Add(new MoveElement(location, externalElement.Button));
                elements.Add(new MoveElement(externalElement.Location, new Button(ButtonType.Swap), true));
                moveElements = elements;
                moves = 1;
                return true;
            }

            return ButtonGenerationFailed(out moveElements, out moves);
        }

        /// <summary>
        /// Lock always fails when sampled directly; a Lock only appears as the partner of a Key.
        /// </summary>
        private bool TryGenerateLock(Level currentLevel, PuzzleShape shape,  List<MoveElement> lastMoveElements, int maxMoves, out List<MoveElement> moveElements, out int moves)
            => ButtonGenerationFailed(out moveElements, out moves);

        /// <summary>
        /// Places a First only when exactly one move of budget remains, so a First can only be the
        /// final step. The cell must not have a neighbour holding a Disable that faces back at it.
        /// </summary>
        private bool TryGenerateFirst(Level currentLevel, PuzzleShape shape, List<MoveElement> lastMoveElements, int maxMoves, out List<MoveElement> moveElements, out int moves)
        {
            if (shape.Spaces < 1 || maxMoves != 1)
                return ButtonGenerationFailed(out moveElements, out moves);

            var locations = new List<Location>(shape.Shape);
            locations.Shuffle();
            for (var i = 0; i < locations.Count; i++)
            {
                var location = locations[i];
                var neighborDisables = false;
                // Every direction except None is tested; finding one facing Disable moves on to
                // the next shuffled cell.
                foreach (var direction in Enum.GetValues(typeof(Direction))
                    .OfType<Direction>()
                    .Where(direction => direction != Direction.None))
                {
                    if (shape.TryGetExistingNeighbor(location, direction, out var button)
                        && currentLevel.Board.TryGetValue(button, out var buttonDisable)
                        && buttonDisable.Type == ButtonType.Disable
                        && buttonDisable.Direction.HasValue
                        && buttonDisable.Direction.Value == direction.Opposite())
                    {
                        neighborDisables = true;
                        break;
                    }
                }

                if (!neighborDisables)
                {
                    var moveElementList = new List<MoveElement>(1);
                    moveElementList.Add(new MoveElement(location, new Button(ButtonType.First), true));
                    moveElements = moveElementList;
                    moves = 1;
                    return true;
                }
            }

            return ButtonGenerationFailed(out moveElements, out moves);
        }

        /// <summary>
        /// Places a Last, the actor, only while the board is still empty, so it can only be the
        /// first button generated.
        /// </summary>
        private bool TryGenerateLast(Level currentLevel, PuzzleShape shape, List<MoveElement> lastMoveElements, int maxMoves, out List<MoveElement> moveElements, out int moves)
        {
            if (currentLevel.Board.Count > 0 || shape.Spaces < 1 || maxMoves < 1)
                return ButtonGenerationFailed(out moveElements, out moves);
            var location = Random.Next(shape.Shape);
            var moveElementList = new List<MoveElement>(1);
            moveElementList.Add(new MoveElement(location, new Button(ButtonType.Last), true));
            moveElements = moveElementList;
            moves = 1;
            return true;
        }

        /// <summary>
        /// Needs a second sample that comes out as Lock. It places a Key, the actor, and a Lock,
        /// not acting, on two different random cells for one move.
        /// </summary>
        private bool TryGenerateKey(Level currentLevel, PuzzleShape shape, List<MoveElement> lastMoveElements, int maxMoves, out List<MoveElement> moveElements, out int moves)
        {
            if (shape.Spaces >= 2 && maxMoves >= 1 && _distribution.Sample() == ButtonType.Lock)
            {
                var buttonLocation = Random.Next(shape.Shape);
                Location lockLocation;
                do
                {
                    lockLocation = Random.Next(shape.Shape);
                }
                while (lockLocation == buttonLocation);
                var moveElementList = new List<MoveElement>(2);
                moveElementList.Add(new MoveElement(buttonLocation, new Button(ButtonType.Key), true));
                moveElementList.Add(new MoveElement(lockLocation, new Button(ButtonType.Lock), false));
                moveElements = moveElementList;
                moves = 1;
                return true;
            }

            return ButtonGenerationFailed(out moveElements, out moves);
        }
        /// <summary>
        /// Two samples go into a set, so duplicate samples collapse. Solid plus Half with three
        /// moves and three spaces gives two Halfs, both actors, and a non-acting Solid for 3 moves.
        /// A Half alone gives just the two Halfs for 2 moves. For example, samples Half and Half
        /// give the set {Half}, so the two-move branch applies.
        /// </summary>
        private bool TryGenerateHalf(Level currentLevel, PuzzleShape shape, List<MoveElement> lastMoveElements, int maxMoves, out List<MoveElement> moveElements, out int moves)
        {
            var sampledTypes = new HashSet<ButtonType>();
            sampledTypes.Add(_distribution.Sample());
            sampledTypes.Add(_distribution.Sample());

            if (maxMoves >= 3 && shape.Spaces >= 3 &&
                sampledTypes.Contains(ButtonType.Solid) &&
                sampledTypes.Contains(ButtonType.Half))
            {
                var half1Location = Random.Next(shape.Shape);
                Location half2Location;
                do
                {
                    half2Location = Random.Next(shape.Shape);
                }
                while(half1Location == half2Location);
                Location solidLocation;
                // Redrawn until the Solid avoids both Half cells; three spaces are required above.
                do {
                    solidLocation = Random.Next(shape.Shape);
                }
                while(half1Location == solidLocation || half2Location == solidLocation);
                var moveElementList = new List<MoveElement>();
                moveElementList.Add(new MoveElement(half1Location, new Button(ButtonType.Half), true));
                moveElementList.Add(new MoveElement(half2Location, new Button(ButtonType.Half), true));
                moveElementList.Add(new MoveElement(solidLocation, new Button(ButtonType.Solid), false));
                moveElements = moveElementList;
                moves = 3;
                return true;
            }
            if (maxMoves >= 2 && shape.Spaces >= 2 &&
                sampledTypes.Contains(ButtonType.Half))
            {
                var half1Location = Random.Next(shape.Shape);
                Location half2Location;
                do
                {
                    half2Location = Random.Next(shape.Shape);
                }
                while (half1Location == half2Location);
                var moveElementList = new List<MoveElement>(2);
                moveElementList.Add(new MoveElement(half1Location, new Button(ButtonType.Half), true));
                moveElementList.Add(new MoveElement(half2Location, new Button(ButtonType.Half), true));
                moveElements = moveElementList;
                moves = 2;
                return true;
            }
            // The helper's return value is ignored; the helper fills both out values, and false is
            // returned explicitly.
            ButtonGenerationFailed(out moveElements, out moves);
            return false;
        }
        /// <summary>
        /// After the restriction draw, an Empty sample gives a Solid and an Empty worth two moves.
        /// Otherwise a single Solid worth one move is placed.
        /// </summary>
        private bool TryGenerateSolid(Level currentLevel, PuzzleShape shape, List<MoveElement> lastMoveElements, int maxMoves, out List<MoveElement> moveElements, out int moves)
        {
            // Fails outright unless the draw is below SolidSolveableBySelfProbability, before the
            // budget or any second sample is looked at.
            if (_restrictions.SolidSolveableBySelfProbability <= Random.NextDouble())
                return ButtonGenerationFailed(out moveElements, out moves);

            if (maxMoves >= 2 && shape.Spaces >= 2 && _distribution.Sample() == ButtonType.Empty)
            {
                var solidLocation = Random.Next(shape.Shape);
                Location emptyLocation;
                do
                {
                    emptyLocation = Random.Next(shape.Shape);
                }
                while (emptyLocation == solidLocation);
                var moveElementList = new List<MoveElement>(2);
                // Built without the Actor argument; the Empty placed next to it is the one marked
                // as actor.
                moveElementList.Add(new MoveElement(solidLocation, new Button(ButtonType.Solid)));
                moveElementList.Add(new MoveElement(emptyLocation, new Button(ButtonType.Empty), true));
                moveElements = moveElementList;
                moves = 2;
                return true;
            }
            // The fallback when no Empty was sampled or the budget or space is too small for the
            // pair.
            if (maxMoves >= 1 && shape.Spaces >= 1)
            {
                var solidLocation = Random.Next(shape.Shape);
                var moveElementList = new List<MoveElement>(1);
                moveElementList.Add(new MoveElement(solidLocation, new Button(ButtonType.Solid), true));
                moveElements = moveElementList;
                moves = 1;
                return true;
            }
            return ButtonGenerationFailed(out moveElements, out moves);
        }
        /// <summary>
        /// Empty always fails when sampled directly; it only appears through the Solid generator.
        /// </summary>
        private bool TryGenerateEmpty(Level currentLevel, PuzzleShape shape, List<MoveElement> lastMoveElements, int maxMoves, out List<MoveElement> moveElements, out int moves)
            => ButtonGenerationFailed(out moveElements, out moves);

        /// <summary>
        /// Fills both out parameters with null and 0 so each failure path can return in one
        /// expression.
        /// </summary>
        private static bool ButtonGenerationFailed(out List<MoveElement> moveElements, out int moves)
        {
            moveElements = null;
            moves = 0;
            return false;
        }
    }
}

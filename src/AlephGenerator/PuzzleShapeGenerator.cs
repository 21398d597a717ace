/*
 * Builds the set of board cells a puzzle will occupy, according to a chosen layout style and a
 * move count. The constructor checks its arguments and fixes the final cell count once, adding
 * random extra moves and capping the total at MaxMoves. Generate then dispatches to one shape
 * routine per layout. Every routine collects cells in a HashSet of Location until it holds at
 * least that many, then wraps them in a PuzzleShape. All randomness comes from the one IRandom, so
 * a seeded IRandom gives repeatable shapes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AlephGenerator.Models;
using Assets.Scripts.Core.Extension;
using Assets.Scripts.Core.Random;
using Assets.Scripts.Extensions;
using Assets.Scripts.Models;
using UnityEngine;

namespace Assets.Scripts.AlephGenerator
{
    public sealed class PuzzleShapeGenerator
    {
        /// <summary>
        /// Every Direction value except None; the crossroads and diagonals routines pick their arm
        /// direction from this.
        /// </summary>
        private static readonly Direction[] AllDirections = Enum.GetValues(typeof(Direction))
            .OfType<Direction>()
            .Where(direction => direction != Direction.None)
            .ToArray();

        /// <summary>
        /// The same non-None directions, used for one-step neighbor lookups and for the snake's
        /// starting heading.
        /// </summary>
        private static readonly Direction[] ValidDirections = AllDirections
            .Where(direction => direction != Direction.None)
            .ToArray();

        private readonly PuzzleLayout _layout;
        /// <summary>
        /// Final cell count, already raised by the random extra and capped at MaxMoves; every
        /// Generate call reuses it.
        /// </summary>
        private readonly int _targetMoveCount;
        private readonly IRandom _random;

        /// <summary>
        /// Upper limit on the cell count; reaching it makes Generate return the whole board.
        /// </summary>
        private int MaxMoves => 40;

        /// <summary>
        /// Throws ArgumentException when the move count is zero or negative, or when the layout is
        /// Undefined.
        /// </summary>
        public PuzzleShapeGenerator(PuzzleLayout layout, int targetMoveCount, IRandom random = null)
        {
            if (targetMoveCount <= 0)
            {
                throw new ArgumentException(nameof(targetMoveCount));
            }

            _layout = layout;
            if (layout == PuzzleLayout.Undefined)
            {
                throw new ArgumentException(nameof(layout));
            }

            _random = random ?? PcgRandom.Instance;

            // The extra moves depend on the layout. Mirrored adds exactly 1 when the request is 1,
            // and otherwise adds a draw from _random.Next with about a third of the request as its
            // argument: 9 gives Next(3). Every other layout adds a draw from Next(targetMoveCount
            // + 1). A sum above 40 is clipped to 40.
            _targetMoveCount = Math.Min(
                MaxMoves,
                targetMoveCount + (_layout == PuzzleLayout.Mirrored
                    ? targetMoveCount <= 1
                        ? 1
                        : _random.Next((int)Math.Round((float)targetMoveCount / 3))
                    : _random.Next(targetMoveCount + 1)));
        }

        /// <summary>
        /// Each call draws fresh random values, so repeated calls on one instance give different
        /// shapes of the same target size.
        /// </summary>
        public PuzzleShape Generate()
        {
            // A count at the cap overrides the layout, so even a Mirrored or Snake request then
            // fills the whole board.
            if (_targetMoveCount == MaxMoves)
            {
                return GenerateWholeBoard();
            }

            switch (_layout)
            {
                case PuzzleLayout.Perfect:
                    return GenerateWholeBoard();
                case PuzzleLayout.Mirrored:
                    return GenerateMirrored(_targetMoveCount);
                case PuzzleLayout.Rectangular:
                    return GenerateRectangular(_targetMoveCount);
                case PuzzleLayout.Tight:
                    return GenerateTight(_targetMoveCount);
                case PuzzleLayout.Connected:
                    return GenerateConnected(_targetMoveCount);
                case PuzzleLayout.Random:
                    return GenerateRandom(_targetMoveCount);
                case PuzzleLayout.Snake:
                    return GenerateSnake(_targetMoveCount);
                case PuzzleLayout.Disperse:
                    return GenerateDisperse(_targetMoveCount);
                case PuzzleLayout.Islands:
                    return GenerateIslands(_targetMoveCount);
                case PuzzleLayout.Crossroads:
                    return GenerateCrossroads(_targetMoveCount);
                case PuzzleLayout.Diagonals:
                    return GenerateDiagonals(_targetMoveCount);
                default:
                    throw new ArgumentException($"Currently can't generate shapes for layout {_layout}.");
            }
        }

        /// <summary>
        /// Scatters random start cells and grows a straight arm from each one until the set reaches
        /// the target. Arms can cross or overlap earlier ones, and the last arm can push the count
        /// past the target.
        /// </summary>
        private PuzzleShape GenerateCrossroads(int targetMoveCount)
        {
            var puzzleLocations = new HashSet<Location>();

            while (puzzleLocations.Count < targetMoveCount)
            {
                var nextPathStart = NewLocation();

                puzzleLocations.Add(nextPathStart);

                // The start cell is added even when the arm ends up empty, so every pass grows the
                // set by at least one new cell or repeats an old one.
                var arm = _random.Next(AllDirections);

                // The literals 7 and 4 act as the highest row and column indices here. An arm
                // heading Up from Y = 5 has room for 2 steps.
                var remainingMoveSpaceInDirection = arm switch
                {
                    Direction.Up => 7 - nextPathStart.Y,
                    Direction.Down => nextPathStart.Y,
                    Direction.Right => 4 - nextPathStart.X,
                    Direction.Left => nextPathStart.X,
                    Direction.None => 0,
                    _ => 0,
                };

                if (remainingMoveSpaceInDirection > 0)
                {
                    // The arm length is drawn below or up to the room that is left, and it can be
                    // zero.
                    var armLength = _random.Next(remainingMoveSpaceInDirection);
                    var nextArmLocation = nextPathStart;

                    for (var i = 0; i < armLength; i++)
                    {
                        nextArmLocation = arm switch
                        {
                            Direction.Up => new Location(nextArmLocation.X, nextArmLocation.Y + 1),
                            Direction.Right => new Location(nextArmLocation.X + 1, nextArmLocation.Y),
                            Direction.Down => new Location(nextArmLocation.X, nextArmLocation.Y - 1),
                            Direction.Left => new Location(nextArmLocation.X - 1, nextArmLocation.Y),
                            _ => Location.Invalid,
                        };

                        // Ends the arm at the first step that Level.InDefaultBounds rejects.
                        if (!Level.InDefaultBounds(ref nextArmLocation))
                        {
                            break;
                        }

                        _ = puzzleLocations.Add(nextArmLocation);
                    }
                }
            }

            return new(puzzleLocations);
        }

        /// <summary>
        /// Works like the crossroads routine, but each arm steps diagonally. Up moves +X+Y, Right
        /// moves +X−Y, Down moves −X−Y and Left moves −X+Y.
        /// </summary>
        private PuzzleShape GenerateDiagonals(int targetMoveCount)
        {
            var puzzleLocations = new HashSet<Location>();

            while (puzzleLocations.Count < targetMoveCount)
            {
                var nextDiagonalStart = NewLocation();

                puzzleLocations.Add(nextDiagonalStart);

                var arm = _random.Next(AllDirections);

                // The room for each diagonal is the smaller of the two axis limits it approaches.
                // Up from (3, 2) gives min(5, 1) = 1.
                var remainingMoveSpaceInDirection = arm switch
                {
                    Direction.Up => Math.Min(7 - nextDiagonalStart.Y, 4 - nextDiagonalStart.X),
                    Direction.Down => Math.Min(nextDiagonalStart.Y, nextDiagonalStart.X),
                    Direction.Right => Math.Min(nextDiagonalStart.Y, 4 - nextDiagonalStart.X),
                    Direction.Left => Math.Min(7 - nextDiagonalStart.Y, nextDiagonalStart.X),
                    Direction.None => 0,
                    _ => 0,
                };

                if (remainingMoveSpaceInDirection > 0)
                {
                    var diagonalLength = _random.Next(remainingMoveSpaceInDirection);
                    var nextArmLocation = nextDiagonalStart;

                    for (var i = 0; i < diagonalLength; i++)
                    {
                        nextArmLocation = arm switch
                        {
                            Direction.Up => new Location(nextArmLocation.X + 1, nextArmLocation.Y + 1),
                            Direction.Right => new Location(nextArmLocation.X + 1, nextArmLocation.Y - 1),
                            Direction.Down => new Location(nextArmLocation.X - 1, nextArmLocation.Y - 1),
                            Direction.Left => new Location(nextArmLocation.X - 1, nextArmLocation.Y + 1),
                            _ => Location.Invalid,
                        };

                        if (!Level.InDefaultBounds(ref nextArmLocation))
                        {
                            break;
                        }

                        _ = puzzleLocations.Add(nextArmLocation);
                    }
                }
            }

            return new(puzzleLocations);
        }

        /// <summary>
        /// Unions a random number of compact blobs, each made by GenerateTight from its own random
        /// start. Blobs may overlap or touch, so the final count can land above the target.
        /// </summary>
        private PuzzleShape GenerateIslands(int targetMoveCount)
        {
            // The number of islands comes from _random.Next(2, 10).
            var numIslands = _random.Next(2, 10);

            var puzzleLocations = new HashSet<Location>();

            for (var i = 0; i < numIslands; i++)
            {
                // The target is split evenly, and the remainder goes one extra cell at a time to
                // the first islands. With 11 cells and 3 islands that gives 4, 4 and 3.
                var approximateMovesForChunk = targetMoveCount / numIslands;

                if (numIslands * approximateMovesForChunk != targetMoveCount)
                {
                    // Scale up a few of these islands to get to the target move count
                    var modSize = targetMoveCount % numIslands;

                    if (i < modSize)
                    {
                        approximateMovesForChunk += 1;
                    }
                }

                // Each island's size is then jittered to a draw between half and double its share.
                approximateMovesForChunk = _random.Next(approximateMovesForChunk / 2, approximateMovesForChunk * 2);

                foreach (var location in GenerateTight(approximateMovesForChunk).Shape)
                {
                    _ = puzzleLocations.Add(location);
                }

                // Stops early once the union already meets the target. Overlapping islands can
                // make this arrive later than the shares suggest.
                if (targetMoveCount <= puzzleLocations.Count)
                {
                    break;
                }

                // After the last planned island, extra tight blobs are added, each one cell larger
                // than the one before, until the target is reached.
                if (i == numIslands - 1)
                {
                    while (puzzleLocations.Count < targetMoveCount)
                    {
                        foreach (var location in GenerateTight(approximateMovesForChunk++).Shape)
                        {
                            _ = puzzleLocations.Add(location);
                        }
                    }
                }
            }

            return new(puzzleLocations);
        }

        /// <summary>
        /// Spreads cells out. Each pick prefers an unused cell with few already-chosen neighbors,
        /// so the shape tends to avoid clumps.
        /// </summary>
        private PuzzleShape GenerateDisperse(int targetMoveCount)
        {
            // Every board cell starts with a count of zero. Each count records how many chosen
            // cells sit next to that cell.
            var locationToNumNeighbors = new Dictionary<Location, int>(MaxMoves);
            for (var x = 0; x < Level.DefaultColumns; x++)
            {
                for (var y = 0; y < Level.DefaultRows; y++)
                {
                    locationToNumNeighbors[new Location(x, y)] = 0;
                }
            }

            // Cells are added in order, so their neighbors' counts must rise before the next pick
            // reads them.
            var firstLocation = NewLocation();

            foreach (var direction in ValidDirections)
            {
                var neighborLocation = firstLocation + direction;

                if (Level.InDefaultBounds(ref neighborLocation))
                {
                    locationToNumNeighbors[neighborLocation]++;
                }
            }

            var locations = new HashSet<Location> { firstLocation };

            while (locations.Count < targetMoveCount)
            {
                // Sorts the unused cells by neighbor count plus a random 0–2 jitter evaluated
                // during the sort. A cell with one neighbor can therefore still beat one with
                // none.
                var location = locationToNumNeighbors
                    .Where(locationAndNeighborCount => !locations.Contains(locationAndNeighborCount.Key))
                    .OrderBy(a => a.Value + _random.Next(0, 3))
                    .Select(a => a.Key)
                    .First();

                foreach (var direction in ValidDirections)
                {
                    var neighborLocation = location + direction;

                    if (Level.InDefaultBounds(ref neighborLocation))
                    {
                        locationToNumNeighbors[neighborLocation]++;
                    }
                }

                _ = locations.Add(location);
            }

            return new(locations);
        }

        /// <summary>
        /// Walks a path from a random head, recording each cell it visits. Revisited cells add
        /// nothing, so the walk continues until enough distinct cells are covered.
        /// </summary>
        private PuzzleShape GenerateSnake(int targetMoveCount)
        {
            var snakeHead = NewLocation();

            var puzzleLocations = new HashSet<Location>
            {
                snakeHead,
            };

            // The turn direction is fixed for the whole snake, so it curls one way and never
            // zigzags.
            var turnsClockwise = _random.NextBool();
            var nextDirection = _random.Next(ValidDirections);

            var nextLocation = snakeHead;

            while (puzzleLocations.Count < targetMoveCount)
            {
                // On each step there is a one-in-four chance to rotate the heading by one turn in
                // the chosen direction.
                nextDirection = _random.NextDouble() < 0.25
                    ? turnsClockwise
                        ? nextDirection.NextClockwise()
                        : nextDirection.NextCounterClockwise()
                    : nextDirection;

                var nextSnakeLocation = nextLocation + nextDirection;
                // A step off the board leaves the position unchanged and retries. A later turn
                // eventually points the snake back inside.
                if (!Level.InDefaultBounds(ref nextSnakeLocation))
                {
                    continue;
                }

                _ = puzzleLocations.Add(nextSnakeLocation);

                nextLocation = nextSnakeLocation;
            }

            return new(puzzleLocations);
        }

        /// <summary>
        /// Adds random cells together with their reflected copies, so the shape is symmetric. Each
        /// pass can add up to four cells, so the count may overshoot the target.
        /// </summary>
        private PuzzleShape GenerateMirrored(int targetMoveCount)
        {
            // Mode 0 mirrors left-right, 1 mirrors top-bottom and 2 does both. Any other value
            // does neither, which leaves only the point reflection below.
            var mirrorMode = _random.Next(0, 4);
            var mirrorHorizontally = mirrorMode is 0 or 2;
            var mirrorVertically = mirrorMode is 1 or 2;

            var puzzleLocations = new HashSet<Location>();

            while (puzzleLocations.Count < targetMoveCount)
            {
                var x = _random.Next(0, Level.DefaultColumns);
                var y = _random.Next(0, Level.DefaultRows);

                var aLocation = new Location(x, y);
                _ = puzzleLocations.Add(aLocation);

                if (mirrorHorizontally)
                {
                    var bLocation = new Location(Level.DefaultColumns - 1 - x, y);
                    _ = puzzleLocations.Add(bLocation);
                }

                if (mirrorVertically)
                {
                    var bLocation = new Location(x, Level.DefaultRows - 1 - y);
                    _ = puzzleLocations.Add(bLocation);
                }

                // True when both mirrors are on, which completes four-way symmetry, or when
                // neither is on, which gives 180° rotational symmetry.
                if (mirrorHorizontally == mirrorVertically)
                {
                    var bLocation = new Location(Level.DefaultColumns - 1 - x, Level.DefaultRows - 1 - y);
                    _ = puzzleLocations.Add(bLocation);
                }
            }

            return new(puzzleLocations);
        }

        /// <summary>
        /// Finds a rectangle with at least 2 rows and 2 columns whose area equals the target, or
        /// the largest such area below it. It places the rectangle at random, then grows random
        /// edge cells until the target count is reached.
        /// </summary>
        private PuzzleShape GenerateRectangular(int targetMoveCount)
        {
            int? xSize = null;
            int? ySize = null;
            const int MinRectSize = 2; // smaller than this is a line

            // Targets below 4 are raised to 4, which yields a 2×2 block.
            if (targetMoveCount < 4)
            {
                // 2x2 is the smallest real rectangle
                targetMoveCount = 4;
            }

            // Tries the full target first, then one cell fewer each time, until some height
            // divides the remaining count exactly. For 7, heights 2 and 3 both fail, so the loop
            // falls back to 6, a 3×2 block, and the edge filler later adds the 7th cell.
            for (var moveCountReduction = 0; moveCountReduction < targetMoveCount && !xSize.HasValue; moveCountReduction++)
            {
                var remainingMoves = targetMoveCount - moveCountReduction;
                // Candidate heights run from 2 up to about the square root of the remaining count.
                // For 6, round(2.45) + 1 = 3 gives the single height 2.
                var iterations = (int)Math.Round(Math.Sqrt(remainingMoves)) + 1;
                if (iterations <= MinRectSize)
                {
                    continue;
                }

                // Heights are shuffled, so either orientation can win when several fit.
                var possibleYSizes = new int[iterations - MinRectSize];

                for (var i = 0; i < possibleYSizes.Length; i++)
                {
                    possibleYSizes[i] = MinRectSize + i;
                }

                possibleYSizes.Shuffle();

                for (var j = 0; j < possibleYSizes.Length; j++)
                {
                    var possibleYSize = possibleYSizes[j];
                    // Integer division; the check below rejects any height that leaves a
                    // remainder, or that makes either side reach the board's row or column count.
                    var possibleXSize = remainingMoves / possibleYSize;

                    if (possibleXSize * possibleYSize != remainingMoves ||
                        possibleYSize >= Level.DefaultRows ||
                        possibleXSize >= Level.DefaultColumns ||
                        possibleXSize <= 0)
                    {
                        // Must fill the target number of moves exactly and not go off the grid
                        continue;
                    }

                    xSize = possibleXSize;
                    ySize = possibleYSize;
                    break;
                }
            }

            // Reached only when no reduction down to a single cell produced a fitting rectangle.
            if (!xSize.HasValue)
            {
                throw new ArgumentException($"Failed to generate rectangular puzzle of size {targetMoveCount}.");
            }

            // Start offsets are drawn so that the rectangle's width and height are taken from the
            // board size. Cells that still fall outside the bounds are skipped.
            var startColumn = _random.Next(0, Level.DefaultColumns - xSize.Value + 1);
            var startRow = _random.Next(0, Level.DefaultRows - ySize.Value + 1);

            var puzzleLocations = new HashSet<Location>();

            for (var x = startColumn; x < startColumn + xSize.Value; x++)
            {
                for (var y = startRow; y < startRow + ySize.Value; y++)
                {
                    var newLocation = new Location(x, y);
                    if (!Level.InDefaultBounds(ref newLocation))
                    {
                        continue;
                    }

                    _ = puzzleLocations.Add(newLocation);
                }
            }

            // Add some minor randomness to the edges
            while (puzzleLocations.Count < targetMoveCount)
            {
                // Grows the shape from a random existing cell in a random direction. Off-board or
                // duplicate picks add nothing, and the loop simply draws again.
                var location = _random.Next(puzzleLocations);
                var direction = _random.Next(ValidDirections);

                var newLocation = location + direction;

                if (Level.InDefaultBounds(ref newLocation))
                {
                    _ = puzzleLocations.Add(newLocation);
                }
            }

            return new(puzzleLocations);
        }

        /// <summary>
        /// Grows one connected blob. It keeps a frontier of unused neighbors and always takes the
        /// frontier cell nearest the blob's current centroid. Because the frontier persists, growth
        /// can resume beside older cells rather than only at the newest cell.
        /// </summary>
        private PuzzleShape GenerateTight(int targetMoveCount)
        {
            var firstLocation = NewLocation();

            var puzzleLocations = new HashSet<Location>
            {
                firstLocation,
            };

            var possibleNewLocations = new HashSet<Location>();

            var moveLocation = firstLocation;

            // Starts at 1 because the first cell is already in the set. A target of 1 or less
            // returns just the start cell.
            for (var i = 1; i < targetMoveCount; i++)
            {
                // The centroid is recomputed each step from all chosen cells.
                var averageLocation = puzzleLocations.Average();
                foreach (var direction in ValidDirections)
                {
                    var possibleNewLocation = moveLocation + direction;
                    if (!Level.InDefaultBounds(ref possibleNewLocation) || puzzleLocations.Contains(possibleNewLocation))
                    {
                        continue;
                    }

                    _ = possibleNewLocations.Add(possibleNewLocation);
                }

                // Ties in distance are broken by the set's enumeration order, because OrderBy
                // keeps input order for equal keys.
                var newLocation = possibleNewLocations
                    .OrderBy(possibleNewLocation => (possibleNewLocation - averageLocation).sqrMagnitude)
                    .First();

                // The chosen cell leaves the frontier, so it cannot be picked again.
                _ = possibleNewLocations.Remove(newLocation);
                moveLocation = newLocation;

                _ = puzzleLocations.Add(newLocation);
            }

            return new(puzzleLocations);
        }

        /// <summary>
        /// Same frontier growth as GenerateTight, but each step picks a random frontier cell, which
        /// gives looser, branching connected shapes.
        /// </summary>
        private PuzzleShape GenerateConnected(int targetMoveCount)
        {
            var firstLocation = NewLocation();

            var puzzleLocations = new HashSet<Location>
            {
                firstLocation,
            };

            var possibleNewLocations = new HashSet<Location>();

            var moveLocation = firstLocation;

            for (var i = 1; i < targetMoveCount; i++)
            {
                foreach (var direction in ValidDirections)
                {
                    var possibleNewLocation = moveLocation + direction;
                    if (!Level.InDefaultBounds(ref possibleNewLocation) || puzzleLocations.Contains(possibleNewLocation))
                    {
                        continue;
                    }

                    _ = possibleNewLocations.Add(possibleNewLocation);
                }

                // Any frontier cell may be chosen, including one next to a much earlier cell, so
                // the shape stays connected without being a single path.
                var newLocation = _random.Next(possibleNewLocations);
                _ = possibleNewLocations.Remove(newLocation);
                _ = puzzleLocations.Add(newLocation);
                moveLocation = newLocation;
            }

            return new(puzzleLocations);
        }

        /// <summary>
        /// Picks distinct cells uniformly from the whole board, with no regard to adjacency.
        /// </summary>
        private PuzzleShape GenerateRandom(int targetMoveCount)
        {
            var candidateLocations = new List<Location>(MaxMoves);
            for (var x = 0; x < Level.DefaultColumns; x++)
            {
                for (var y = 0; y < Level.DefaultRows; y++)
                {
                    candidateLocations.Add(new(x, y));
                }
            }

            var firstLocation = NewLocation();
            var puzzleLocations = new HashSet<Location>
            {
                firstLocation,
            };
            // The start cell is removed from the candidates so that later draws cannot pick it
            // again.
            _ = candidateLocations.Remove(firstLocation);

            // Each draw removes its cell from the list, so every pass adds exactly one new cell.
            while (puzzleLocations.Count < targetMoveCount)
            {
                var randomListIndex = _random.Next(candidateLocations.Count);
                var newLocation = candidateLocations[randomListIndex];

                _ = puzzleLocations.Add(newLocation);
                candidateLocations.RemoveAt(randomListIndex);
            }

            return new(puzzleLocations);
        }

        /// <summary>
        /// Every cell of the DefaultColumns by DefaultRows board, in column-major order.
        /// </summary>
        private PuzzleShape GenerateWholeBoard()
        {
            var candidateLocations = new List<Location>(MaxMoves);
            for (var x = 0; x < Level.DefaultColumns; x++)
            {
                for (var y = 0; y < Level.DefaultRows; y++)
                {
                    candidateLocations.Add(new(x, y));
                }
            }

            return new(candidateLocations);
        }

        /// <summary>
        /// A random board cell whose column is drawn with DefaultColumns and whose row is drawn
        /// with DefaultRows as the argument to _random.Next.
        /// </summary>
        private Location NewLocation()
            => new(_random.Next(Level.DefaultColumns), _random.Next(Level.DefaultRows));
    }
}

/*
 * Checks the endless-mode solver end to end. LoadBundle turns the bundled genome file into one
 * comparer per sort type. Solve hands those comparers to an EnumerateSolver and runs it to the
 * end. Replay plays any returned moves on a fresh board, so the game rules check the result rather
 * than the solver itself. A third test checks the bundle on its own by sorting a small board's
 * buttons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.AlphaGo.Comparers;
using Assets.Scripts.AlphaGo.Models;
using Assets.Scripts.AlphaGo.Solver;
using Assets.Scripts.Core.Serialization;
using Assets.Scripts.Game;
using Assets.Scripts.Models;
using Xunit;
using Button = Assets.Scripts.Game.Button;

namespace Scripts.Tests
{
    public class SolverTests
    {
        /// <summary>The bundle as Genome builds it from the genome file.</summary>
        internal static ButtonComparerBundle LoadBundle()
        {
            // The genome is read from the test output folder, so Genome.json must be copied under
            // StreamingAssets there, or every test in this class fails here.
            var json = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "Genome.json"));
            // Each chromosome entry becomes an AggregatedButtonComparer under the same key, so the
            // bundle holds exactly the keys the file provides.
            var comparers = json.JsonDeserialize<ButtonChromosomeJson>().ToChromosome()
                .ToDictionary(pair => pair.Key, pair => new AggregatedButtonComparer(pair.Value));
            return new ButtonComparerBundle(comparers);
        }

        /// <summary>Runs the solver as endless mode does and returns its solution, or null.</summary>
        internal static Solution Solve(Level level)
        {
            var bundle = LoadBundle().ComparersBySortType;
            var solver = new EnumerateSolver(level);
            // Number ordering uses the ascending and descending comparers. Only Twice_First and
            // Swap buttons get their own comparer in this map.
            var walker = solver.EnumeratorSolve(bundle[SortType.NumberAsc], bundle[SortType.NumberDesc],
                new Dictionary<ButtonType, IComparer<Button>> {
                    [ButtonType.Twice_First] = bundle[SortType.ButtonFirst],
                    [ButtonType.Swap] = bundle[SortType.ButtonRandom],
                });
            // The loop body is empty on purpose: each MoveNext advances the search, and Solution
            // is read only after the walk has finished.
            while (walker.MoveNext()) {
            }
            return solver.Solution;
        }

        /// <summary>Plays the moves on a fresh board through Tap and InteractWith.</summary>
        internal static GameBoard Replay(Level level, IEnumerable<Move> moves)
        {
            var board = new GameBoard(level);
            foreach (var move in moves) {
                board.TryGetButton(move.SourceLocation, out var source);
                Button target = null;
                // A move with no interacted location is a tap. Otherwise the second button is
                // looked up and the move is an interaction.
                if (move.InteractedLocation is Location targetLocation) {
                    board.TryGetButton(targetLocation, out target);
                }
                // Legality is asserted before MakeMove, so a move the rules reject fails the test
                // at that step instead of being applied.
                Assert.True(target == null ? source.CanTap : source.CanInteractWith(target));
                board.MakeMove(target == null ? source.Tap() : source.InteractWith(target));
            }
            return board;
        }

        [Fact]
        public void SolvesALevelAndTheMovesReplay()
        {
            var level = GameRulesTests.Board(5, (0, 0, ButtonType.First, Direction.None),
                (1, 0, ButtonType.Half, Direction.None), (2, 0, ButtonType.Half, Direction.None),
                (3, 0, ButtonType.Next, Direction.Up), (3, 1, ButtonType.Solid, Direction.None)).Level;

            var solution = Solve(level);

            Assert.NotNull(solution);
            // Solved is judged on the replayed board, not taken from the solver.
            Assert.True(Replay(level, solution.Solutions).Solved);
        }

        [Fact]
        public void EndsWithoutASolutionOnAnUnsolvableLevel()
        {
            var level = GameRulesTests.Board(5, (0, 0, ButtonType.Key, Direction.None),
                (4, 7, ButtonType.Solid, Direction.None), (2, 2, ButtonType.Disable, Direction.Up)).Level;

            // Null means the enumeration ended without recording any solution.
            Assert.Null(Solve(level));
        }

        [Fact]
        public void GenomeGivesEveryOrderAndItsComparersSort()
        {
            var bundle = LoadBundle();
            foreach (var sortType in Enum.GetValues<SortType>()) {
                // Every SortType value must have a non-empty list of sorters in the genome.
                Assert.NotEmpty(bundle.ComparersBySortType[sortType].Sorters);
            }

            var board = GameRulesTests.Board(5, (0, 0, ButtonType.Lock, Direction.None),
                (1, 0, ButtonType.Solid, Direction.None), (4, 0, ButtonType.Empty, Direction.None));
            var buttons = board.RemainingButtons();
            buttons.Sort(bundle.ComparersBySortType[SortType.NumberAsc]);
            Assert.Equal(ButtonType.Solid, buttons[0].Type);
            buttons.Sort(bundle.ComparersBySortType[SortType.ButtonRandom]);
            // The test pins the full order Lock, Solid, Empty for ButtonRandom on this board, so
            // editing the genome file can break this assertion.
            Assert.Equal(new[] { ButtonType.Lock, ButtonType.Solid, ButtonType.Empty }, buttons.Select(b => b.Type));
        }
    }
}

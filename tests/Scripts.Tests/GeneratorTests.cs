/*
 * Checks the puzzle generator against the solver. Generate steps PuzzleGenerator's enumerator
 * until it yields a Level, starting a fresh generator up to 200 times. Levels for every standard
 * layout must keep the requested move count, stay within the default bounds, and replay to solved
 * using the solver's moves. A second test checks that ButtonDistribution normalises its weights
 * and draws only types whose weight is positive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.AlephGenerator;
using Assets.Scripts.Models;
using Xunit;

namespace Scripts.Tests
{
    public class GeneratorTests
    {
        /// <summary>Steps the generator as its callers do, until it yields a Level.</summary>
        internal static Level Generate(ButtonDistribution distribution, PuzzleLayout layout, int moves)
        {
            // A walk can finish without yielding a Level, so a new generator is tried; after 200
            // failed walks the test throws.
            for (var attempt = 0; attempt < 200; attempt++) {
                var walker = new PuzzleGenerator(distribution, layout, moves, null).TryGenerateEnumerable();
                while (walker.MoveNext()) {
                    if (walker.Current is Level level) {
                        return level;
                    }
                }
            }
            throw new InvalidOperationException($"No {layout} level in 200 attempts.");
        }

        internal static ButtonDistribution AllTypes() =>
            new ButtonDistribution(Enum.GetValues<ButtonType>().Where(type => type != ButtonType.None)
                .ToDictionary(type => type, _ => 0.5d));

        public static IEnumerable<object[]> Layouts() =>
            Enum.GetValues<PuzzleLayout>().Where(layout => layout > PuzzleLayout.Nonstandard)
                .Select(layout => new object[] { layout });

        [Theory]
        [MemberData(nameof(Layouts))]
        public void GeneratedLevelsAreSolvableByTheRules(PuzzleLayout layout)
        {
            for (var i = 0; i < 5; i++) {
                var level = Generate(AllTypes(), layout, 6);
                Assert.Equal(6, level.MaxMovesToWin);
                // InDefaultBounds takes its argument by ref, so it gets the lambda's own copy of
                // each key.
                Assert.True(level.Board.Keys.All(location => Level.InDefaultBounds(ref location)));

                var solution = SolverTests.Solve(level);

                Assert.True(solution != null, $"No solution for {level}");
                // The solver's moves are replayed by the rules, so a solution that the rules do
                // not accept fails the test.
                Assert.True(SolverTests.Replay(level, solution.Solutions).Solved);
            }
        }

        [Fact]
        public void DistributionDrawsOnlyWeightedTypes()
        {
            // The weights sum to 0.8, so Key's probability is 0.6 / 0.8 = 0.75. Half has zero
            // weight and is reported as absent, with 0, just like Swap, which was never listed.
            var distribution = new ButtonDistribution(new Dictionary<ButtonType, double> {
                [ButtonType.Solid] = 0.2, [ButtonType.Key] = 0.6, [ButtonType.Half] = 0,
            });

            Assert.False(distribution.TryGetProbability(ButtonType.Half, out var zero));
            Assert.Equal(0, zero);
            Assert.False(distribution.TryGetProbability(ButtonType.Swap, out _));
            Assert.True(distribution.TryGetProbability(ButtonType.Key, out var key));
            Assert.Equal(0.75, key, 6);
            // Across 2000 draws, only the two types with positive weight, Key and Solid, may
            // appear.
            var drawn = Enumerable.Range(0, 2000).Select(_ => distribution.Sample()).Distinct().OrderBy(t => t);
            Assert.Equal(new[] { ButtonType.Key, ButtonType.Solid }, drawn);
        }
    }
}

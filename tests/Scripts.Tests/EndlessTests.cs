/*
 * Drives endless mode through the example program. Each test unlocks endless by storing levels 1
 * to 5 as solved, swipes across to the endless page and waits for a generated puzzle. It then
 * checks what the procedural level store holds after playing, solving or giving up. Shows polls
 * the printed screen in "wait 60" steps, and WaitForPuzzle uses it to wait for an unsolved puzzle,
 * optionally skipping the one already seen. All commands run in order against one running game.
 */
using System;
using System.Linq;
using Xunit;

namespace Scripts.Tests
{
    public class EndlessTests : GameFixture
    {
        /// <summary>Starts with endless unlocked.</summary>
        private void StartEndless()
        {
            Start();
            // Endless stays shut until the first row of five is solved, so the game is restarted
            // with those five stored as solved.
            RestartWithSolved(1, 2, 3, 4, 5);
        }

        /// <summary>Waits, a second at a time, until a line of `show` matches.</summary>
        private static bool Shows(Func<string, bool> line)
        {
            // Gives up after 100 polls and returns false, so the caller decides whether to throw.
            for (var i = 0; i < 100; i++) {
                if (Run("wait 60", "show").Split('\n').Any(line)) return true;
            }
            return false;
        }

        /// <summary>Waits for an unsolved puzzle on the board, other than the one named.</summary>
        private string WaitForPuzzle(string other = null)
        {
            // A puzzle line starts with "level ", counts moves left and lacks "solved"; the other
            // name is cut at its colon, so only the "level <name>" part is compared.
            if (!Shows(line => line.StartsWith("level ") && line.Contains("moves left") && !line.Contains("solved")
                               && (other == null || !line.StartsWith(other.Split(':')[0])))) {
                throw new TimeoutException("No endless puzzle was shown.");
            }
            return Run("show");
        }

        private static string Name(string shown) => shown.Split('\n').First(line => line.StartsWith("level "));

        [Fact]
        public void EnteringGeneratesAStoredPuzzleThatComesBackWithItsMoves()
        {
            StartEndless();
            // Swiping right from the main menu reaches the endless page.
            Run("drag 100 500 550 500");
            var shown = WaitForPuzzle();
            Assert.Contains("5 moves left", shown);
            Assert.Equal(1, Persistence.ProceduralLevelDao.GetUnsolvedCount());

            // The solver's first move is played as a tap, then the game restarts on the same data
            // folder; the board shown on return must equal the played one, which shows the moves
            // were stored with the puzzle.
            var first = SolverTests.Solve(Example.View.Board().GameBoard.Level).Solutions[0];
            Run($"tile {first.SourceLocation.X} {first.SourceLocation.Y}", "wait 60");
            var played = Run("show");
            Start();
            Run("drag 100 500 550 500");
            Assert.Equal(played, WaitForPuzzle());
        }

        [Fact]
        public void SolvingStoresItAndNextBringsANewPuzzle()
        {
            StartEndless();
            Run("drag 100 500 550 500");
            var name = Name(WaitForPuzzle());
            SolveShownLevel();
            Assert.True(Shows(line => line.StartsWith("menu:") && line.Contains("Next")), "Next is not shown.");
            // Solving must move the puzzle into the solved count.
            Assert.Equal(1, Persistence.ProceduralLevelDao.GetSolvedCount());

            Run("tap Next");
            var next = WaitForPuzzle(name);
            Assert.NotEqual(name, Name(next));
            // After Next there is again exactly one unsolved puzzle, the new one.
            Assert.Equal(1, Persistence.ProceduralLevelDao.GetUnsolvedCount());
        }

        [Fact]
        public void GivingUpReplacesThePuzzle()
        {
            StartEndless();
            Run("drag 100 500 550 500");
            var name = Name(WaitForPuzzle());

            // The button is tapped twice with a wait in between.
            Run("tap GenerateEndlessLevel", "wait 30", "tap GenerateEndlessLevel");
            var next = WaitForPuzzle(name);
            Assert.NotEqual(name, Name(next));
            // Two unsolved puzzles are stored: the one given up on stays, alongside its
            // replacement.
            Assert.Equal(2, Persistence.ProceduralLevelDao.GetUnsolvedCount());
        }
    }
}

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
            RestartWithSolved(1, 2, 3, 4, 5);
        }

        private string WaitForPuzzle()
        {
            for (var i = 0; i < 100; i++) {
                var shown = Run("wait 60", "show");
                if (shown.Contains("moves left") && !shown.Contains("trophy:")) return shown;
            }
            throw new TimeoutException("No endless puzzle was shown.");
        }

        private static string Name(string shown) => shown.Split('\n').First(line => line.StartsWith("level "));

        [Fact]
        public void EnteringGeneratesAStoredPuzzleThatComesBackWithItsMoves()
        {
            StartEndless();
            Run("drag 100 500 550 500");
            var shown = WaitForPuzzle();
            Assert.Contains("5 moves left", shown);
            Assert.Equal(1, Persistence.ProceduralLevelDao.GetUnsolvedCount());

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
            Run("wait 200");
            Assert.Equal(1, Persistence.ProceduralLevelDao.GetSolvedCount());
            Assert.Contains("menu: Next", Run("show"));

            Run("tap Next");
            var next = WaitForPuzzle();
            Assert.NotEqual(name, Name(next));
            Assert.Equal(1, Persistence.ProceduralLevelDao.GetUnsolvedCount());
        }

        [Fact]
        public void GivingUpReplacesThePuzzle()
        {
            StartEndless();
            Run("drag 100 500 550 500");
            var name = Name(WaitForPuzzle());

            Run("tap GenerateEndlessLevel", "wait 30", "tap GenerateEndlessLevel");
            var next = WaitForPuzzle();
            Assert.NotEqual(name, Name(next));
            Assert.Equal(2, Persistence.ProceduralLevelDao.GetUnsolvedCount());
        }
    }
}

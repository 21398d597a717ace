using System;
using System.IO;
using System.Linq;
using Assets.Scripts.Persistence;
using UnityEngine;
using Xunit;

namespace Scripts.Tests
{
    /// <summary>
    /// Runs the game through the example on a temporary data folder, from a clean engine.
    /// </summary>
    public abstract class GameFixture : IDisposable
    {
        protected readonly string Data = Path.Combine(Path.GetTempPath(), $"dox-game-{Guid.NewGuid():N}");

        /// <summary>
        /// Starts the game. Endless mode, which starts making a puzzle as soon as the main scene
        /// loads, makes short ones that its rating accepts soon, so that no test waits on it.
        /// </summary>
        protected void Start(string scene = "Splash")
        {
            Player.Reset();
            Example.Program.Start(scene, Data, () => {
                foreach (var observer in UnityEngine.Object.FindObjectsOfType<Assets.Scripts.UI.Endless.ProceduralLevelObserver>()) {
                    observer.MinMoves = observer.MaxMoves = 5;
                    observer.FullPuzzleChance = 0;
                    observer.MaxPermutations = 50;
                }
            });
        }

        protected static string Run(params string[] commands) =>
            string.Concat(commands.Select(Example.Program.Run));

        /// <summary>Runs the commands and returns what the game printed meanwhile (sounds, vibrations).</summary>
        protected static string Printed(params string[] commands)
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try {
                Run(commands);
            }
            finally {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>Plays the shown level's solution, as the solver finds it, with taps and drags.</summary>
        protected static void SolveShownLevel()
        {
            var solution = SolverTests.Solve(Example.View.Board().GameBoard.Level);
            foreach (var move in solution.Solutions) {
                var from = Example.View.Center(Example.View.Tile(move.SourceLocation.X, move.SourceLocation.Y));
                if (move.InteractedLocation is Assets.Scripts.Models.Location target) {
                    var to = Example.View.Center(Example.View.Tile(target.X, target.Y));
                    Run($"drag {from.x} {from.y} {to.x} {to.y}");
                }
                else {
                    Run($"tile {move.SourceLocation.X} {move.SourceLocation.Y}");
                }
            }
        }

        /// <summary>Stores the levels as solved, and starts the game again to show it.</summary>
        protected void RestartWithSolved(params int[] levels)
        {
            foreach (var level in levels) {
                Persistence.ProgressionDao.CreateOrUpdate(level, Assets.Scripts.Models.LevelProgression.Empty(Assets.Scripts.Models.LevelAvailability.Solved));
            }
            Start();
        }

        protected static Persistence Persistence => UnityEngine.Object.FindObjectsOfType<Persistence>().Single();

        public void Dispose()
        {
            Assert.Empty(Player.Exceptions);
            Player.Reset();
            Directory.Delete(Data, true);
        }
    }
}

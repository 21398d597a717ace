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

        protected void Start(string scene = "Splash")
        {
            Player.Reset();
            Example.Program.Start(scene, Data);
        }

        protected static string Run(params string[] commands) =>
            string.Concat(commands.Select(Example.Program.Run));

        protected static Persistence Persistence => UnityEngine.Object.FindObjectsOfType<Persistence>().Single();

        public void Dispose()
        {
            Assert.Empty(Player.Exceptions);
            Player.Reset();
            Directory.Delete(Data, true);
        }
    }
}

/*
 * Starts the game through GameFixture and checks what start-up leaves behind. This covers the
 * active scene, the persistence layer with ten levels and their progressions, and a single enabled
 * Genome. It also covers the main menu page, the database file and the Player.log in the data
 * folder. The last test seeds an older database first, to check that start-up fills in the bundled
 * levels it lacks.
 */
using System;
using System.IO;
using System.Linq;
using Assets.Scripts.UI.Endless;
using Microsoft.Data.Sqlite;
using UnityEngine;
using Xunit;

namespace Scripts.Tests
{
    public class StartTests : GameFixture
    {
        [Fact]
        public void SplashLoadsTheSingletonsAndThenMain()
        {
            Start();

            Assert.Equal("Main", Player.ActiveScene);
            Assert.True(Persistence.Enabled);
            // Level ids 1 to 10, in order.
            Assert.Equal(Enumerable.Range(1, 10), Persistence.LevelDao.OrderedLevels);
            Assert.Equal(10, Persistence.ProgressionDao.GetAll().Count);
            Assert.True(UnityEngine.Object.FindObjectsOfType<Genome>().Single().Enabled);
            Assert.Contains("page: MainMenu", Run("show"));
            Assert.True(File.Exists(Path.Combine(Data, "DoxDB")));
        }

        [Fact]
        public void TheScriptsLogToPlayerLogInTheDataFolder()
        {
            Start();
            Run("tap Play", "tap 1 Progression");

            var log = File.ReadAllLines(Path.Combine(Data, "Player.log"));
            Assert.Contains("Message LevelSelector: Loading level 1.", log);
            // No line in the log may carry the "Expected 3 children" message.
            Assert.DoesNotContain(log, line => line.Contains("Expected 3 children"));
        }

        [Fact]
        public void AnOlderDatabaseGetsTheBundledLevelsItLacks()
        {
            Directory.CreateDirectory(Data);
            var path = Path.Combine(Data, "DoxDB");
            File.Copy(Path.Combine(AppContext.BaseDirectory, "StreamingAssets", "DoxDB"), path);
            // Pooling is off, so the file is released when the connection is disposed, before
            // Start opens the same database.
            using (var connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false }.ToString())) {
                connection.Open();
                var command = connection.CreateCommand();
                // Keeps levels 1 to 6 with their progressions and sets the stored version to "0",
                // making the copy look like an older database.
                command.CommandText = "DELETE FROM Level WHERE Id > @last; DELETE FROM LevelProgression WHERE LevelId > @last; UPDATE StuffBox SET Value = @version";
                command.Parameters.AddWithValue("@last", 6);
                command.Parameters.AddWithValue("@version", "0");
                command.ExecuteNonQuery();
            }

            Start();

            Assert.Equal(10, Persistence.LevelDao.OrderedLevels.Count);
            // Names are the ids padded to three digits, so 7 gives "007".
            Assert.Equal(Enumerable.Range(1, 10).Select(n => n.ToString("000")), Persistence.LevelDao.GetAll().Select(level => level.Name));
            Assert.Equal(10, Persistence.ProgressionDao.GetAll().Count);
            Assert.True(Persistence.StuffBoxDao.TryGetVersion(out var version));
            // After start-up, the stored version reads back as 1.
            Assert.Equal(1, version);
        }
    }
}

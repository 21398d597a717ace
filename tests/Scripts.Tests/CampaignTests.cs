/*
 * End-to-end tests of the campaign: each test starts the game through the fixture, drives it with
 * text commands (taps, tile presses, drags, waits in frames), and checks the printed screen, the
 * log and the progression rows stored for each level.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Assets.Scripts.Models;
using Xunit;

namespace Scripts.Tests
{
    public class CampaignTests : GameFixture
    {
        private LevelAvailability Stored(int level)
        {
            // Queued store work is drained before reading, so the check sees what the game wrote
            // rather than racing it.
            Assets.Scripts.Persistence.AbstractDao.DrainTaskQueue();
            return Persistence.ProgressionDao.GetAll()[level].Availability;
        }

        [Fact]
        public void SolvingLevelOneByTapsAndTwoByADragOpensTheNextLevel()
        {
            Start();
            Run("tap Play", "tap 1 Progression", "wait 60");
            Assert.Contains("level 001: 3 moves left", Run("show"));

            // Three tile presses use up level 001's three moves; the completion sound must be
            // printed within the following 200 frames.
            Assert.Contains("[sound] LevelComplete", Printed("tile 4 7", "tile 3 7", "tile 4 6", "wait 200"));
            var shown = Run("show");
            Assert.Contains("trophy: Ordinary", shown);
            Assert.Equal(LevelAvailability.Solved, Stored(1));

            Run("tap LevelComplete", "wait 200");
            Assert.Contains("level 002: 2 moves left", Run("show"));
            // Level 001 completed once, not again while the next level came in.
            Assert.DoesNotContain(File.ReadAllLines(Path.Combine(Data, "Player.log")), line => line.Contains("Re-solved"));
            // A horizontal drag from x 300 to x 200 at y 850 counts as one move, taking level 002
            // from two moves to one.
            Run("drag 300 850 200 850");
            Assert.Contains("level 002: 1 moves left", Run("show"));
            Run("tile 1 7", "wait 200");
            Assert.Contains("trophy: Ordinary", Run("show"));
            Assert.Equal(LevelAvailability.Solved, Stored(2));
        }

        [Fact]
        public void ADestroyFacingRightAmongOtherTilesFindsItsTargetAndTheLevelCompletes()
        {
            Start();
            // The Destroy tile at (1,5) faces right, so its target is the solid tile at (2,5); the
            // other solids surround both and are cleared by hand afterwards.
            var board = new Dictionary<Location, Button> { [new Location(1, 5)] = new Button(ButtonType.Destroy, Direction.Right) };
            foreach (var (x, y) in new[] { (2, 5), (0, 5), (1, 4), (1, 6), (2, 4), (2, 6) }) board[new Location(x, y)] = new Button(ButtonType.Solid);
            Persistence.LevelDao.CreateOrUpdate(new Level(1, "001", Level.DefaultRows, Level.DefaultColumns, 6, board));

            // The second start comes after the edited level 001 is stored, so the level played
            // below is this board.
            Start();
            Run("tap Play", "tap 1 Progression", "wait 60", "tile 1 5", "wait 60");
            foreach (var (x, y) in new[] { (0, 5), (1, 4), (1, 6), (2, 4), (2, 6) }) Run($"tile {x} {y}");
            Run("wait 200");
            Assert.Contains("trophy: Ordinary", Run("show"));
        }

        [Fact]
        public void ARefusedMoveLeavesTheBoardAndLockedLevelsStayShut()
        {
            Start();
            Run("tap Play");
            var levelSelect = Run("show");
            // Level 6 is not open yet, so the tap must leave the level select screen exactly as it
            // was.
            Run("tap 6 Progression");
            Assert.Equal(levelSelect, Run("show"));

            Run("tap 1 Progression", "wait 60");
            var before = Run("show");
            Run("tile 4 6");
            Assert.Equal(before, Run("show"));
        }

        [Fact]
        public void ALevelRemovedFromTheStoreMovesTheLaterOnesUp()
        {
            Start();
            Run("tap Play");
            Persistence.LevelDao.Delete(3);
            var shown = Run("wait 2", "show");

            // With level 3 gone, 004 follows 002 directly and the last listed level stays
            // Foreshadowed.
            Assert.Contains(": 001 Available, 002 Available, 004 Available, 005 Available, 006 Foreshadowed", shown);
            Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<UnityEngine.Transform>(), t => t.name == "3 Progression");
        }

        [Fact]
        public void MovesLeftInALevelAreStoredAndReplayed()
        {
            Start();
            Run("tap Play", "tap 3 Progression", "wait 60", "tile 2 5", "wait 100");
            var played = Run("show");
            Assert.Contains("3 moves left", played);
            Run("tap LevelSelect", "wait 200");
            // The single tile press is stored as exactly one move for level 3.
            Assert.Single(Persistence.ProgressionDao.GetAll()[3].Moves);

            Start();
            Run("tap Play", "tap 3 Progression", "wait 200");
            // After a fresh start the stored move is replayed, so the board matches the one shown
            // before leaving.
            Assert.Equal(played, Run("show"));
        }
    }
}

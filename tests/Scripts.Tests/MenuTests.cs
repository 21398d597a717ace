/*
 * Checks the in-level menu on level 1 of the campaign: undo, restart with its confirm step, sound
 * off stored across restarts, and escape leading out to the level select and then the main menu.
 * StartLevelOne opens level 1 from a fresh start. The level begins with 3 moves, so "2 moves left"
 * means one tap has been played.
 */
using Xunit;

namespace Scripts.Tests
{
    public class MenuTests : GameFixture
    {
        private void StartLevelOne()
        {
            Start();
            Run("tap Play", "tap 1 Progression", "wait 60");
        }

        [Fact]
        public void UndoTakesBackTheLastMove()
        {
            StartLevelOne();
            var start = Run("show");
            // Tapping tile (4,7) is one move.
            Run("tile 4 7");
            Assert.Contains("2 moves left", Run("show"));

            Run("tap Undo");
            // After Undo, the screen must match the start exactly.
            Assert.Equal(start, Run("show"));
        }

        [Fact]
        public void RestartAsksFirstAndABoardTapCancelsIt()
        {
            StartLevelOne();
            Run("tile 4 7", "tap Restart");
            // The first Restart only asks to confirm.
            Assert.Contains("Restart (asks to confirm)", Run("show"));
            // A board tap while Restart is asking cancels the request without playing a move, so 2
            // moves are still left.
            Run("tile 0 0");
            Assert.DoesNotContain("asks to confirm", Run("show"));
            Assert.Contains("2 moves left", Run("show"));

            // After another move, two Restart taps confirm and reload the level with its full 3
            // moves.
            Run("tile 3 7", "tap Restart", "tap Restart", "wait 60");
            Assert.Contains("level 001: 3 moves left", Run("show"));
        }

        [Fact]
        public void SoundOffIsStoredAndSilencesTheNextMove()
        {
            StartLevelOne();
            // Settings is opened, Sound is switched off, and tapping Settings again closes the
            // panel.
            Run("tap Settings", "wait 60", "tap Sound");
            Assert.Contains("Sound off", Run("show"));
            Run("tap Settings", "wait 60");

            // Printed captures the console while the move plays, so any sound would show as a
            // "[sound]" line.
            var printed = Printed("tile 4 7", "wait 60");
            Assert.Contains("2 moves left", Run("show"));
            Assert.DoesNotContain("[sound]", printed);

            // After a restart, the stored settings must still have sound off.
            Start();
            Assert.False(Persistence.GameSettingsDao.Get().SfxEnabled);
        }

        [Fact]
        public void EscapeLeavesTheBoardWithTheSettingsClosedThenTheLevelSelect()
        {
            StartLevelOne();
            // Escape with the settings panel open leaves the board and goes straight to the level
            // select.
            Run("tap Settings", "wait 60", "escape", "wait 60");
            Assert.Contains("page: LevelSelect", Run("show"));
            Run("tap 1 Progression", "wait 60", "tile 4 7");
            var shown = Run("show");
            // Reopening level 1 must show no panel left open from before.
            Assert.DoesNotContain("panel:", shown);
            Assert.Contains("2 moves left", shown);

            // The first escape leaves the board for the level select, and the second goes back to
            // the main menu.
            Run("escape", "wait 60", "escape", "wait 60");
            Assert.Contains("page: MainMenu", Run("show"));
        }
    }
}

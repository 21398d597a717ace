/*
 * Checks the main menu's strip of pages. Swipes move one page at a time and stop at the edge. The
 * Endless page opens only once level 5 is solved. Solving level 10 gives the final trophy and a
 * crown. A vertical drag scrolls the level select. Each test restarts the game on the fixture's
 * data folder, often with levels stored as solved beforehand.
 */
using System.Linq;
using Xunit;

namespace Scripts.Tests
{
    public class MenuStripTests : GameFixture
    {
        [Fact]
        public void SwipesMoveOnePageAndStopAtTheEdge()
        {
            Start();
            RestartWithSolved(Enumerable.Range(1, 5).ToArray());
            // The wait lets the restarted game settle before swiping right to Endless.
            Run("wait 200", "drag 100 500 550 500");
            Assert.Contains("page: Endless", Run("show"));

            // Two leftward swipes go from Endless past the main menu to LevelSelect; a third swipe
            // stays there.
            Run("drag 550 50 100 50", "drag 550 50 100 50");
            Assert.Contains("page: LevelSelect", Run("show"));
            Run("drag 550 50 100 50");
            Assert.Contains("page: LevelSelect", Run("show"));
        }

        [Fact]
        public void TheEndlessPageStaysShutUntilTheFirstRowIsSolved()
        {
            Start();
            // With nothing solved, swiping right stays on MainMenu.
            Run("drag 100 500 550 500");
            Assert.Contains("page: MainMenu", Run("show"));

            RestartWithSolved(1, 2, 3, 4);
            // With levels 1 to 4 solved, tapping ToEndless is refused and prints a Failure
            // vibration.
            Assert.Contains("[vibration] Failure", Printed("tap ToEndless"));
            Run("tap Play", "tap 5 Progression", "wait 60");
            // Solving level 5 completes the first row and shows the UnlockedEndless trophy; after
            // LevelComplete, the swipe reaches Endless.
            SolveShownLevel();
            Run("wait 200");
            Assert.Contains("trophy: UnlockedEndless", Run("show"));
            Run("tap LevelComplete", "wait 400");
            Assert.Contains("page: MainMenu", Run("show"));
            Run("drag 100 500 550 500");
            Assert.Contains("page: Endless", Run("show"));
        }

        [Fact]
        public void SolvingTheLastLevelCrownsTheCampaign()
        {
            Start();
            // With levels 1 to 9 solved, solving level 10 gives the FinalLevel trophy and then the
            // FreshlyBeaten crown.
            RestartWithSolved(Enumerable.Range(1, 9).ToArray());
            Run("tap Play", "tap 10 Progression", "wait 60");
            SolveShownLevel();
            Run("wait 200");
            Assert.Contains("trophy: FinalLevel", Run("show"));
            Run("tap LevelComplete", "wait 300");
            Assert.Contains("crown: FreshlyBeaten", Run("show"));

            // After a restart, the crown shows as Beaten.
            Start();
            Run("tap Play", "wait 60");
            Assert.Contains("crown: Beaten", Run("show"));
        }

        [Fact]
        public void AVerticalDragScrollsTheLevelSelect()
        {
            Start();
            Run("tap Play");
            Assert.Contains("row 1 (Available)", Run("show"));
            // A downward drag of 160 pixels scrolls row 1 out of view, showing row 2 as
            // Foreshadowed and the crown as Hidden.
            Run("drag 300 620 300 780");
            var scrolled = Run("show");
            Assert.DoesNotContain("row 1", scrolled);
            Assert.Contains("row 2 (Foreshadowed)", scrolled);
            Assert.Contains("crown: Hidden", scrolled);
        }
    }
}

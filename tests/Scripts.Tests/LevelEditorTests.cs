/*
 * Drives the level editor scene through the example program. One test places buttons by dragging,
 * sets the move limit, saves the level to a file in the test's data folder and loads it back.
 * Another loads a level written in an older XML form. A third generates a level, plays it to
 * solved and goes back to the editor. Each round trip compares the text that "show" prints before
 * and after.
 */
using System.IO;
using Assets.Scripts.Core.Serialization;
using Assets.Scripts.Models;
using Xunit;

namespace Scripts.Tests
{
    public class LevelEditorTests : GameFixture
    {
        [Fact]
        public void APlacedLevelIsSavedAndLoadedBack()
        {
            Start("LevelEditor");
            // The drags place buttons from screen positions and move them around; "type 7" sets
            // the move limit. The saved file shows that two buttons are left.
            Run("drag 520 520 60 280", "drag 520 840 140 360", "drag 520 840 220 440", "drag 220 440 590 990", "drag 140 360 300 520", "type 7");
            var placed = Run("show");
            Assert.Contains("Destroy Up", placed);
            Assert.Contains("move limit 7", placed);

            var path = Path.Combine(Data, "placed.json");
            Run("tap Save", "choose " + path);
            // The file is read back with the same JSON serializer the game uses, so the saved
            // format is checked directly.
            var saved = File.ReadAllText(path).JsonDeserialize<Level>();
            Assert.Equal(7, saved.MaxMovesToWin);
            Assert.Equal(2, saved.Board.Count);
            Assert.Equal(new Button(ButtonType.Disable, Direction.Up), saved.Board[new Location(0, 0)]);
            Assert.Equal(new Button(ButtonType.Destroy, Direction.Up), saved.Board[new Location(3, 3)]);

            Start("LevelEditor");
            Run("tap Load", "choose " + path);
            // A level loaded from the file must show exactly as it did when placed.
            Assert.Equal(placed, Run("show"));
        }

        [Fact]
        public void AnOlderXmlLevelLoads()
        {
            Start("LevelEditor");
            var path = Path.Combine(Data, "old.xml");
            // The old 2×2 XML gives no move limit, and it is shown with a limit of 10. The shown
            // rows check where the four old buttons land and what they become.
            File.WriteAllText(path, "<Level><NumRows>2</NumRows><NumCols>2</NumCols>" +
                "<Button><Type>Half</Type></Button><Button><Type>Half</Type></Button>" +
                "<Button><Type>Void</Type></Button><Button><Type>Click</Type></Button></Level>");

            Run("tap Load", "choose " + path);

            var shown = Run("show");
            Assert.Contains("1 .             Half", shown);
            Assert.Contains("0 Solid         Half", shown);
            Assert.Contains("move limit 10", shown);
        }

        [Fact]
        public void AGeneratedLevelPlaysToSolvedAndBackLeavesTheGrid()
        {
            Start("LevelEditor");
            // The wait lets generation finish before the grid is read.
            Run("tap Generate", "wait 30");
            var generated = Run("show");
            Assert.Contains("move limit 5", generated);

            Run("tap Play");
            // The generated level plays under the name TestLevel with its 5 moves.
            Assert.Contains("level TestLevel: 5 moves left", Run("show"));
            SolveShownLevel();
            Assert.Contains(", solved", Run("show"));

            Run("tap Back");
            // Back must return to the same editor grid that was generated.
            Assert.Equal(generated, Run("show"));
        }
    }
}

/*
 * Reads the running Unity scene the way a player would see it. Each lookup scans the loaded
 * objects of one type and keeps those that pass OnScreen: the object is active, its tap point lies
 * inside Player.ScreenRect, and, when a LevelSelector sits above it, the point is also inside that
 * selector's collider. Find, Tile, Field and Dialog return one object or throw ArgumentException,
 * while Board returns null when it finds nothing. Show builds a text report from the scene name,
 * the level-select page, open editors, the board in play, settings panels and the other colliders
 * on screen.
 */
using System;
using System.Linq;
using System.Text;
using Assets.Scripts.Models;
using Assets.Scripts.UI.EndGame;
using Assets.Scripts.UI.Game;
using Assets.Scripts.UI.LevelSelect;
using Assets.Scripts.Utility;
using OxOD;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// What a player would see: the objects on screen, found by name or by board cell, and the
    /// `show` text.
    /// </summary>
    public static class View
    {
        /// <summary>On the screen, and for a level tile, inside the level select's window.</summary>
        private static bool OnScreen(GameObject gameObject)
        {
            // Unity's implicit bool is false for a null or destroyed object, so a missing object
            // counts as off screen. The tap point comes from Center, which means a collider's
            // centre is tested rather than the transform's position.
            if (!gameObject || !gameObject.activeInHierarchy || !Player.ScreenRect.Contains(Center(gameObject))) return false;
            // The search starts at the parent, so a LevelSelector on the object itself is not
            // taken as its own window. An object without a parent has no window.
            var window = gameObject.transform.parent ? gameObject.transform.parent.GetComponentInParent<LevelSelector>() : null;
            // With no LevelSelector above it, being on screen is enough. Otherwise the tap point
            // must also fall inside the selector's Collider2D, so tiles lying outside the window
            // count as hidden.
            return !window || window.GetComponent<Collider2D>().OverlapPoint(Center(gameObject));
        }

        /// <summary>The object of that name on screen.</summary>
        public static GameObject Find(string name)
        {
            // FindObjectsOfType returns only active objects. Scanning every Transform reaches
            // named objects that have no collider as well, and names must match exactly.
            var found = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
                .Where(go => go.name == name && OnScreen(go)).ToList();
            if (found.Count == 0) throw new ArgumentException($"no {name} on screen");
            // When several on-screen objects share the name, the last one in Unity's scan order is
            // returned, which is not tied to screen position.
            return found.Last();
        }

        /// <summary>Where a tap on the object lands: its collider's centre, or its own position.</summary>
        public static Vector2 Center(GameObject gameObject)
        {
            // The bounds centre is a Vector3, and only its x and y survive the conversion to
            // Vector2. Without a collider, the transform's world position is used instead.
            var collider = gameObject.GetComponent<Collider2D>();
            return collider ? collider.bounds.center : gameObject.transform.position;
        }

        /// <summary>The tile at a cell of the board in play.</summary>
        public static GameObject Tile(int column, int row)
        {
            // Board may return null, so the check comes before any child lookup.
            var board = Board();
            if (!board) throw new ArgumentException("no board on screen");
            // Tiles are the board's UnityButton descendants, and the first one whose Location
            // equals the cell is used. Row 0 is the bottom line that ShowBoard prints.
            var tile = board.GetComponentsInChildren(typeof(UnityButton)).Cast<UnityButton>()
                .FirstOrDefault(button => button.Location == new Location(column, row));
            if (!tile) throw new ArgumentException($"no tile at {column} {row}");
            return tile.gameObject;
        }

        /// <summary>
        /// Prefers a board on screen that has a level loaded, then falls back to any board on
        /// screen. It returns null when there is none, and both Tile and Show check for that.
        /// </summary>
        public static UnityGameBoard Board() =>
            Object.FindObjectsOfType<UnityGameBoard>().FirstOrDefault(board => board.GameBoard.Level != null && OnScreen(board.gameObject))
            ?? Object.FindObjectsOfType<UnityGameBoard>().FirstOrDefault(board => OnScreen(board.gameObject));

        /// <summary>The text field on screen, which typing fills.</summary>
        public static UnityEngine.UI.InputField Field() =>
            Object.FindObjectsOfType<UnityEngine.UI.InputField>().FirstOrDefault(field => OnScreen(field.gameObject))
            ?? throw new ArgumentException("no text field on screen");

        /// <summary>
        /// Unlike the other lookups, this one does not use OnScreen: the first FileDialog that
        /// reports IsOpen is returned.
        /// </summary>
        public static FileDialog Dialog() =>
            Object.FindObjectsOfType<FileDialog>().FirstOrDefault(dialog => dialog.IsOpen)
            ?? throw new ArgumentException("no file dialog is open");

        /// <summary>
        /// Sections are written in a fixed order: scene header, level-select page, editors, board,
        /// settings panels, then a final line for the remaining colliders. Each section appears
        /// only when its objects are found on screen.
        /// </summary>
        public static string Show()
        {
            var text = new StringBuilder();
            text.AppendLine($"== {Player.ActiveScene} ==");
            // The level-select page is described only in the scene named Main.
            if (Player.ActiveScene == "Main") {
                ShowPage(text);
            }
            foreach (var editor in Object.FindObjectsOfType<Assets.Scripts.UI.LevelEditor.LevelEditorGameBoard>().Where(e => OnScreen(e.gameObject))) {
                ShowEditor(text, editor);
            }
            var board = Board();
            // A board without a level is skipped, so a board that Board only fell back on adds
            // nothing to the report.
            if (board && board.GameBoard.Level != null) {
                ShowBoard(text, board);
            }
            // Panels are found by tag. Each one lists its boolean settings as name on or off; for
            // example, a panel with two settings prints panel: P (A on, B off).
            var open = Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
                .Where(go => go.CompareTag("InLevelSettings") && go.activeInHierarchy && OnScreen(go)).ToList();
            foreach (var panel in open) {
                var settings = panel.GetComponentsInChildren(typeof(Assets.Scripts.UI.Buttons.Settings.AbstractBooleanSetting))
                    .Cast<Assets.Scripts.UI.Buttons.Settings.AbstractBooleanSetting>().Select(setting => $"{setting.name} {(setting.Enabled ? "on" : "off")}");
                text.AppendLine($"panel: {panel.name} ({string.Join(", ", settings)})");
            }
            // This line names only the colliders no earlier section covers: menu buttons, board
            // tiles, level tiles and editor buttons are filtered out. Distinct folds repeated
            // names into one entry.
            var buttons = Object.FindObjectsOfType<Collider2D>().Select(c => c.gameObject)
                .Where(go => OnScreen(go) && go.GetComponent<Assets.Scripts.UI.Buttons.AbstractUIButton>() == null && go.GetComponent<UnityButton>() == null && go.GetComponent<LevelProgress>() == null
                             && go.GetComponent<Assets.Scripts.UI.LevelEditor.ButtonData>() == null)
                .Select(go => go.name).Distinct();
            text.AppendLine("on screen: " + string.Join(", ", buttons));
            return text.ToString();
        }

        private static void ShowBoard(StringBuilder text, UnityGameBoard board)
        {
            var model = board.GameBoard;
            text.AppendLine($"level {model.Level.Name}: {board.MovesLeft} moves left{(model.Solved ? ", solved" : "")}");
            // Rows are printed from RowCount - 1 down to 0, each starting with its number, so the
            // text reads top to bottom like the screen. Every cell is padded to 14 characters, and
            // an empty location shows a dot.
            for (var row = model.Level.RowCount - 1; 0 <= row; row--) {
                text.Append($"{row} ");
                for (var column = 0; column < model.Level.ColumnCount; column++) {
                    text.Append(model.TryGetButton(new Location(column, row), out var button)
                        ? Cell(button).PadRight(14)
                        : ".".PadRight(14));
                }
                text.AppendLine();
            }
            // The two spaces line the column numbers up under the cells for one-digit row labels,
            // since a label such as "3 " is also two characters wide.
            text.Append("  ");
            for (var column = 0; column < model.Level.ColumnCount; column++) text.Append(column.ToString().PadRight(14));
            text.AppendLine();
            // Counter buttons are left out of the menu list, and a button with a ConfirmationTime
            // is marked as asking to confirm.
            var menus = Object.FindObjectsOfType<Assets.Scripts.UI.Buttons.AbstractUIButton>()
                .Where(b => OnScreen(b.gameObject) && !(b is Assets.Scripts.UI.Buttons.Counter))
                .Select(b => b.name + (b.ConfirmationTime != null ? " (asks to confirm)" : ""));
            text.AppendLine("menu: " + string.Join(", ", menus));
            foreach (var gesture in Object.FindObjectsOfType<Assets.Scripts.UI.Gesture>().Where(g => OnScreen(g.gameObject))) {
                var animator = gesture.GetComponent<Animator>();
                // A hint line is written for each of the animator's Tap and Drag bools that is
                // set, so one gesture can print both.
                foreach (var hint in new[] { "Tap", "Drag" }.Where(animator.GetBool)) text.AppendLine($"hint: {hint}");
            }
            // LevelComplete is tested as a Unity object first, so a missing one is skipped before
            // isActiveAndEnabled is read.
            if (board.LevelComplete && board.LevelComplete.isActiveAndEnabled) {
                text.AppendLine($"trophy: {board.LevelComplete.CompletionMode}");
            }
        }

        private static string Cell(Assets.Scripts.Game.Button button)
        {
            // A removed button prints a single dash. Otherwise the cell is the button's Type, then
            // an arrow for Up, Down, Left or Right (nothing for any other direction), then * when
            // MustUse is set; a Down button that must be used prints its Type followed by v*.
            if (button.Removed) return "-";
            var arrow = button.Direction switch {
                Direction.Up => "^", Direction.Down => "v", Direction.Left => "<", Direction.Right => ">", _ => ""
            };
            return button.Type + arrow + (button.MustUse ? "*" : "");
        }

        /// <summary>The editor's grid, its move limit, the toolbar's sources on screen and where to
        /// drag them (each cell C R is at (60 + 80 C, 280 + 80 R)), and the file dialog.</summary>
        private static void ShowEditor(StringBuilder text, Assets.Scripts.UI.LevelEditor.LevelEditorGameBoard editor)
        {
            var grid = editor.GameBoard;
            // Field() throws when no text field is on screen, so an editor can only be reported
            // while its move-limit field is visible.
            text.AppendLine($"editor: move limit {Field().text}; cell C R is at (60 + 80 C, 280 + 80 R)");
            // Rows run from Height - 1 down to 0, as on the board. A cell shows the button's Type
            // and, when it has a direction, that direction's name after a space.
            for (var row = editor.Height - 1; 0 <= row; row--) {
                text.Append($"{row} ");
                for (var column = 0; column < editor.Width; column++) {
                    text.Append((grid.TryGetValue(new Location(column, row), out var button)
                        ? button.Type + (button.Direction is Direction d ? " " + d : "")
                        : ".").PadRight(14));
                }
                text.AppendLine();
            }
            // The toolbar is the first ButtonSelector found. Its collider decides which
            // ButtonSource objects count as on it, and each of those is listed with its tap point
            // rounded to whole units.
            var toolbar = Object.FindObjectsOfType<Assets.Scripts.UI.LevelEditor.ButtonSelector>().First().GetComponent<Collider2D>();
            var sources = Object.FindObjectsOfType<Assets.Scripts.UI.LevelEditor.ButtonSource>()
                .Where(source => toolbar.OverlapPoint(Center(source.gameObject)))
                .Select(source => $"{source.name} ({Center(source.gameObject).x:0} {Center(source.gameObject).y:0})");
            text.AppendLine("toolbar: " + string.Join(", ", sources));
            if (Object.FindObjectsOfType<FileDialog>().Any(dialog => dialog.IsOpen)) text.AppendLine("file dialog open: choose PATH or cancel");
        }

        private static void ShowPage(StringBuilder text)
        {
            // Each visible InView names a page, with "InView" removed from its name.
            var pages = Object.FindObjectsOfType<InView>().Where(view => view.Visible).Select(view => view.name.Replace("InView", "")).ToList();
            if (pages.Count > 0) text.AppendLine("page: " + string.Join(", ", pages));
            // Only tiles with a LevelId are listed. They are grouped into rows by rounded y,
            // highest row first, and ordered by LevelId within a row; an id is printed with three
            // digits, so 7 shows as 007.
            var tiles = Object.FindObjectsOfType<LevelProgress>().Where(tile => OnScreen(tile.gameObject) && tile.LevelId.HasValue).ToList();
            var numbers = Object.FindObjectsOfType<RowNumber>().ToList();
            foreach (var row in tiles.GroupBy(tile => Math.Round(tile.transform.position.y)).OrderByDescending(row => row.Key)) {
                // A row's number stands half a row above its tiles.
                var number = numbers.FirstOrDefault(n => Math.Round(n.transform.position.y) == row.Key + 50);
                // A row with no RowNumber at the matching height is still listed, under the bare
                // label row.
                var label = number ? $"row {number.Row} ({number.Availability})" : "row";
                text.AppendLine($"{label}: " + string.Join(", ", row.OrderBy(tile => tile.LevelId).Select(tile => $"{tile.LevelId:000} {tile.Progression?.Availability}")));
            }
            // Each KingMe on screen adds a line with its State.
            foreach (var crown in Object.FindObjectsOfType<KingMe>().Where(k => OnScreen(k.gameObject))) {
                text.AppendLine($"crown: {crown.State}");
            }
        }
    }
}

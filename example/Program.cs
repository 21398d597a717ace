/*
 * Runs the game from a console. Main reads --scene and --data option pairs, and Start points
 * Application's paths at the data folder and build directory, then registers and loads the scene.
 * The loop passes each typed line to Run until a quit is requested or input ends. Run parses the
 * line and drives Player through Tap, Drag or direct field and dialog calls, most of them followed
 * by settle frames so their effects play before the next command. Bad commands raise
 * ArgumentException, which is printed without ending the loop.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Example
{
    /// <summary>
    /// The start: plays the engine's part. It sets the application paths, registers the scenes,
    /// loads the first one, runs frames and turns typed commands into touches.
    /// </summary>
    public static class Program
    {
        /// <summary>Frames run after each touch, so that what it started can play.</summary>
        public const int SettleFrames = 60;

        public static int Main(string[] args)
        {
            var scene = "Splash";
            var data = Path.Combine(Path.GetTempPath(), "dox-example");
            // Options are read in pairs, so a trailing option with no value is ignored: "--scene"
            // alone leaves Splash.
            for (var i = 0; i + 1 < args.Length; i += 2) {
                switch (args[i]) {
                    case "--scene": scene = args[i + 1]; break;
                    case "--data": data = args[i + 1]; break;
                    default:
                        Console.Error.WriteLine($"Unknown option {args[i]}. Options: --scene Splash|LevelEditor, --data DIR");
                        // Exits with 2 before anything has started.
                        return 2;
                }
            }

            Start(scene, data);
            Console.WriteLine($"Scene {Player.ActiveScene} started, data in {data}. Commands: tap NAME | tap X Y | drag X1 Y1 X2 Y2 | tile C R | type TEXT | escape | wait N | choose PATH | cancel | show | quit");
            string line;
            // QuitRequested is tested first, so after "quit" the loop ends without waiting for
            // another line.
            while (!Application.QuitRequested && (line = Console.ReadLine()) != null) {
                try {
                    Console.Write(Run(line));
                }
                catch (ArgumentException e) {
                    Console.WriteLine("error: " + e.Message);
                }
            }
            Player.Shutdown();
            return 0;
        }

        /// <summary>Sets the paths, registers the scenes, loads the first scene and, for the
        /// splash, runs frames until the main scene has loaded; then calls loaded, and lets the
        /// scene settle.</summary>
        public static void Start(string scene, string dataFolder, Action loaded = null)
        {
            Directory.CreateDirectory(dataFolder);
            Application.persistentDataPath = dataFolder;
            Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
            Application.dataPath = AppContext.BaseDirectory;
            // Cleared so that a quit left over from an earlier run does not stop the loop at once.
            Application.QuitRequested = false;
            Scenes.Register();
            Player.LoadScene(scene);
            // A one-minute cap keeps a splash that never moves on from hanging; on timeout the run
            // goes on with Splash still active.
            var deadline = DateTime.UtcNow.AddMinutes(1);
            while (Player.ActiveScene == "Splash" && DateTime.UtcNow < deadline) Player.Frame();
            loaded?.Invoke();
            // Twice the usual settle, 120 frames, for the freshly loaded scene.
            Player.Frames(SettleFrames * 2);
        }

        /// <summary>Runs one command and returns what it prints.</summary>
        public static string Run(string line)
        {
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) return "";
            // The text after the command word, with inner spacing kept, so names and typed text
            // may hold spaces: "type  hello world" gives "hello world".
            var rest = line.Trim().Substring(words[0].Length).Trim();
            switch (words[0]) {
                // The numeric form is tried first: "tap 300 500" presses that point, and "tap
                // Play" looks up the object by name.
                case "tap" when words.Length == 3 && IsNumber(words[1]) && IsNumber(words[2]):
                    Tap(new Vector2(Number(words[1]), Number(words[2])));
                    return "";
                case "tap" when rest.Length > 0:
                    Tap(View.Center(View.Find(rest)));
                    return "";
                case "tile" when words.Length == 3:
                    // The cast truncates, so "tile 2.7 1" picks column 2.
                    Tap(View.Center(View.Tile((int) Number(words[1]), (int) Number(words[2]))));
                    return "";
                case "drag" when words.Length == 5:
                    Drag(new Vector2(Number(words[1]), Number(words[2])), new Vector2(Number(words[3]), Number(words[4])));
                    return "";
                case "type" when rest.Length > 0:
                    View.Field().text = rest;
                    Player.Frames(SettleFrames);
                    return "";
                case "escape":
                    Player.PressEscape();
                    Player.Frames(SettleFrames);
                    return "";
                case "wait" when words.Length == 2:
                    Player.Frames((int) Number(words[1]));
                    return "";
                case "choose" when rest.Length > 0:
                    View.Dialog().Choose(Path.GetFullPath(rest));
                    Player.Frames(SettleFrames);
                    return "";
                case "cancel":
                    View.Dialog().Cancel();
                    Player.Frames(SettleFrames);
                    return "";
                case "show":
                    return View.Show();
                case "quit":
                    Application.Quit();
                    return "";
                default:
                    // Also reached when a known command has the wrong word count, such as "wait"
                    // with no number.
                    throw new ArgumentException($"unknown command: {line.Trim()}");
            }
        }

        /// <summary>
        /// Invariant culture makes "1.5" parse the same whatever the machine's locale.
        /// </summary>
        private static bool IsNumber(string word) => float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out _);

        private static float Number(string word)
        {
            if (!float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)) {
                throw new ArgumentException($"not a number: {word}");
            }
            return value;
        }

        public static void Tap(Vector2 point)
        {
            Player.PointerDown(point);
            // One frame between press and release, so the press is seen on a frame of its own.
            Player.Frame();
            Player.PointerUp(point);
            Player.Frames(SettleFrames);
        }

        /// <summary>Presses at from, moves to to in steps, one frame each, starting slowly as a
        /// finger does, and lets go.</summary>
        public static void Drag(Vector2 from, Vector2 to, int steps = 10)
        {
            Player.PointerDown(from);
            Player.Frame();
            for (var i = 1; i <= steps; i++) {
                var t = (float) i / steps;
                // Squaring t eases the start: with 10 steps the first move covers 1% of the way,
                // the fifth 25%, and the last lands exactly on to.
                Player.PointerDrag(from + (to - from) * (t * t));
                Player.Frame();
            }
            Player.PointerUp(to);
            Player.Frames(SettleFrames);
        }
    }
}

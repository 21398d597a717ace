using System;
using System.Linq;
using Assets.Scripts.AlephGenerator;
using Assets.Scripts.Models;
using Assets.Scripts.Persistence;
using Assets.Scripts.UI;
using Assets.Scripts.UI.Buttons;
using Assets.Scripts.UI.Buttons.Settings;
using Assets.Scripts.UI.EndGame;
using Assets.Scripts.UI.Endless;
using Assets.Scripts.UI.Game;
using Assets.Scripts.UI.LevelEditor;
using Assets.Scripts.UI.LevelSelect;
using Assets.Scripts.UI.MainMenu;
using Assets.Scripts.Utility;
using UnityEngine;
using OxOD;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Builds the scenes that the missing scene and prefab assets would hold: the objects, their
    /// components, tags and inspector values, and the animator tables. World units are screen
    /// pixels on a 600 × 1000 screen; a smaller z is nearer the player.
    /// </summary>
    public static class Scenes
    {
        /// <summary>The campaign's size: the crown follows its last level.</summary>
        public const int CampaignLevels = 10;

        /// <summary>Endless mode opens with the campaign's first row.</summary>
        public const int UnlockEndlessAfter = 5;

        public static void Register()
        {
            Player.RegisterScene("Splash", Splash);
            Player.RegisterScene("Main", MainScene);
            Player.RegisterScene("LevelEditor", LevelEditorScene);
        }

        #region Helpers

        public static GameObject Make(string name, Transform parent, Vector3 localPosition, params Type[] components)
        {
            var gameObject = new GameObject(name, components);
            gameObject.transform.SetParent(parent, false);
            gameObject.transform.localPosition = localPosition;
            return gameObject;
        }

        /// <summary>An object with a RectTransform of the given size.</summary>
        public static GameObject Rect(string name, Transform parent, Vector3 localPosition, float width, float height, params Type[] components)
        {
            var gameObject = Make(name, parent, localPosition, new[] { typeof(RectTransform) }.Concat(components).ToArray());
            ((RectTransform) gameObject.transform).sizeDelta = new Vector2(width, height);
            foreach (var box in gameObject.GetComponents<BoxCollider2D>()) box.size = new Vector2(width, height);
            return gameObject;
        }

        public static T Get<T>(GameObject gameObject) => gameObject.GetComponent<T>();

        public static void Animate(GameObject gameObject, AnimatorController controller) =>
            gameObject.GetComponent<Animator>().Controller = controller;

        /// <summary>A state machine with one Bool per enum member and a state for each, which its
        /// Bool leads to from the other members' states.</summary>
        public static AnimatorController EnumStates<T>(string defaultState) where T : struct, Enum
        {
            var controller = new AnimatorController { DefaultState = defaultState };
            var names = Enum.GetNames<T>();
            foreach (var name in names) {
                controller.Bool(name).State(name);
                foreach (var from in names.Where(from => from != name)) controller.Transition(from, name, name);
            }
            return controller;
        }

        /// <summary>The sound effects prefab: every clip a blank placeholder with its name.</summary>
        private static GameObject SfxPrefab()
        {
            var sfx = Make("Sfx", null, Vector3.zero, typeof(SpriteRenderer), typeof(DoxSoundEffects));
            var effects = Get<DoxSoundEffects>(sfx);
            foreach (var field in typeof(DoxSoundEffects).GetFields().Where(f => f.FieldType == typeof(AudioClip))) {
                field.SetValue(effects, new AudioClip { name = field.Name.Replace("Clip", "") });
            }
            return Player.Prefab(sfx);
        }

        /// <summary>A menu button's animator: taps, and the confirmation of buttons that ask for it.</summary>
        private static AnimatorController MenuButtonStates() =>
            new AnimatorController { DefaultState = "Idle" }
                .Trigger("TapBegin").Trigger("TapOrDragEnd").Trigger("TapOrDragCancel").Bool("Confirming")
                .State("EnterConfirm", 0.5f)
                .Transition(null, "Confirming", "EnterConfirm", true)
                .Transition("EnterConfirm", null, "Confirm")
                .Transition("Confirm", "Confirming", "Idle", false)
                .Transition("EnterConfirm", "Confirming", "Idle", false);

        /// <summary>A child tagged Underlay or Overlay, with an animator.</summary>
        private static GameObject Layer(string tag, Transform parent)
        {
            var layer = Rect(tag, parent, Vector3.zero, 1, 1, typeof(Animator), typeof(SpriteRenderer));
            layer.tag = tag;
            return layer;
        }

        #endregion

        #region Splash

        private static void Splash()
        {
            var persistence = Make("Persistence", null, Vector3.zero, typeof(Persistence));
            persistence.tag = "Persistence";
            Player.Prefab(persistence);
            var genome = Make("Genome", null, Vector3.zero, typeof(Genome));
            genome.tag = Genome.GenomeTag;
            Get<Genome>(genome).GenomePath = "Genome.json";
            Player.Prefab(genome);

            var splash = Rect("Splash", null, new Vector3(300, 500), 600, 1000,
                typeof(TransitionAfterAnimation), typeof(FindOrCreateSingletons), typeof(DefaultFrameRate),
                typeof(DisableMultiTouch), typeof(VerticalScreenLock), typeof(SpriteRenderer));
            Animate(splash, new AnimatorController { DefaultState = "Logo" }.State("Logo").Transition("Logo", null, "Done"));
            var transition = Get<TransitionAfterAnimation>(splash);
            transition.TargetAnimation = "Done";
            transition.Scene = "Main";
            var singletons = Get<FindOrCreateSingletons>(splash);
            singletons.Persistence = persistence;
            singletons.Genome = genome;
        }

        #endregion

        #region Main

        private static void MainScene()
        {
            var sfx = SfxPrefab();
            var observer = Make("GameObserver", null, Vector3.zero, typeof(GameObserver));
            observer.tag = GameObserver.Tag;
            var gameObserver = Get<GameObserver>(observer);

            // The menu strip: endless, main menu and level select side by side, moved by swipes.
            var config = new SwipeConfig { NumScreens = 3, InitialScreen = 1, ScreenIndex = 1, BlacklistedDirections = new[] { Direction.Right } };
            var screen = Rect("MainGui", null, new Vector3(300, 500, -1), 600, 1000,
                typeof(MainGuiSwipe), typeof(ScreenAdjustor), typeof(Canvas));
            var strip = Rect("Strip", screen.transform, new Vector3(0, 0, 1), 1800, 1000);
            SwipeControl(screen, config, strip, screen, null);

            var endlessPage = Rect("EndlessPage", strip.transform, new Vector3(-600, 0), 600, 1000);
            var mainMenu = Rect("MainMenu", strip.transform, Vector3.zero, 600, 1000);
            var levelSelectPage = Rect("LevelSelectPage", strip.transform, new Vector3(600, 0), 600, 1000);
            var endlessInView = Make("EndlessInView", endlessPage.transform, Vector3.zero, typeof(InView));
            var mainMenuInView = Make("MainMenuInView", mainMenu.transform, Vector3.zero, typeof(InView));
            var levelSelectInView = Make("LevelSelectInView", levelSelectPage.transform, Vector3.zero, typeof(InView));
            var title = Rect("Title", mainMenu.transform, new Vector3(0, 250), 400, 150, typeof(TapToEmitParticles), typeof(SpriteRenderer));
            Animate(title, MenuButtonStates());
            Get<TapToEmitParticles>(title).RequiresGameBoard = false;
            Get<TapToEmitParticles>(title).RequiresSfx = false;

            var play = Arrow("Play", mainMenu.transform, new Vector3(0, -100), Direction.Left, screen);
            var fromLevelSelect = Arrow("BackToMenu", levelSelectPage.transform, new Vector3(-220, 430), Direction.Right, screen);
            var fromEndless = Arrow("EndlessBackToMenu", endlessPage.transform, new Vector3(220, 430), Direction.Left, screen);

            var toEndless = Rect("ToEndless", mainMenu.transform, new Vector3(0, -300), 300, 100,
                typeof(BoxCollider2D), typeof(LockedOnLevelCompletion), typeof(Vibration));
            Animate(toEndless, EnumStates<LockedOnLevelCompletion.LockState>("None")
                .Trigger("Invalid").State("EndlessUnlocked", 1f)
                .Transition("Unlocked", null, "EndlessUnlocked").Transition("EndlessUnlocked", null, "TrueIdle"));
            var locked = Get<LockedOnLevelCompletion>(toEndless);
            locked.LevelsRequiredToUnlock = UnlockEndlessAfter;
            locked.SwipeControl = Get<SwipeControl>(screen);
            locked.Sfx = sfx;
            locked.ToEndless = Get<SpriteRenderer>(Make("ToEndlessSign", toEndless.transform, Vector3.zero, typeof(SpriteRenderer)));
            var toEndlessSwipe = Get<AutoSwipe>(toEndless);
            toEndlessSwipe.Direction = Direction.Right;
            toEndlessSwipe.SwipeControl = Get<SwipeControl>(screen);
            toEndlessSwipe.enabled = false;
            Get<SwipeControl>(screen).LockedOnLevelCompletion = locked;

            var levelSelector = LevelSelector(levelSelectPage, config, strip, screen, sfx);

            // The campaign's game, shown in place of the menu strip while a level is played: the
            // board and its menu bar under one root, which the observer switches. The overlays stay
            // beside it, as the observer fades them while the game is off.
            var game = Make("Game", null, Vector3.zero);
            var board = CampaignBoard(sfx, gameObserver, game.transform);
            InLevelSettings(board, sfx);
            game.SetActive(false);

            gameObserver.GameBoardObject = game;
            gameObserver.GameBoard = Get<UnityGameBoard>(board);
            gameObserver.MainGuiObject = screen;
            gameObserver.LevelSelector = levelSelector;
            gameObserver.FromEndless = fromEndless;
            gameObserver.FromLevelSelect = fromLevelSelect;
            gameObserver.EndlessInView = Get<InView>(endlessInView);
            gameObserver.MainMenuInView = Get<InView>(mainMenuInView);
            gameObserver.LevelSelectInView = Get<InView>(levelSelectInView);
            gameObserver.LockedOnLevelCompletion = locked;
            gameObserver.ButtonOverlay = Get<UnityGameBoard>(board).ButtonOverlay;
            gameObserver.MenuOverlay = Get<UnityGameBoard>(board).MenuOverlay;
            gameObserver.UiButtonsToTrack = Get<UnityGameBoard>(board).Menus.Select(Get<AbstractUIButton>).ToList();

            var procedural = Get<ProceduralLevelObserver>(observer);
            procedural.AvailableLayouts = Enum.GetValues<PuzzleLayout>().Where(layout => layout > PuzzleLayout.Nonstandard).ToArray();
            EndlessBoard(endlessPage, config, strip, screen, sfx, procedural);
        }

        private static SwipeControl SwipeControl(GameObject on, SwipeConfig config, GameObject controlArea, GameObject screenSpace, LockedOnLevelCompletion locked)
        {
            var swipe = Get<SwipeControl>(on);
            swipe.Config = config;
            swipe.ControlArea = (RectTransform) controlArea.transform;
            swipe.ScreenSpace = (RectTransform) screenSpace.transform;
            swipe.LockedOnLevelCompletion = locked;
            return swipe;
        }

        private static AutoSwipe Arrow(string name, Transform parent, Vector3 position, Direction direction, GameObject screen)
        {
            var arrow = Rect(name, parent, position, 120, 100, typeof(BoxCollider2D), typeof(AutoSwipe), typeof(SpriteRenderer));
            var autoSwipe = Get<AutoSwipe>(arrow);
            autoSwipe.Direction = direction;
            autoSwipe.SwipeControl = Get<SwipeControl>(screen);
            return autoSwipe;
        }

        /// <summary>
        /// The level select: a grid of level tiles in cells of 100 pixels, five to a row, the rows
        /// running downwards. Its window (the collider, from its origin up) is two rows tall, so
        /// that the ten bundled levels and the crown's row scroll; the grid starts with its first
        /// row at the window's top.
        /// </summary>
        private static LevelSelector LevelSelector(GameObject page, SwipeConfig config, GameObject strip, GameObject screen, GameObject sfx)
        {
            const float rows = 2;
            var selectorObject = Rect("LevelSelector", page.transform, new Vector3(-250, 100), 5, rows,
                typeof(LevelSelector), typeof(EventTrigger));
            selectorObject.transform.localScale = new Vector3(100, 100, 1);
            var collider = Get<BoxCollider2D>(selectorObject);
            collider.size = new Vector2(5, rows);
            collider.offset = new Vector2(2.5f, rows / 2);
            SwipeControl(selectorObject, config, strip, screen, null);

            var grid = Rect("LevelGrid", selectorObject.transform, new Vector3(0, rows - 1), 5, 20);
            grid.tag = "LevelGrid";
            grid.transform.localScale = new Vector3(1, -1, 1);

            var progress = Rect("LevelProgress", null, Vector3.zero, 1, 1, typeof(LevelProgress), typeof(Vibration));
            Get<CircleCollider2D>(progress).radius = 0.45f;
            Animate(progress, EnumStates<LevelAvailability>("None"));
            Player.Prefab(progress);

            var rowNumber = Rect("RowNumber", null, Vector3.zero, 1, 1, typeof(RowNumber));
            Make("Number", rowNumber.transform, Vector3.zero, typeof(SpriteRenderer));
            Get<RowNumber>(rowNumber).Sfx = sfx;
            Player.Prefab(rowNumber);

            // LevelSelector places the crown five rows above its own row (and turns it over), so the
            // crown's shape sits that far off its origin, in the row after the last level's.
            var crown = Rect("KingMe", null, Vector3.zero, 5, 1, typeof(KingMe), typeof(BoxCollider2D), typeof(SpriteRenderer));
            Get<BoxCollider2D>(crown).offset = new Vector2(0, -5.5f);
            Get<KingMe>(crown).LevelsToKing = CampaignLevels;
            Animate(crown, EnumStates<KingMe.KingState>("Hidden"));
            Player.Prefab(crown);

            var selector = Get<LevelSelector>(selectorObject);
            selector.Progress = progress;
            selector.RowNumber = rowNumber;
            selector.KingMe = crown;
            return selector;
        }

        /// <summary>
        /// A game board: 5 × 8 cells of 100 pixels with its tiles, the two overlays that fade over
        /// it and its menu bar, and the menu bar above it, all placed as on a screen whose bottom
        /// left is at origin.
        /// </summary>
        private static GameObject Board(string name, string tag, Transform parent, Vector3 origin, GameObject sfx, out GameObject bar, params Type[] components)
        {
            // The overlays come first, so that the board and its menus, drawn after them, take the touches.
            var buttonOverlay = Overlay(name + "ButtonOverlay", parent, origin + new Vector3(300, 500, 1), 600, 800);
            var menuOverlay = Overlay(name + "MenuOverlay", parent, origin + new Vector3(300, 950, 1), 600, 100);
            var board = Rect(name, parent, origin + new Vector3(50, 100), 5, 8, new[] { typeof(UnityGameBoard) }.Concat(components).ToArray());
            board.tag = tag;
            board.transform.localScale = new Vector3(100, 100, 1);
            var collider = Get<BoxCollider2D>(board);
            collider.size = new Vector2(5, 8);
            collider.offset = new Vector2(2.5f, 4);
            var unityBoard = Get<UnityGameBoard>(board);
            unityBoard.ButtonPrefab = TilePrefab(sfx);
            unityBoard.Sfx = sfx;
            unityBoard.ButtonOverlay = buttonOverlay;
            unityBoard.MenuOverlay = menuOverlay;
            bar = Rect(name + "Menus", parent, origin + new Vector3(300, 950), 600, 100);
            return board;
        }

        /// <summary>The menu bar's buttons, from the left; the board's Menus, with its Counter first.</summary>
        private static void Menus(GameObject board, GameObject bar, GameObject sfx, params Type[] buttons)
        {
            var unityBoard = Get<UnityGameBoard>(board);
            var counter = MenuButton(typeof(Counter), "Counter", bar.transform, new Vector3(-200, 0), sfx, board.tag);
            Layer("Underlay", counter.transform);
            Layer("Overlay", counter.transform);
            Make("Digits", counter.transform, Vector3.zero, typeof(SpriteRenderer));
            var counterStates = MenuButtonStates().Trigger("0_Dark");
            for (var i = 1; i <= 60; i++) counterStates.Trigger(i.ToString());
            Animate(counter, counterStates);
            unityBoard.Counter = Get<Counter>(counter);
            unityBoard.Menus = new[] { counter }
                .Concat(buttons.Select((type, i) => MenuButton(type, type.Name, bar.transform, new Vector3(-80 + 120 * i, 0), sfx, board.tag)))
                .ToArray();
        }

        /// <summary>The campaign's board, with the trophy that follows a solved level.</summary>
        private static GameObject CampaignBoard(GameObject sfx, GameObserver observer, Transform game)
        {
            var board = Board("GameBoard", UnityGameBoard.Tag, null, Vector3.zero, sfx, out var bar, typeof(GameBoardButtonSelection));
            board.transform.SetParent(game);
            bar.transform.SetParent(game);
            var trophy = Rect("LevelComplete", board.transform, new Vector3(2.5f, 4, -1), 3, 3,
                typeof(NextLevel), typeof(SimpleSpriteColor));
            // A completion mode's bool shows the trophy, which then spins until the mode is reset.
            var trophyStates = new AnimatorController { DefaultState = "Hidden" }
                .Trigger("TapBegin").Trigger("TapEnd").Trigger("TapCancel").Bool("None", true)
                .State("Trophy", 1f).Transition("Trophy", null, "TrophySpinning")
                .Transition(null, "None", "Hidden", true);
            foreach (var mode in Enum.GetNames<Assets.Scripts.UI.Game.LevelCompletionMode>().Where(m => m != "None")) {
                trophyStates.Bool(mode).Transition("Hidden", mode, "Trophy", true);
            }
            Animate(trophy, trophyStates);
            Get<NextLevel>(trophy).Sfx = sfx;
            Get<NextLevel>(trophy).Observer = observer;
            Get<Fade>(trophy).Color = new Color(1, 1, 1, 1);
            trophy.SetActive(false);
            Get<UnityGameBoard>(board).LevelComplete = Get<NextLevel>(trophy);

            // The menu buttons are hidden until a level fades in.
            Menus(board, bar, sfx, typeof(Undo), typeof(Restart), typeof(Assets.Scripts.UI.Buttons.LevelSelect));
            foreach (var menu in Get<UnityGameBoard>(board).Menus) menu.SetActive(false);
            return board;
        }

        /// <summary>
        /// The endless page's board (tagged EndlessGameBoard, its touches routed by
        /// EndlessSwipeControl), its completion with Next and Previous, its menu bar with the
        /// button that gives up on a puzzle, and the horde shown while a puzzle is made.
        /// </summary>
        private static void EndlessBoard(GameObject page, SwipeConfig config, GameObject strip, GameObject screen, GameObject sfx, ProceduralLevelObserver procedural)
        {
            var board = Board("EndlessBoard", "EndlessGameBoard", page.transform, new Vector3(-300, -500), sfx, out var bar, typeof(EndlessSwipeControl));
            SwipeControl(board, config, strip, screen, null);
            var unityBoard = Get<UnityGameBoard>(board);

            var complete = Rect("EndlessLevelComplete", board.transform, new Vector3(2.5f, 4, -1), 5, 3, typeof(EndlessLevelComplete));
            var levelComplete = Get<EndlessLevelComplete>(complete);
            levelComplete.Next = Get<Animator>(EndlessButton(typeof(NextEndless), "Next", complete.transform, new Vector3(1.2f, 0), sfx, procedural));
            levelComplete.Previous = Get<Animator>(EndlessButton(typeof(PreviousEndless), "Previous", complete.transform, new Vector3(-1.2f, 0), sfx, procedural));
            complete.SetActive(false);
            unityBoard.LevelComplete = levelComplete;
            Menus(board, bar, sfx, typeof(Undo), typeof(GenerateEndlessLevel));

            var horde = Make("HordeIsComing", page.transform, new Vector3(0, 0, -2), typeof(ParticleSystem), typeof(Animator), typeof(SpriteRenderer));
            Animate(horde, new AnimatorController().Trigger("ForceCreate").Trigger("LevelComplete"));
            horde.SetActive(false);

            procedural.GameBoard = unityBoard;
            procedural.HordeIsComing = horde;
            procedural.EndlessSwipeControl = Get<EndlessSwipeControl>(board);
            procedural.ButtonOverlayFade = Get<Fade>(unityBoard.ButtonOverlay);
            procedural.MenuOverlayFade = Get<Fade>(unityBoard.MenuOverlay);
        }

        private static GameObject EndlessButton(Type type, string name, Transform parent, Vector3 position, GameObject sfx, ProceduralLevelObserver observer)
        {
            var button = MenuButton(type, name, parent, position, sfx, "EndlessGameBoard");
            ((RectTransform) button.transform).sizeDelta = new Vector2(2, 1);
            Get<BoxCollider2D>(button).size = new Vector2(2, 1);
            Get<Fade>(button).Color = new Color(1, 1, 1, 1);
            ((AbstractEndlessNextlevel) Get<AbstractUIButton>(button)).Observer = observer;
            return button;
        }

        /// <summary>
        /// The in-level settings: the gear in the menu bar, and the panel (tagged InLevelSettings)
        /// that it slides in from the right, with the sound and vibration switches; and the
        /// tutorial's gesture hint.
        /// </summary>
        public static void InLevelSettings(GameObject board, GameObject sfx)
        {
            var unityBoard = Get<UnityGameBoard>(board);
            var menus = unityBoard.Menus[0].transform.parent.gameObject;
            var gear = MenuButton(typeof(InLevelSettings), "Settings", menus.transform, new Vector3(280, 0), sfx, board.tag);
            gear.SetActive(false);
            unityBoard.Menus = unityBoard.Menus.Append(gear).ToArray();
            Animate(gear, MenuButtonStates().Trigger("SettingsIconReset").Trigger("SettingSpinBegin").Trigger("SettingSpinDone"));

            // Panel units are 50 pixels, so the gear's slide of 10.5 units brings it from off the
            // screen's right edge onto the board.
            var holder = Make("SettingsHolder", menus.transform, new Vector3(-300, -450, -1));
            holder.transform.localScale = new Vector3(50, 50, 1);
            var panel = Rect("InLevelSettings", holder.transform, new Vector3(18, 0), 8, 4, typeof(SpriteRenderer));
            panel.tag = "InLevelSettings";
            foreach (var (name, type, x) in new[] { ("Sound", typeof(SfxSetting), -2f), ("Vibration", typeof(VibrationSetting), 2f) }) {
                var setting = Rect(name, panel.transform, new Vector3(x, 0), 2, 2, type, typeof(Vibration), typeof(SpriteRenderer));
                Animate(setting, MenuButtonStates().Bool("Enabled", true));
                var button = Get<AbstractUIButton>(setting);
                button.Sfx = sfx;
                button.GameBoardTag = board.tag;
            }

            var gesture = Make("Gesture", board.transform, new Vector3(2.5f, 4, -1), typeof(Gesture));
            Animate(gesture, EnumStates<GestureType>("Idle"));
            Get<Gesture>(gesture).GameBoard = Get<UnityGameBoard>(board);
        }

        /// <summary>The gesture hint's states, named as Gesture's animator bools.</summary>
        private enum GestureType
        {
            Idle,
            Drag,
            Tap
        }


        private static GameObject MenuButton(Type type, string name, Transform parent, Vector3 position, GameObject sfx, string boardTag)
        {
            var button = Rect(name, parent, position, 100, 100, type, typeof(Vibration), typeof(SpriteRenderer));
            Animate(button, MenuButtonStates());
            var uiButton = Get<AbstractUIButton>(button);
            uiButton.Sfx = sfx;
            uiButton.GameBoardTag = boardTag;
            return button;
        }

        private static GameObject Overlay(string name, Transform parent, Vector3 position, float width, float height)
        {
            var overlay = Rect(name, parent, position, width, height, typeof(Fade));
            Get<Fade>(overlay).Color = new Color(0, 0, 0, 1);
            Get<Fade>(overlay).FadeInDurationSeconds = 0.25f;
            Get<Fade>(overlay).FadeOutDurationSeconds = 0.25f;
            return overlay;
        }

        /// <summary>
        /// A tile: UnityButton with its collider, renderer and animator, the Underlay and Overlay
        /// children, and the dragged copy that follows the pointer.
        /// </summary>
        private static GameObject TilePrefab(GameObject sfx)
        {
            var tile = Rect("Button", null, Vector3.zero, 1, 1, typeof(UnityButton));
            Layer("Underlay", tile.transform);
            Layer("Overlay", tile.transform);
            // Reset comes first: UpdateTo resets a tile just before a swap's PostSwap.
            var states = new AnimatorController { DefaultState = "Idle" }
                .Trigger("Reset").Transition(null, "Reset", "Idle")
                .Bool("BeingDestroyed").State("Destroying", 0.3f).State("Erased", 0.3f).State("PostSolved", 0.5f);
            foreach (var trigger in new[] { "TapBegin", "TapOrDragEnd", "TapOrDragCancel", "DragBegin", "PreErase", "TwiceToTurned", "EmptyToHalf", "EmptyToSolid", "HalfToSolid", "RotateUp", "RotateDown", "RotateLeft", "RotateRight" }) {
                states.Trigger(trigger);
            }
            foreach (var solved in new[] { "SolvedByTap", "SolvedByDrag", "PostSwap", "Unlocked", "SolvedByOtherButton", "PostSolved" }) {
                states.Trigger(solved).Transition(null, solved, "PostSolved");
            }
            states.Trigger("Destroying").Transition(null, "Destroying", "Destroying").Transition("Destroying", null, "PostSolved")
                .Trigger("Erased").Transition(null, "Erased", "Erased").Transition("Erased", null, "PostSolved")
                .Transition(null, "BeingDestroyed", "BeingDestroyed", true).Transition("BeingDestroyed", "BeingDestroyed", "PostSolved", false)
                .Trigger("Undo").Transition(null, "Undo", "Idle");
            foreach (var type in Enum.GetNames<ButtonType>()) states.Trigger(type);
            Animate(tile, states);

            var dragged = Rect("DraggedButton", null, Vector3.zero, 1, 1, typeof(SpriteRenderer), typeof(CircleCollider2D));
            Get<CircleCollider2D>(dragged).radius = 0.1f;
            Player.Prefab(dragged);

            var unityButton = Get<UnityButton>(tile);
            unityButton.DraggableButton = dragged;
            unityButton.Sfx = sfx;
            return Player.Prefab(tile);
        }

        #endregion

        #region LevelEditor

        /// <summary>
        /// The level editor: its grid (cells of 80 pixels), the toolbar with one tile source for
        /// each kind and direction, the move limit's field, the Generate, Save, Load and Play
        /// buttons, the file dialog, and the play-test board with its Back button.
        /// </summary>
        private static void LevelEditorScene()
        {
            var sfx = SfxPrefab();
            var dialog = Get<FileDialog>(Make("FileDialog", null, Vector3.zero, typeof(FileDialog)));
            var editor = Rect("LevelEditor", null, new Vector3(300, 500), 600, 1000, typeof(QuitOnEscape));

            var grid = Rect("LevelEditorGameBoard", editor.transform, new Vector3(-280, -260), 5, 8, typeof(LevelEditorGameBoard));
            grid.tag = LevelEditorGameBoard.Tag;
            grid.transform.localScale = new Vector3(80, 80, 1);
            var gameBoard = Get<LevelEditorGameBoard>(grid);

            // The toolbar's first child is the list of sources, 80 pixels apart, that scrolls.
            var kinds = Enum.GetValues<ButtonType>().Where(type => type != ButtonType.None)
                .SelectMany(type => type is ButtonType.Destroy or ButtonType.Disable or ButtonType.Next or ButtonType.Follow
                    ? new[] { Direction.Up, Direction.Right, Direction.Down, Direction.Left }.Select(direction => (type, direction))
                    : new[] { (type, Direction.None) }).ToList();
            var toolbar = Rect("Toolbar", editor.transform, new Vector3(220, 60), 150, 640, typeof(ButtonSelector));
            var list = Rect("ButtonList", toolbar.transform, new Vector3(0, 320 - 40 * kinds.Count), 150, 80 * kinds.Count);
            for (var i = 0; i < kinds.Count; i++) {
                var (type, direction) = kinds[i];
                var name = direction == Direction.None ? type.ToString() : $"{type} {direction}";
                var source = Rect(name, list.transform, new Vector3(0, 40 * kinds.Count - 40 - 80 * i), 70, 70, typeof(ButtonSource));
                Get<CircleCollider2D>(source).radius = 35;
                Get<Image>(source).sprite = new Sprite { name = name };
                Get<ButtonData>(source).ButtonType = type;
                Get<ButtonData>(source).Direction = direction;
            }

            var moves = Rect("MovesToWin", editor.transform, new Vector3(-180, 420), 120, 80, typeof(InputField), typeof(BoxCollider2D));
            var movesText = Rect("MovesText", moves.transform, Vector3.zero, 120, 80, typeof(Text));
            Get<InputField>(moves).textComponent = Get<Text>(movesText);
            Get<InputField>(moves).text = Level.DefaultMaxMovesToWin.ToString();

            var load = Rect("Load", editor.transform, new Vector3(-40, 420), 120, 80, typeof(LevelEditorLoad));
            var save = Rect("Save", editor.transform, new Vector3(80, 420), 120, 80, typeof(LevelEditorSave));
            var generate = Rect("Generate", editor.transform, new Vector3(200, 420), 120, 80, typeof(LevelEditorGenerate));
            var play = Rect("Play", editor.transform, new Vector3(-180, 320), 120, 80, typeof(LevelEditorPlay));
            Get<LevelEditorLoad>(load).Dialog = dialog;
            Get<LevelEditorSave>(save).Dialog = dialog;
            Get<LevelEditorLoad>(load).GameBoard = gameBoard;
            Get<LevelEditorLoad>(load).MovesToWin = Get<InputField>(moves);
            Get<LevelEditorSave>(save).GameBoard = gameBoard;
            Get<LevelEditorSave>(save).MovesToWin = Get<Text>(movesText);
            Get<LevelEditorGenerate>(generate).LevelEditorLoad = Get<LevelEditorLoad>(load);
            Get<LevelEditorGenerate>(generate).ButtonProbabilities = new ButtonProbabilities();
            Get<LevelEditorPlay>(play).Save = Get<LevelEditorSave>(save);

            // The play-test: a board of its own with a menu bar and the way back.
            var playTest = Make("PlayTest", null, Vector3.zero);
            var board = Board("GameBoard", UnityGameBoard.Tag, playTest.transform, Vector3.zero, sfx, out var bar, typeof(GameBoardButtonSelection));
            Menus(board, bar, sfx, typeof(Undo), typeof(Restart));
            var back = Rect("Back", bar.transform, new Vector3(160, 0), 120, 100, typeof(InLevelBack));
            foreach (var switcher in new[] { Get<FocusSwitcher>(play), Get<FocusSwitcher>(back) }) {
                switcher.LevelEditor = editor;
                switcher.GameBoardObject = playTest;
                switcher.GameBoard = Get<UnityGameBoard>(board);
            }
            playTest.SetActive(false);
        }

        #endregion
    }
}

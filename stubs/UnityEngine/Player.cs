// Stand-in for the Unity engine (UnityEngine): the player loop, scenes and input, and the calls
// with which the example drives them in place of the engine (these names are the stand-in's own).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public static class Player
    {
        private static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        private static readonly List<SceneLoad> Loads = new List<SceneLoad>();
        internal static readonly List<Object> PendingDestroy = new List<Object>();

        /// <summary>Above 0 while a scene, a prefab or a clone is being built.</summary>
        internal static int Building;

        private static GameObject _pressed;
        private static GameObject _dragged;
        private static bool _dragging;

        public static int FrameCount { get; private set; }

        /// <summary>Real time that each frame takes at least, so that work on other threads
        /// (file copies, database tables, puzzle generation) moves on between frames.</summary>
        public static int FrameMilliseconds = 1;

        public static string ActiveScene { get; private set; }

        /// <summary>Exceptions that scripts threw, as the engine would log them.</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        internal static bool EscapeThisFrame;

        /// <summary>The part of the world that the screen shows; renderers inside it are visible.</summary>
        public static Rect ScreenRect = new Rect(0, 0, 600, 1000);

        private static readonly HashSet<GameObject> Visible = new HashSet<GameObject>();

        internal static void Register(GameObject gameObject) => Objects.Add(gameObject);

        internal static void Report(Component source, string message, Exception e)
        {
            Exceptions.Add(e);
            Console.Error.WriteLine($"[exception] {source?.GetType().Name}.{message}: {e}");
        }

        /// <summary>Game objects in the scenes (not prefabs), in the order they are drawn.</summary>
        internal static IEnumerable<GameObject> SceneObjects()
        {
            foreach (var root in Objects.Where(go => go.Live && go.transform.parent == null).ToList()) {
                foreach (var gameObject in Tree(root.transform)) yield return gameObject;
            }
        }

        private static IEnumerable<GameObject> Tree(Transform transform)
        {
            yield return transform.gameObject;
            foreach (var child in transform.Children.ToList()) {
                foreach (var gameObject in Tree(child)) yield return gameObject;
            }
        }

        #region Scenes and prefabs

        /// <summary>Registers the code that builds a scene's objects.</summary>
        public static void RegisterScene(string name, Action build) => Scenes[name] = build;

        /// <summary>Marks an object built with its scene as a prefab: outside the scene, only cloned.</summary>
        public static GameObject Prefab(GameObject gameObject)
        {
            foreach (var part in Tree(gameObject.transform)) part.IsAsset = true;
            return gameObject;
        }

        /// <summary>Leaves the current scene (but for what is kept on load) and builds the named one.</summary>
        public static void LoadScene(string name)
        {
            foreach (var root in Objects.Where(go => go.Live && go.transform.parent == null && !go.KeptOnLoad).ToList()) {
                DestroyNow(root);
            }
            ActiveScene = name;
            var before = Objects.Count;
            Building++;
            try {
                Scenes[name]();
            }
            finally {
                Building--;
            }
            Wake(Objects.Skip(before).ToList());
        }

        internal static AsyncOperation LoadSceneAsync(string name)
        {
            if (!Scenes.ContainsKey(name)) throw new ArgumentException($"Scene {name} is not registered.");
            var load = new SceneLoad(name);
            Loads.Add(load);
            return load;
        }

        private sealed class SceneLoad : AsyncOperation
        {
            public readonly string Name;

            public SceneLoad(string name)
            {
                Name = name;
            }

            /// <summary>Loading stops at 0.9 until activation is allowed.</summary>
            public bool Advance()
            {
                if (progress < 0.9f) {
                    progress = 0.9f;
                    return false;
                }
                if (!allowSceneActivation) return false;
                LoadScene(Name);
                progress = 1f;
                isDone = true;
                return true;
            }
        }

        /// <summary>Ends a build: the new objects get Awake and OnEnable, as a loaded scene's do.</summary>
        internal static void Wake(IEnumerable<GameObject> created)
        {
            var list = created.ToList();
            foreach (var gameObject in list) gameObject.Dormant = false;
            foreach (var gameObject in list.Where(go => go.Live && go.activeInHierarchy)) {
                foreach (var behaviour in gameObject.Components.OfType<Behaviour>().ToList()) {
                    if (!behaviour.Awoken && gameObject.activeInHierarchy) Awaken(behaviour);
                }
            }
        }

        internal static void Awaken(Behaviour behaviour)
        {
            behaviour.Awoken = true;
            behaviour.Send("Awake");
            if (behaviour.enabled && behaviour.gameObject.activeInHierarchy && !behaviour.EnabledSent) {
                behaviour.EnabledSent = true;
                behaviour.Send("OnEnable");
            }
        }

        #endregion

        #region Frames

        /// <summary>One frame: Start, Update, animators, coroutines, Start of what the frame created,
        /// LateUpdate, FixedUpdate, then destruction.</summary>
        public static void Frame()
        {
            foreach (var load in Loads.ToList()) {
                if (load.Advance()) Loads.Remove(load);
            }

            var behaviours = Running().ToList();
            StartNew(behaviours);
            Send(behaviours, "Update");

            foreach (var animator in SceneObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<Animator>())) {
                animator.Advance(Time.deltaTime);
            }

            foreach (var behaviour in SceneObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<MonoBehaviour>()).ToList()) {
                foreach (var routine in behaviour.Routines.ToList()) {
                    if (routine.StartedFrame < FrameCount && !behaviour.IsDestroyed) routine.Step();
                }
            }

            UpdateVisibility();
            StartNew(Running().ToList());
            Send(behaviours, "LateUpdate");
            Send(behaviours, "FixedUpdate");

            foreach (var obj in PendingDestroy.ToList()) DestroyNow(obj);
            PendingDestroy.Clear();
            EscapeThisFrame = false;
            if (FrameMilliseconds > 0) System.Threading.Thread.Sleep(FrameMilliseconds);
            FrameCount++;
            Time.time += Time.deltaTime;
        }

        /// <summary>Starts those of the running behaviours that have not started.</summary>
        private static void StartNew(List<MonoBehaviour> running)
        {
            foreach (var behaviour in running.Where(b => !b.Started && b.isActiveAndEnabled)) {
                behaviour.Started = true;
                behaviour.Send("Start");
            }
        }

        /// <summary>Sends OnBecameVisible / OnBecameInvisible when a renderer enters or leaves the screen.</summary>
        private static void UpdateVisibility()
        {
            foreach (var gameObject in SceneObjects().ToList()) {
                var renderer = gameObject.GetComponent<SpriteRenderer>();
                var visible = renderer && renderer.enabled && gameObject.activeInHierarchy && ScreenRect.Contains(gameObject.transform.position);
                if (visible == Visible.Contains(gameObject)) continue;
                if (visible) Visible.Add(gameObject);
                else Visible.Remove(gameObject);
                foreach (var behaviour in gameObject.GetComponents<MonoBehaviour>()) {
                    if (behaviour.Awoken) behaviour.Send(visible ? "OnBecameVisible" : "OnBecameInvisible");
                }
            }
            Visible.RemoveWhere(go => !go);
        }

        /// <summary>Sends OnApplicationQuit, as the engine does when the program ends, and closes the log.</summary>
        public static void Shutdown()
        {
            foreach (var behaviour in Running().ToList()) behaviour.Send("OnApplicationQuit");
            Debug.Close();
        }

        /// <summary>Destroys every object and closes the log, so that a new start begins from nothing.</summary>
        public static void Reset()
        {
            foreach (var root in Objects.Where(go => go.transform.parent == null).ToList()) DestroyNow(root);
            Objects.Clear();
            Loads.Clear();
            PendingDestroy.Clear();
            Visible.Clear();
            Exceptions.Clear();
            ActiveScene = null;
            _pressed = null;
            _dragged = null;
            Debug.Close();
        }

        public static void Frames(int count)
        {
            for (var i = 0; i < count && !Application.QuitRequested; i++) Frame();
        }

        private static IEnumerable<MonoBehaviour> Running() =>
            SceneObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<MonoBehaviour>());

        private static void Send(List<MonoBehaviour> behaviours, string message)
        {
            foreach (var behaviour in behaviours.Where(b => b.Started && b.isActiveAndEnabled)) behaviour.Send(message);
        }

        private static void DestroyNow(Object obj)
        {
            if (!obj) return;
            if (obj is Component component) {
                if (component is Behaviour behaviour && behaviour.EnabledSent) behaviour.Send("OnDisable");
                (component as MonoBehaviour)?.StopAllCoroutines();
                component.IsDestroyed = true;
                component.gameObject.RemoveComponent(component);
                return;
            }

            var gameObject = (GameObject) obj;
            foreach (var part in Tree(gameObject.transform).Reverse().ToList()) {
                foreach (var behaviour in part.Components.OfType<Behaviour>()) {
                    (behaviour as MonoBehaviour)?.StopAllCoroutines();
                    if (behaviour.EnabledSent) {
                        behaviour.EnabledSent = false;
                        behaviour.Send("OnDisable");
                    }
                    if (behaviour.Awoken) behaviour.Send("OnDestroy");
                }
                foreach (var part2 in part.Components) part2.IsDestroyed = true;
                part.IsDestroyed = true;
                Objects.Remove(part);
            }
            gameObject.transform.parent?.Children.Remove(gameObject.transform);
        }

        #endregion

        #region Input

        /// <summary>The object that a pointer at this screen point hits: of those whose collider
        /// contains it (or, for an object without a collider that takes pointer events itself,
        /// whose rect does), the one drawn last: the nearest (smallest z), then the latest in the
        /// hierarchy.</summary>
        public static GameObject Hit(Vector2 point)
        {
            GameObject hit = null;
            foreach (var gameObject in SceneObjects().Where(go => go.activeInHierarchy)) {
                var colliders = gameObject.GetComponents<Collider2D>();
                var inside = colliders.Length > 0
                    ? colliders.Any(c => c.enabled && c.OverlapPoint(point))
                    : gameObject.transform is RectTransform rect && rect.ContainsWorldPoint(point) && gameObject.GetComponent<IEventSystemHandler>() != null;
                if (inside && (hit == null || gameObject.transform.position.z <= hit.transform.position.z)) hit = gameObject;
            }
            return hit;
        }

        /// <summary>The handlers of a kind on one object, enabled ones only.</summary>
        private static List<T> Handlers<T>(GameObject gameObject) where T : class =>
            gameObject ? gameObject.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled).ToList() : new List<T>();

        /// <summary>The first object up from this one with a handler of the kind.</summary>
        private static GameObject HandlerObject<T>(GameObject gameObject) where T : class
        {
            for (var t = gameObject ? gameObject.transform : null; t != null; t = t.parent) {
                if (Handlers<T>(t.gameObject).Count > 0) return t.gameObject;
            }
            return null;
        }

        /// <summary>Hands the event to each handler; what one throws is logged, as the event system does.</summary>
        private static void Deliver<T>(GameObject gameObject, Action<T> send, string message) where T : class
        {
            foreach (var handler in Handlers<T>(gameObject)) {
                try {
                    send(handler);
                }
                catch (Exception e) {
                    Report(handler as Component, message, e);
                }
            }
        }

        private static PointerEventData Event(Vector2 point) => new PointerEventData { position = point };

        /// <summary>The press goes to every handler on the first object up from the one hit that
        /// has one; the drag likewise to the first with a drag handler; the release to the object
        /// that took the press.</summary>
        public static GameObject PointerDown(Vector2 point)
        {
            var hit = Hit(point);
            _pressed = HandlerObject<IPointerDownHandler>(hit);
            _dragged = HandlerObject<IDragHandler>(hit);
            _dragging = false;
            Deliver<IPointerDownHandler>(_pressed, handler => handler.OnPointerDown(Event(point)), "OnPointerDown");
            return hit;
        }

        public static void PointerDrag(Vector2 point)
        {
            if (!_dragged) return;
            if (!_dragging) {
                _dragging = true;
                Deliver<IBeginDragHandler>(_dragged, handler => handler.OnBeginDrag(Event(point)), "OnBeginDrag");
            }
            Deliver<IDragHandler>(_dragged, handler => handler.OnDrag(Event(point)), "OnDrag");
        }

        public static void PointerUp(Vector2 point)
        {
            Deliver<IPointerUpHandler>(_pressed, handler => handler.OnPointerUp(Event(point)), "OnPointerUp");
            _pressed = null;
            _dragged = null;
        }

        /// <summary>Escape is down (and up) during the next frame.</summary>
        public static void PressEscape() => EscapeThisFrame = true;

        #endregion
    }

    /// <summary>
    /// What the missing controller assets would give an Animator: its parameters, its states with
    /// their lengths, and which parameter leads from which state to which.
    /// </summary>
    public sealed class AnimatorController
    {
        public readonly List<AnimatorControllerParameter> Parameters = new List<AnimatorControllerParameter>();
        public readonly Dictionary<string, float> StateSeconds = new Dictionary<string, float>();
        public readonly List<(string From, string Parameter, bool Value, string To)> Transitions = new List<(string, string, bool, string)>();
        public string DefaultState = "Idle";

        public AnimatorController Trigger(string name) => Parameter(name, AnimatorControllerParameterType.Trigger);

        public AnimatorController Bool(string name, bool value = false) => Parameter(name, AnimatorControllerParameterType.Bool, value);

        public AnimatorController Parameter(string name, AnimatorControllerParameterType type, bool defaultBool = false)
        {
            Parameters.Add(new AnimatorControllerParameter { name = name, type = type, defaultBool = defaultBool });
            return this;
        }

        public AnimatorController State(string name, float seconds = 1f)
        {
            StateSeconds[name] = seconds;
            return this;
        }

        /// <summary>From a state (null: any state; a trigger may restart the current one) to another
        /// when the parameter is set (a trigger is used up), or a bool equals value; with no
        /// parameter, once the state has played.</summary>
        public AnimatorController Transition(string from, string parameter, string to, bool value = true)
        {
            Transitions.Add((from, parameter, value, to));
            return this;
        }
    }
}

// Stand-in for the Unity engine (UnityEngine): objects, components, game objects and transforms,
// with the lifecycle messages, coroutines and the object registry that the frame loop (Player.cs)
// drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextInstanceId = 1;

        [NonSerialized] private int _instanceId = _nextInstanceId++;
        [NonSerialized] internal bool IsDestroyed;

        private string _name;

        /// <summary>A component's name is its game object's.</summary>
        public string name
        {
            get => this is Component component && component.gameObject != null ? component.gameObject.name : _name;
            set
            {
                if (this is Component component && component.gameObject != null) component.gameObject.name = value;
                else _name = value;
            }
        }

        public int GetInstanceID() => _instanceId;

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.IsDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            var aNull = !a;
            var bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !this;
        public override int GetHashCode() => _instanceId;
        /// <summary>
        /// This stub gives the bare name, unlike Unity, which appends the type in brackets, as in
        /// "Player (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => name;

        public static T Instantiate<T>(T original) where T : Object => (T) Cloner.Clone(original, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T) Cloner.Clone(original, parent);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var clone = (T) Cloner.Clone(original, null);
            var transform = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
            transform.position = position;
            transform.rotation = rotation;
            return clone;
        }

        /// <summary>Destroyed at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (obj) Player.PendingDestroy.Add(obj);
        }

        /// <summary>The object's root stays when the next scene loads.</summary>
        public static void DontDestroyOnLoad(Object obj)
        {
            var gameObject = obj as GameObject ?? (obj as Component)?.gameObject;
            // This stub marks the root of any object passed, unlike Unity, which acts only on root
            // game objects (or components on them) and logs a warning for a child.
            if (gameObject) gameObject.transform.root.gameObject.KeptOnLoad = true;
        }

        public static T[] FindObjectsOfType<T>() where T : Object =>
            Player.SceneObjects().Where(go => go.activeInHierarchy).SelectMany(go => go.GetComponents<T>()).ToArray();
    }

    public class Component : Object
    {
        [NonSerialized] private GameObject _gameObject;

        public GameObject gameObject
        {
            get => _gameObject;
            internal set => _gameObject = value;
        }

        public Transform transform => gameObject.transform;

        public string tag
        {
            get => gameObject.tag;
            set => gameObject.tag = value;
        }

        public bool CompareTag(string tag) => gameObject.CompareTag(tag);
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
        public Component[] GetComponentsInChildren(Type type) => gameObject.GetComponentsInChildren(type);

        /// <summary>Sends a message found by name on the class or its bases, most derived first.</summary>
        internal void Send(string message, params object[] args)
        {
            var method = Messages.Find(GetType(), message);
            if (method == null) return;
            try {
                var result = method.Invoke(this, method.GetParameters().Length == 0 ? null : args);
                if (result is IEnumerator routine && this is MonoBehaviour behaviour) behaviour.StartCoroutine(routine);
            }
            catch (TargetInvocationException e) {
                Player.Report(this, message, e.InnerException);
            }
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;
        [NonSerialized] internal bool Awoken;
        [NonSerialized] internal bool Started;
        [NonSerialized] internal bool EnabledSent;

        public bool enabled
        {
            get => _enabled;
            set
            {
                _enabled = value;
                gameObject?.RefreshEnabled();
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject && gameObject.activeInHierarchy && Awoken;
    }

    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal readonly List<Routine> Routines = new List<Routine>();

        /// <summary>
        /// The routine starts and steps even when the game object is inactive, unlike Unity, which
        /// refuses to start a coroutine on an inactive game object and logs an error.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Routine(this, routine);
            Routines.Add(coroutine);
            coroutine.Step();
            return coroutine.Handle;
        }

        public void StopAllCoroutines()
        {
            foreach (var routine in Routines.ToList()) routine.Stop();
            Routines.Clear();
        }
    }

    /// <summary>
    /// One running coroutine: a stack of enumerators, the innermost on top.
    /// </summary>
    internal sealed class Routine
    {
        private readonly MonoBehaviour _owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _waitingFor;
        private float _waitedSeconds;

        public readonly Coroutine Handle = new Coroutine();

        public Routine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _stack.Push(routine);
        }

        public bool Done => _stack.Count == 0;

        /// <summary>The frame of the last step; a coroutine steps at most once a frame.</summary>
        public int StartedFrame = -1;

        /// <summary>Runs until the next yield that waits, or to the end.</summary>
        public void Step()
        {
            StartedFrame = Player.FrameCount;
            if (!Ready()) return;
            _waitingFor = null;
            while (_stack.Count > 0) {
                bool moved;
                try {
                    moved = _stack.Peek().MoveNext();
                }
                catch (Exception e) {
                    Player.Report(_owner, "coroutine", e);
                    Stop();
                    return;
                }

                if (!moved) {
                    _stack.Pop();
                    continue;
                }

                var current = _stack.Peek().Current;
                if (current is IEnumerator inner) {
                    _stack.Push(inner);
                    continue;
                }

                _waitingFor = current;
                _waitedSeconds = 0;
                break;
            }

            if (Done) {
                Handle.Done = true;
                _owner.Routines.Remove(this);
            }
        }

        private bool Ready()
        {
            switch (_waitingFor) {
                case WaitForSeconds wait:
                    _waitedSeconds += Time.deltaTime;
                    return wait.Seconds <= _waitedSeconds;
                case AsyncOperation operation:
                    return operation.isDone;
                case Coroutine coroutine:
                    return coroutine.Done;
                default:
                    return true;
            }
        }

        /// <summary>Ends the coroutine, running the finally blocks of every enumerator in it.</summary>
        public void Stop()
        {
            while (_stack.Count > 0) {
                try {
                    (_stack.Pop() as IDisposable)?.Dispose();
                }
                catch (Exception e) {
                    Player.Report(_owner, "coroutine", e);
                }
            }
            Handle.Done = true;
        }
    }

    public sealed class GameObject : Object
    {
        private readonly List<Component> _components = new List<Component>();
        private bool _activeSelf = true;

        /// <summary>A prefab: outside every scene, never sent messages, only cloned.</summary>
        internal bool IsAsset;
        internal bool KeptOnLoad;

        /// <summary>Created while a scene or prefab is built: messages wait until the build ends.</summary>
        internal bool Dormant;

        public GameObject(string name = null, params Type[] components)
        {
            this.name = name ?? "New Game Object";
            Dormant = Player.Building > 0;
            AddComponentCore(typeof(Transform));
            Player.Register(this);
            foreach (var type in components) {
                AddComponent(type);
            }
        }

        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !IsDestroyed && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        public Transform transform => (Transform) _components[0];
        public GameObject gameObject => this;

        internal IEnumerable<Component> Components => _components;

        /// <summary>Live means in a scene, awake and not being built.</summary>
        internal bool Live => !IsAsset && !Dormant && !IsDestroyed;

        public bool CompareTag(string other) => tag == other;

        public void SetActive(bool value)
        {
            if (_activeSelf == value) return;
            _activeSelf = value;
            RefreshHierarchy();
        }

        public void SetActiveRecursively(bool value)
        {
            SetActive(value);
            foreach (var child in transform.Children.ToList()) child.gameObject.SetActiveRecursively(value);
        }

        /// <summary>Types whose requirements are being added; two types may require each other.</summary>
        private readonly HashSet<Type> _adding = new HashSet<Type>();

        public Component AddComponent(Type type)
        {
            _adding.Add(type);
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true)) {
                foreach (var required in require.Types) {
                    if (_components.Any(required.IsInstanceOfType) || _adding.Contains(required)) continue;
                    AddComponent(required == typeof(Collider2D) ? typeof(BoxCollider2D) : required);
                }
            }
            _adding.Remove(type);

            var component = AddComponentCore(type);
            if (component is Behaviour behaviour && Live && activeInHierarchy) Player.Awaken(behaviour);
            return component;
        }

        public T AddComponent<T>() where T : Component => (T) AddComponent(typeof(T));

        /// <summary>Adds the component without its requirements; a Transform is the one there.</summary>
        internal Component AddComponentCore(Type type)
        {
            if (type == typeof(Transform) && _components.Count > 0) return _components[0];
            if (type == typeof(RectTransform) && _components.Count > 0 && _components[0].GetType() == typeof(Transform)) {
                var rect = new RectTransform { gameObject = this };
                rect.TakeOver((Transform) _components[0]);
                _components[0] = rect;
                return rect;
            }

            var component = (Component) Activator.CreateInstance(type, true);
            component.gameObject = this;
            if (component is BoxCollider2D box && _components[0] is RectTransform rectTransform) {
                box.size = rectTransform.sizeDelta;
            }
            _components.Add(component);
            return component;
        }

        internal void RemoveComponent(Component component) => _components.Remove(component);

        public T GetComponent<T>() => _components.Where(c => !c.IsDestroyed).OfType<T>().FirstOrDefault();
        public T[] GetComponents<T>() => _components.Where(c => !c.IsDestroyed).OfType<T>().ToArray();

        /// <summary>
        /// The walk up the parents does not check activity, so components on inactive game objects
        /// are found, unlike Unity, whose GetComponentInParent skips inactive game objects unless
        /// includeInactive is passed.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent) {
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public Component[] GetComponentsInChildren(Type type) =>
            !activeInHierarchy ? new Component[0] :
            _components.Where(c => !c.IsDestroyed && type.IsInstanceOfType(c))
                       .Concat(transform.Children.SelectMany(c => c.gameObject.GetComponentsInChildren(type)))
                       .ToArray();

        public static GameObject FindGameObjectWithTag(string tag) =>
            Player.SceneObjects().FirstOrDefault(go => go.activeInHierarchy && go.CompareTag(tag));

        public static GameObject FindWithTag(string tag) => FindGameObjectWithTag(tag);

        /// <summary>Sends OnEnable / OnDisable to the behaviours whose state changed, down the hierarchy.</summary>
        internal void RefreshHierarchy()
        {
            RefreshEnabled();
            foreach (var child in transform.Children.ToList()) child.gameObject.RefreshHierarchy();
        }

        internal void RefreshEnabled()
        {
            if (!Live) return;
            var active = activeInHierarchy;
            if (!active) {
                foreach (var behaviour in _components.OfType<MonoBehaviour>()) behaviour.StopAllCoroutines();
            }
            foreach (var behaviour in _components.OfType<Behaviour>().ToList()) {
                if (active && !behaviour.Awoken) {
                    Player.Awaken(behaviour);
                    continue;
                }
                var shouldBeEnabled = active && behaviour.enabled && behaviour.Awoken;
                if (shouldBeEnabled == behaviour.EnabledSent) continue;
                behaviour.EnabledSent = shouldBeEnabled;
                behaviour.Send(shouldBeEnabled ? "OnEnable" : "OnDisable");
            }
        }
    }

    public class Transform : Component
    {
        [NonSerialized] private Transform _parent;
        [NonSerialized] internal List<Transform> Children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = new Vector3(1, 1, 1);
        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Transform parent
        {
            get => _parent;
            set => SetParent(value, true);
        }

        public Transform root => _parent == null ? this : _parent.root;
        public int childCount => Children.Count;
        public Transform GetChild(int index) => Children[index];

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            var world = position;
            var worldRotation = rotation;
            _parent?.Children.Remove(this);
            _parent = newParent;
            newParent?.Children.Add(this);
            // Only world position and rotation are restored, so the world scale changes when the
            // new parent has a different scale, unlike Unity, which adjusts localScale to keep the
            // world scale when worldPositionStays is true.
            if (worldPositionStays) {
                position = world;
                rotation = worldRotation;
            }
            gameObject?.RefreshHierarchy();
        }

        internal void TakeOver(Transform old)
        {
            localPosition = old.localPosition;
            localScale = old.localScale;
            localRotation = old.localRotation;
            _parent = old._parent;
            if (_parent != null) _parent.Children[_parent.Children.IndexOf(old)] = this;
            Children = old.Children;
            foreach (var child in Children) child._parent = this;
        }

        public Vector3 lossyScale
        {
            get
            {
                var scale = localScale;
                for (var t = _parent; t != null; t = t._parent) {
                    scale = new Vector3(scale.x * t.localScale.x, scale.y * t.localScale.y, scale.z * t.localScale.z);
                }
                return scale;
            }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            for (var t = this; t != null; t = t._parent) {
                point = t.localRotation * new Vector3(point.x * t.localScale.x, point.y * t.localScale.y, point.z * t.localScale.z) + t.localPosition;
            }
            return point;
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            if (_parent != null) point = _parent.InverseTransformPoint(point);
            point = Quaternion.Euler(new Vector3(0, 0, -localRotation.zDegrees)) * (point - localPosition);
            return new Vector3(Divide(point.x, localScale.x), Divide(point.y, localScale.y), Divide(point.z, localScale.z));
        }

        private static float Divide(float value, float by) => by == 0 ? 0 : value / by;

        public Vector3 position
        {
            get => _parent == null ? localPosition : _parent.TransformPoint(localPosition);
            set => localPosition = _parent == null ? value : _parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => _parent == null ? localRotation : _parent.rotation * localRotation;
            set => localRotation = _parent == null ? value : Quaternion.Euler(new Vector3(0, 0, value.zDegrees - _parent.rotation.zDegrees));
        }

        public void Rotate(Vector3 euler) => localRotation = localRotation * Quaternion.Euler(euler);
    }

    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        public Vector2 sizeDelta { get; set; } = new Vector2(100, 100);

        public Vector2 anchoredPosition
        {
            get => localPosition;
            set => localPosition = new Vector3(value.x, value.y, localPosition.z);
        }

        /// <summary>The rect around the pivot, which is the centre.</summary>
        public Rect rect => new Rect(-sizeDelta / 2f, sizeDelta);

        /// <summary>Bottom left, top left, top right, bottom right, in world space.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            corners[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            corners[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            corners[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size) =>
            sizeDelta = axis == Axis.Horizontal ? new Vector2(size, sizeDelta.y) : new Vector2(sizeDelta.x, size);

        /// <summary>Whether a world point falls inside the rect.</summary>
        internal bool ContainsWorldPoint(Vector2 point) => rect.Contains(InverseTransformPoint(point));
    }

    /// <summary>
    /// Finds lifecycle messages by name on a class and its bases, private ones too.
    /// </summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string), MethodInfo> Cache = new Dictionary<(Type, string), MethodInfo>();

        public static MethodInfo Find(Type type, string name)
        {
            lock (Cache) {
                if (Cache.TryGetValue((type, name), out var cached)) return cached;
                MethodInfo found = null;
                for (var t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType) {
                    found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                             .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
                }
                return Cache[(type, name)] = found;
            }
        }
    }

    /// <summary>
    /// Instantiate: a copy of a game object with its children and components. Script fields are
    /// copied as the engine serialises them (public or [SerializeField]); references to objects
    /// inside the copied hierarchy point at the copy.
    /// </summary>
    internal static class Cloner
    {
        public static Object Clone(Object original, Transform parent)
        {
            var source = original as GameObject ?? ((Component) original).gameObject;
            var map = new Dictionary<Object, Object>();
            Player.Building++;
            GameObject clone;
            try {
                clone = CloneTree(source, map);
                // "(Clone)" is appended only when a game object was passed; cloning through a
                // component leaves the copy's name unchanged, unlike Unity, which appends
                // "(Clone)" in both cases.
                if (source == original) clone.name = source.name + "(Clone)";
                foreach (var pair in map) CopyFields(pair.Key, pair.Value, map);
                clone.transform.SetParent(parent, false);
            }
            finally {
                Player.Building--;
            }
            Player.Wake(map.Values.OfType<GameObject>());
            return map[original];
        }

        private static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name) { tag = source.tag, layer = source.layer };
            copy.SetActive(source.activeSelf);
            map[source] = copy;
            foreach (var component in source.Components) {
                map[component] = copy.AddComponentCore(component.GetType());
            }
            foreach (var child in source.transform.Children) {
                var childCopy = CloneTree(child.gameObject, map);
                childCopy.transform.SetParent(copy.transform, false);
            }
            return copy;
        }

        private static void CopyFields(Object source, Object target, Dictionary<Object, Object> map)
        {
            if (source is GameObject) return;
            for (var type = source.GetType(); type != typeof(Component) && type != null; type = type.BaseType) {
                var engine = type.Assembly == typeof(Object).Assembly;
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    if (field.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (!engine && (field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false)))) continue;
                    field.SetValue(target, Remap(field.GetValue(source), map));
                }
            }
        }

        private static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value) {
                case Object o when map.TryGetValue(o, out var mapped):
                    return mapped;
                // Arrays of value types fall through to the default case, so the clone shares the
                // same array instance with the original, unlike Unity, which gives the copy its
                // own array.
                case Array array when !array.GetType().GetElementType().IsValueType:
                    var copy = (Array) array.Clone();
                    for (var i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                    return copy;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList) Activator.CreateInstance(value.GetType());
                    foreach (var item in list) newList.Add(Remap(item, map));
                    return newList;
                // Instances of plain serializable classes are returned as they are, so the
                // original and the clone share one object, unlike Unity, which serialises such
                // fields by value and gives the clone its own copy.
                default:
                    return value;
            }
        }
    }
}

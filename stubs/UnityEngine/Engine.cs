// Stand-in for the Unity engine (UnityEngine): attributes, time, animation, sprites and the other
// plain declarations that the scripts use.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute {}

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute {}

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        /// <summary>
        /// The header text is dropped here; Unity's attribute keeps it in a header field.
        /// </summary>
        public HeaderAttribute(string header) {}
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// Both bounds are dropped here; Unity's attribute keeps them in min and max fields.
        /// </summary>
        public RangeAttribute(float min, float max) {}
    }

    /// <summary>
    /// Adding the component adds these first, if the object has none of their type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type[] Types;

        public RequireComponent(Type type) { Types = new[] { type }; }
        public RequireComponent(Type type, Type type2) { Types = new[] { type, type2 }; }
        public RequireComponent(Type type, Type type2, Type type3) { Types = new[] { type, type2, type3 }; }
    }

    public static class Time
    {
        /// <summary>A fixed step: the example's frames stand for sixtieths of a second.</summary>
        public static float deltaTime { get; internal set; } = 1f / 60f;

        public static float time { get; internal set; }
    }

    /// <summary>
    /// The player's log: each entry one line (severity, the context object's name, the message)
    /// appended to Player.log in the persistent data folder, which stays open until the player
    /// shuts down or is reset, and is readable meanwhile. Nothing goes to standard output, the
    /// example's screen.
    /// </summary>
    public static class Debug
    {
        private static readonly object Lock = new object();
        private static System.IO.StreamWriter _log;

        public static void Log(object message, Object context) => Write("Message", message, context);
        public static void LogWarning(object message, Object context) => Write("Warning", message, context);
        public static void LogError(object message, Object context) => Write("Error", message, context);

        private static void Write(string severity, object message, Object context)
        {
            lock (Lock) {
                if (_log == null) {
                    // Without a data folder (or with one gone) there is no log to write to.
                    if (!System.IO.Directory.Exists(Application.persistentDataPath)) return;
                    _log = new System.IO.StreamWriter(System.IO.Path.Combine(Application.persistentDataPath, "Player.log"), true) { AutoFlush = true };
                }
                _log.WriteLine($"{severity} {context?.name}: {message?.ToString().Replace(Environment.NewLine, " ")}");
            }
        }

        internal static void Close()
        {
            lock (Lock) {
                _log?.Dispose();
                _log = null;
            }
        }
    }

    public static class Application
    {
        public static string persistentDataPath { get; set; }
        public static string streamingAssetsPath { get; set; }
        public static string dataPath { get; set; }
        public static int targetFrameRate { get; set; }
        public static bool QuitRequested { get; set; }
        public static void Quit() => QuitRequested = true;
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        AutoRotation = 5
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1080 by 1920 and settable here; in Unity these read the real screen and cannot
        /// be set.
        /// </summary>
        public static int width { get; set; } = 1080;
        public static int height { get; set; } = 1920;
        public static ScreenOrientation orientation { get; set; }
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
    }

    public enum KeyCode
    {
        Escape = 27
    }

    public static class Input
    {
        public static bool multiTouchEnabled { get; set; }
        /// <summary>
        /// Only Escape is read here; every other key gives false.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => key == KeyCode.Escape && Player.EscapeThisFrame;
        /// <summary>
        /// The same test as GetKeyDown, so a release reads true on the frame of the press; in Unity
        /// it is true on the frame the key comes up.
        /// </summary>
        public static bool GetKeyUp(KeyCode key) => key == KeyCode.Escape && Player.EscapeThisFrame;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; }
    }

    public static class LayerMask
    {
        /// <summary>
        /// Only "UI" is known here, as layer 5; Unity also returns the index of every other layer
        /// it has defined, and -1 only for unknown names.
        /// </summary>
        public static int NameToLayer(string layerName) => layerName == "UI" ? 5 : -1;
    }

    public static class Handheld
    {
        public static void Vibrate() => Console.WriteLine("[vibration] Handheld");
    }

    public static class Resources
    {
        /// <summary>
        /// Always null here; Unity returns the asset at that path under a Resources folder, and
        /// null only when none matches.
        /// </summary>
        public static T Load<T>(string path) where T : Object => null;
    }

    public class YieldInstruction {}

    public sealed class Coroutine : YieldInstruction
    {
        internal bool Done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        public readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; protected internal set; }
        public float progress { get; protected internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode { get; set; }
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public sealed class Texture2D : Texture
    {
        private Color[] _pixels = new Color[0];

        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        /// <summary>
        /// A new texture on each read here, with default pixels rather than white ones; Unity hands
        /// back a white 4x4 texture.
        /// </summary>
        public static Texture2D whiteTexture => new Texture2D(4, 4);

        public bool Resize(int newWidth, int newHeight)
        {
            width = newWidth;
            height = newHeight;
            _pixels = new Color[newWidth * newHeight];
            return true;
        }

        public void SetPixel(int x, int y, Color color) => _pixels[y * width + x] = color;
        public void Apply() {}
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        /// <summary>
        /// The pivot and pixelsPerUnit are dropped here; Unity keeps them on the sprite.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect };
    }

    public sealed class AudioClip : Object
    {
        /// <summary>
        /// Every clip lasts a quarter second here unless set; in Unity the length is read-only and
        /// comes from the audio data.
        /// </summary>
        public float length { get; set; } = 0.25f;
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; }

        [NonSerialized] private bool _playing;
        [NonSerialized] private float _endTime;

        /// <summary>A clip plays for its length, a looping one until it is stopped.</summary>
        public bool isPlaying => _playing && (loop || Time.time < _endTime);

        public void Play()
        {
            _playing = true;
            _endTime = Time.time + (clip?.length ?? 0);
            Console.WriteLine($"[sound] {clip?.name}");
        }

        public void Stop() => _playing = false;
    }

    public sealed class ParticleSystem : Component
    {
        /// <summary>
        /// Once Play sets it, isPlaying never turns false here, and Emit makes nothing; in Unity a
        /// non-looping system stops once it finishes.
        /// </summary>
        public bool isPlaying { get; private set; }
        public void Emit(int count) {}
        public void Play() => isPlaying = true;
    }

    public sealed class Canvas : Behaviour {}

    public sealed class CanvasRenderer : Component {}

    public sealed class SpriteRenderer : Behaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class Camera : Behaviour {}

    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9
    }

    public sealed class AnimatorControllerParameter
    {
        public string name;
        public AnimatorControllerParameterType type;
        public bool defaultBool;
        public float defaultFloat;
        public int defaultInt;
    }

    public struct AnimatorStateInfo
    {
        internal string Name;
        public float normalizedTime;
        public bool IsName(string name) => Name == name;
    }

    public sealed class Animator : Behaviour
    {
        /// <summary>Set by the example, as the controller asset would be.</summary>
        public AnimatorController Controller;

        [NonSerialized] private readonly Dictionary<string, object> _values = new Dictionary<string, object>();
        [NonSerialized] private string _state;
        [NonSerialized] private float _normalizedTime;

        private IEnumerable<AnimatorControllerParameter> Declared =>
            Controller?.Parameters ?? Enumerable.Empty<AnimatorControllerParameter>();

        public AnimatorControllerParameter[] parameters => Declared.ToArray();
        public int parameterCount => Declared.Count();
        public AnimatorControllerParameter GetParameter(int index) => Declared.ElementAt(index);

        public void SetBool(string parameter, bool value) => _values[parameter] = value;

        public bool GetBool(string parameter) =>
            _values.TryGetValue(parameter, out var value) ? value is bool b && b : Declared.FirstOrDefault(p => p.name == parameter)?.defaultBool ?? false;

        public void SetTrigger(string parameter) => _values[parameter] = true;
        public void ResetTrigger(string parameter) => _values[parameter] = false;
        public void SetFloat(string parameter, float value) => _values[parameter] = value;
        public void SetInteger(string parameter, int value) => _values[parameter] = value;

        /// <summary>The current state's name.</summary>
        public string State => _state ??= Controller?.DefaultState ?? "";

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) =>
            new AnimatorStateInfo { Name = State, normalizedTime = _normalizedTime };

        /// <summary>Plays the current state on and takes the first transition whose condition holds.</summary>
        internal void Advance(float deltaTime)
        {
            if (!enabled) return;
            var seconds = Controller != null && Controller.StateSeconds.TryGetValue(State, out var s) ? s : 1f;
            _normalizedTime += deltaTime / seconds;
            if (Controller == null) return;

            foreach (var (from, parameter, value, to) in Controller.Transitions) {
                var trigger = Declared.FirstOrDefault(p => p.name == parameter)?.type == AnimatorControllerParameterType.Trigger;
                // From any state, a trigger may also restart the current state; a bool may not.
                if (from == null ? to == State && !trigger : from != State) continue;
                bool fires;
                if (parameter == null) {
                    fires = 1f <= _normalizedTime;
                }
                else if (trigger) {
                    fires = GetBool(parameter);
                    if (fires) _values[parameter] = false;
                }
                else {
                    fires = GetBool(parameter) == value;
                }

                if (!fires) continue;
                _state = to;
                _normalizedTime = 0;
                return;
            }
        }
    }

    public struct ContactFilter2D
    {
        public ContactFilter2D NoFilter() => this;
    }

    /// <summary>Collider geometry in the object's own space, so position, scale and Z rotation apply.</summary>
    public abstract class Collider2D : Behaviour
    {
        public Vector2 offset { get; set; }

        /// <summary>
        /// The size here ignores rotation, so a turned box is measured as if it were upright;
        /// Unity's bounds enclose the turned shape.
        /// </summary>
        public Bounds bounds => new Bounds(transform.TransformPoint(offset), Extent * 2f);

        /// <summary>Half the world size along each axis.</summary>
        internal abstract Vector3 Extent { get; }

        public bool OverlapPoint(Vector2 point) => Contains((Vector2) transform.InverseTransformPoint(point) - offset);

        internal abstract bool Contains(Vector2 localPoint);

        /// <summary>The enabled colliders in the scene whose shapes overlap this one's; shapes
        /// that only touch do not overlap.</summary>
        public int OverlapCollider(ContactFilter2D filter, Collider2D[] results)
        {
            var count = 0;
            // The filter argument is ignored here, so every enabled collider counts; in Unity the
            // filter can leave some out.
            foreach (var other in FindObjectsOfType<Collider2D>()) {
                if (other == this || !other.enabled || count >= results.Length) continue;
                if (Overlaps(other)) results[count++] = other;
            }
            return count;
        }

        /// <summary>Circles by their centres' distance, boxes by their bounds, a box and a circle
        /// by the box's point nearest the circle's centre.</summary>
        private bool Overlaps(Collider2D other)
        {
            if (this is CircleCollider2D && !(other is CircleCollider2D)) return other.Overlaps(this);
            Bounds mine = bounds, theirs = other.bounds;
            var dx = System.Math.Abs(mine.center.x - theirs.center.x);
            var dy = System.Math.Abs(mine.center.y - theirs.center.y);
            if (this is CircleCollider2D) return dx * dx + dy * dy < (mine.extents.x + theirs.extents.x) * (mine.extents.x + theirs.extents.x);
            if (!(other is CircleCollider2D)) return dx < mine.extents.x + theirs.extents.x && dy < mine.extents.y + theirs.extents.y;
            var outX = System.Math.Max(0, dx - mine.extents.x);
            var outY = System.Math.Max(0, dy - mine.extents.y);
            return outX * outX + outY * outY < theirs.extents.x * theirs.extents.x;
        }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override Vector3 Extent
        {
            get
            {
                var scale = transform.lossyScale;
                var r = radius * System.Math.Max(System.Math.Abs(scale.x), System.Math.Abs(scale.y));
                return new Vector3(r, r);
            }
        }

        internal override bool Contains(Vector2 localPoint) => localPoint.sqrMagnitude <= radius * radius;
    }

    public sealed class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = new Vector2(1, 1);

        internal override Vector3 Extent
        {
            get
            {
                var scale = transform.lossyScale;
                return new Vector3(System.Math.Abs(size.x * scale.x) / 2f, System.Math.Abs(size.y * scale.y) / 2f);
            }
        }

        internal override bool Contains(Vector2 localPoint) =>
            System.Math.Abs(localPoint.x) <= size.x / 2f && System.Math.Abs(localPoint.y) <= size.y / 2f;
    }

    /// <summary>Screen points are world points here: there is no camera.</summary>
    public static class RectTransformUtility
    {
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            // The camera and the rectangle's plane are ignored, and the answer is always true;
            // Unity casts a ray onto that plane and gives false on a miss.
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    public sealed class Image : Behaviour
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public sealed class Text : Behaviour
    {
        public string text { get; set; } = "";
    }

    /// <summary>Its text shows in its text component, as typed.</summary>
    public sealed class InputField : Behaviour
    {
        private string _text = "";

        public Text textComponent;

        public string text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                if (textComponent) textComponent.text = _text;
            }
        }
    }

    public sealed class CanvasScaler : Behaviour
    {
        public float matchWidthOrHeight { get; set; }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position { get; set; }
        public Camera pressEventCamera { get; set; }
    }

    public interface IEventSystemHandler {}

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    /// <summary>Takes every pointer event on its object (and does nothing with it), so that the
    /// object's own handlers, such as one for the release alone, get the events too.</summary>
    public sealed class EventTrigger : Behaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler, IBeginDragHandler
    {
        public void OnPointerDown(PointerEventData eventData) {}
        public void OnPointerUp(PointerEventData eventData) {}
        public void OnDrag(PointerEventData eventData) {}
        public void OnBeginDrag(PointerEventData eventData) {}
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static AsyncOperation LoadSceneAsync(string sceneName) => Player.LoadSceneAsync(sceneName);
    }
}

namespace UnityEngine.Networking
{
    public sealed class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text => data == null ? null : System.Text.Encoding.UTF8.GetString(data);
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation {}

    public sealed class UnityWebRequest : IDisposable
    {
        public string url { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();
        public bool isDone { get; private set; }
        public bool isNetworkError { get; private set; }
        /// <summary>
        /// Always false here; Unity sets it for an HTTP error response, and this code makes no HTTP
        /// request.
        /// </summary>
        public bool isHttpError => false;
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        /// <summary>
        /// Reads file:// paths, and jar:file://&lt;dataPath&gt;!/assets/&lt;name&gt; from the
        /// streaming assets folder, as a phone would. A missing file is a network error.
        /// </summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // The request is finished, synchronously, by the time this returns, unlike Unity's
            // background request; any other URL is read as a local path.
            var jar = "jar:file://" + Application.dataPath + "!/assets/";
            var path = url.StartsWith(jar) ? System.IO.Path.Combine(Application.streamingAssetsPath, url.Substring(jar.Length))
                : url.StartsWith("file://") ? url.Substring("file://".Length)
                : url;
            try {
                downloadHandler.data = System.IO.File.ReadAllBytes(path);
            }
            catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException || e is ArgumentException) {
                isNetworkError = true;
                error = $"Cannot read {url}: {e.Message}";
            }
            isDone = true;
            return new UnityWebRequestAsyncOperation { isDone = true, progress = 1 };
        }

        public void Dispose() {}
    }
}

// Stand-in for UnityEngine (Unity's engine API), written for the cabinet's scripts: Input (set by the host
// or a test), Application, Screen, PlayerPrefs, Resources, assets, Camera, physics, audio, Animator, the
// Android plugin bridge and the attributes; plain stand-ins where there is no device or scene geometry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    /// <summary>
    /// Only the codes listed here exist in this stub, at their Unity values.
    /// </summary>
    public enum KeyCode
    {
        Backspace = 8, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadEnter = 271, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276,
        LeftControl = 306, Mouse0 = 323,
    }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public enum TouchType { Direct, Indirect, Stylus }
    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public TouchType type { get; set; }
    }

    /// <summary>State that the host or a test sets; keys down/up, inputString and touches last one frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
        static Touch[] touches = Array.Empty<Touch>();
        public static Vector3 mousePosition { get; set; }
        public static string inputString { get; set; } = "";
        /// <summary>
        /// Always true in this stub, whereas Unity reports whether a mouse is actually present.
        /// </summary>
        public static bool mousePresent => true;
        public static int touchCount => touches.Length;
        public static Touch GetTouch(int index) => touches[index];
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetKeyUp(KeyCode key) => up.Contains(key);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);
        /// <summary>Stand-in: the key goes down this frame and stays held until released.</summary>
        public static void PressKey(KeyCode key) { down.Add(key); held.Add(key); }
        /// <summary>Stand-in: the key comes up this frame.</summary>
        public static void ReleaseKey(KeyCode key) { up.Add(key); held.Remove(key); }
        /// <summary>Stand-in: the touches of this frame.</summary>
        public static void SetTouches(params Touch[] frameTouches) => touches = frameTouches ?? Array.Empty<Touch>();
        internal static void EndFrame() { down.Clear(); up.Clear(); inputString = ""; touches = Array.Empty<Touch>(); }
        internal static void Reset() { EndFrame(); held.Clear(); mousePosition = default; }
    }

    public enum RuntimePlatform { WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        static readonly string exe = AppContext.BaseDirectory.Replace('\\', '/').TrimEnd('/');
        public static RuntimePlatform platform { get; set; }
        public static string dataPath { get; set; }
        public static string persistentDataPath { get; set; }
        /// <summary>
        /// Fixed in this stub, whereas Unity returns the product name set for the build.
        /// </summary>
        public static string productName => "Cabinet";
        public static bool isFocused { get; set; }
        public static void Quit() => EngineHost.QuitRequested = true;
        static Application() => Reset();
        internal static void Reset()
        {
            platform = RuntimePlatform.WindowsPlayer;
            dataPath = exe + "/Cabinet_Data";
            persistentDataPath = exe + "/persistent";
            isFocused = true;
        }
    }

    public static class SleepTimeout { public const int NeverSleep = -1, SystemSetting = -2; }
    public static class Screen
    {
        public static int width { get; private set; } = 1080;
        public static int height { get; private set; } = 1920;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
        /// <summary>
        /// The fullscreen argument is ignored in this stub, whereas Unity applies it.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
        internal static void Reset() { width = 1080; height = 1920; sleepTimeout = SleepTimeout.SystemSetting; Cursor.visible = true; AudioListener.volume = 1; }
    }
    public static class Cursor { public static bool visible { get; set; } = true; }
    public static class AudioListener { public static float volume { get; set; } = 1; }

    /// <summary>Kept in memory only.</summary>
    public static class PlayerPrefs
    {
        static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static void SetString(string key, string value) { lock (values) values[key] = value; }
        public static string GetString(string key, string defaultValue = "") { lock (values) return values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }
        public static void DeleteAll() { lock (values) values.Clear(); }
        /// <summary>
        /// Does nothing in this stub, whereas Unity writes the preferences to disk.
        /// </summary>
        public static void Save() { }
    }

    /// <summary>Loads from &lt;exe folder&gt;/Resources/&lt;path&gt;.* : a TextAsset for text, a blank placeholder for other types.</summary>
    public static class Resources
    {
        static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();
        static GameObject shelf;
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path, Type systemTypeInstance)
        {
            lock (cache)
            {
                if (cache.TryGetValue((path, systemTypeInstance), out var hit) && hit) return hit;
                var full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
                var dir = Path.GetDirectoryName(full);
                var file = Directory.Exists(dir) ? Directory.GetFiles(dir, Path.GetFileName(full) + ".*").OrderBy(f => f, StringComparer.Ordinal).FirstOrDefault() : null;
                if (file == null) return null;
                Object asset;
                if (systemTypeInstance == typeof(TextAsset) || systemTypeInstance == typeof(Object)) asset = new TextAsset(File.ReadAllBytes(file));
                else if (systemTypeInstance == typeof(GameObject))
                {
                    // a prefab is no part of the scene: it waits under an inactive holder
                    if (!shelf) { shelf = new GameObject("(Resources)"); shelf.SetActive(false); }
                    asset = new GameObject();
                    ((GameObject)asset).transform.SetParent(shelf.transform, false);
                }
                else asset = (Object)Activator.CreateInstance(systemTypeInstance, true);
                asset.name = Path.GetFileNameWithoutExtension(file);
                return cache[(path, systemTypeInstance)] = asset;
            }
        }
        internal static void Reset() { lock (cache) { cache.Clear(); shelf = null; } }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; }
        public string text { get; }
        internal TextAsset(byte[] data) { bytes = data; text = new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd(); }
    }
    public class Sprite : Object { }
    public class AudioClip : Object
    {
        /// <summary>
        /// The length, channels, frequency and stream arguments are ignored in this stub, so the
        /// clip holds no samples, whereas Unity allocates them.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name };
    }

    /// <summary>No device: Play records the clip (played) and logs it.</summary>
    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public bool mute { get; set; }
        public bool loop { get; set; }
        public AudioClip played { get; private set; }
        public void Play()
        {
            played = clip;
            Debug.Log($"AudioSource {name}.Play({(clip ? clip.name : "null")})");
        }
    }

    /// <summary>No animation: Play and Rebind are recorded.</summary>
    public class Animator : Behaviour
    {
        public string lastState { get; private set; }
        public int rebindCount { get; private set; }
        public void Play(string stateName) => lastState = stateName;
        public void Rebind() => rebindCount++;
    }

    /// <summary>World units are screen pixels: the conversions keep x and y.</summary>
    public class Camera : Behaviour
    {
        public float nearClipPlane { get; set; } = 0.3f;
        /// <summary>The first camera made that is still alive.</summary>
        public static Camera main => EngineHost.All().OfType<Camera>().FirstOrDefault(c => c && c.go != null);
        public Vector3 ScreenToWorldPoint(Vector3 position) => position;
        public Vector3 WorldToScreenPoint(Vector3 position) => position;
        public Ray ScreenPointToRay(Vector3 pos) => new Ray(new Vector3(pos.x, pos.y, transform.position.z), Vector3.forward);
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }
    public class Collider : Component { }
    public class Collider2D : Component { }
    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public float distance { get; set; }
    }
    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }
    /// <summary>There is no scene geometry: nothing is ever hit.</summary>
    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) { hitInfo = default; return false; }
        public static RaycastHit[] RaycastAll(Ray ray) => new RaycastHit[0];
    }
    public static class Physics2D
    {
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance) => default;
    }

    /// <summary>No Java here: each call is logged with its arguments and returns the default value.</summary>
    public class AndroidJavaObject
    {
        readonly string className;
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }
        public void CallStatic(string methodName, params object[] args) => Log(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) { Log(methodName, args); return default; }
        void Log(string method, object[] args) =>
            Debug.Log($"{GetType().Name} {className}.CallStatic({string.Join(", ", new object[] { method }.Concat(args ?? Array.Empty<object>()).Select(Escape))})");
        static string Escape(object a) => string.Concat((a?.ToString() ?? "null").Select(c =>
            c == '\n' ? "\\n" : c == '\r' ? "\\r" : c == '\t' ? "\\t" : char.IsControl(c) ? $"\\u{(int)c:x4}" : c.ToString()));
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)]
    public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute { public RequireComponent(Type requiredComponent) { } }
}

// Namespaces that the scripts only name in a `using`.
namespace UnityEngine.SceneManagement { }
namespace UnityEngine.TextCore { }
namespace Unity.Burst.CompilerServices { }
namespace Unity.Collections.LowLevel.Unsafe { }
namespace MaterialUI { }
namespace DG.Tweening.Plugins { }
namespace DG.Tweening.Plugins.Options { }

// Stand-in for the rest of the Unity engine surface the game calls: time, input, screen,
// application, coroutine yield instructions, camera, materials and renderers, sprites and textures
// (decoded with StbImageSharp), WWW for local files, audio components, cursor, attributes. It draws
// and plays nothing.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
    public static class Time
    {
        internal static double _time;

        public static float deltaTime { get; internal set; }

        public static float time => (float)_time;
    }

    public enum KeyCode { None, Escape, F1 }

    public static class Input
    {
        internal static readonly HashSet<KeyCode> _up = new HashSet<KeyCode>();

        public static bool GetKeyUp(KeyCode key) => _up.Contains(key);
    }

    public enum FullScreenMode { ExclusiveFullScreen, FullScreenWindow, MaximizedWindow, Windowed }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class Screen
    {
        internal static Resolution _monitor;

        public static int width { get; private set; }
        public static int height { get; private set; }
        public static Resolution currentResolution => _monitor;
        public static bool fullScreen { get; set; }
        public static FullScreenMode fullScreenMode { get; set; }

        static Screen() => Reset();

        internal static void Reset()
        {
            _monitor = new Resolution { width = 1920, height = 1080 };
            width = 1024;
            height = 768;
            fullScreen = false;
            fullScreenMode = FullScreenMode.Windowed;
        }

        public static void SetResolution(int w, int h, bool fullscreen) =>
            SetResolution(w, h, fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed);

        public static void SetResolution(int w, int h, FullScreenMode mode)
        {
            width = w;
            height = h;
            fullScreenMode = mode;
            fullScreen = mode != FullScreenMode.Windowed;
        }
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, WindowsEditor, LinuxPlayer }

    public static class Application
    {
        /// <summary>Settable by the host: the editor and a built player differ in what the game does.</summary>
        public static bool isEditor { get; set; }
        public static bool isPlaying => true;
        public static string productName { get; set; } = "Game";
        public static string streamingAssetsPath { get; set; } = "StreamingAssets";
        public static string persistentDataPath { get; set; } = "PersistentData";
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;

        public static void Quit() => EngineHost.QuitCalled = true;
    }

    public class YieldInstruction
    {
    }

    public class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds) => _seconds = seconds;
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSecondsRealtime(float seconds) => _seconds = seconds;
    }

    public class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction
    {
        public abstract bool keepWaiting { get; }
    }

    public class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal System.Collections.IEnumerator _routine;
        internal object _wait;
        internal double _until;
        internal int _frame;
        internal bool _done;
    }

    public class AsyncOperation : YieldInstruction
    {
        public float progress { get; internal set; }
        public bool isDone { get; internal set; }
    }

    public static class Debug
    {
        public static void LogError(object message) => Console.Error.WriteLine(message);
    }

    public static class Gizmos
    {
        public static void DrawSphere(Vector3 center, float radius)
        {
        }
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;

        public static Camera main => Array.Find(FindObjectsOfType<Camera>(), c => c.enabled && c.CompareTag("MainCamera"));

        /// <summary>Orthographic projection of a world point onto the screen in pixels.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var aspect = (float)Screen.width / Screen.height;
            var local = position - transform.position;
            return new Vector3((local.x / (orthographicSize * aspect) + 1) / 2 * Screen.width,
                (local.y / orthographicSize + 1) / 2 * Screen.height, local.z);
        }
    }

    public static class Shader
    {
        private static readonly Dictionary<string, int> Ids = new Dictionary<string, int>();

        public static int PropertyToID(string name) => Ids.TryGetValue(name, out var id) ? id : Ids[name] = Ids.Count + 1;
    }

    public class Material : Object
    {
        private readonly Dictionary<int, object> _properties = new Dictionary<int, object>();

        public void SetVector(int nameID, Vector4 value) => _properties[nameID] = value;

        public void SetFloat(int nameID, float value) => _properties[nameID] = value;
    }

    public class Renderer : Component
    {
        [SerializeField] private Material _material;
        [SerializeField] private bool _enabled = true;

        public Material material { get => _material; set => _material = value; }
        public bool enabled { get => _enabled; set => _enabled = value; }
        public Bounds bounds => new Bounds(transform.position, Vector3.one);
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat { ARGB32, RGBA32 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height)
        {
        }

        /// <summary>Decodes a PNG or JPEG image and takes its size.</summary>
        public bool LoadImage(byte[] data)
        {
            var image = ImageResult.FromMemory(data, ColorComponents.RedGreenBlueAlpha);
            width = image.Width;
            height = image.Height;
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100) =>
            new Sprite { texture = texture, rect = rect };
    }

    /// <summary>Loads a local file (file:// URL) at once.</summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        private byte[] _bytes;

        public WWW(string url) => _bytes = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring(7) : url);

        public override bool keepWaiting => false;

        public Texture2D texture
        {
            get
            {
                var texture = new Texture2D(2, 2);
                texture.LoadImage(_bytes);
                return texture;
            }
        }

        public void LoadImageIntoTexture(Texture2D texture) => texture.LoadImage(_bytes);

        public void Dispose() => _bytes = null;
    }

    public class Collider2D : Behaviour
    {
    }

    public class CapsuleCollider2D : Collider2D
    {
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;

        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;
    }

    public enum CursorMode { Auto }

    public static class Cursor
    {
        internal static Texture2D _texture;

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => _texture = texture;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type m_Type0;

        public RequireComponent(Type requiredComponent) => m_Type0 = requiredComponent;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CreateAssetMenuAttribute : Attribute
    {
        public string menuName { get; set; }
    }
}

namespace UnityEngine.Serialization
{
    // Only imported by the game; a type keeps the namespace in the assembly.
    internal static class NamespaceMarker
    {
    }
}

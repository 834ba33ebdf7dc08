// Stand-in for the Unity engine (see Object.cs): transforms, maths, application, logging, assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        public Transform parent { get { return parentTransform; } set { SetParent(value); } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        internal string path { get { return parent == null ? name : parent.path + "/" + name; } }

        public Vector3 position
        {
            // Adds only the parent's position, unlike Unity, which also applies the parent's
            // rotation and scale.
            get { return parent == null ? localPosition : parent.position + localPosition; }
            set { localPosition = parent == null ? value : value - parent.position; }
        }

        /// <summary>
        /// Keeps localPosition, unlike Unity's SetParent, which by default keeps the world
        /// position.
        /// </summary>
        public void SetParent(Transform value)
        {
            if (parentTransform != null) parentTransform.children.Remove(this);
            parentTransform = value;
            if (value != null) value.children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 offsetMin;
        public Vector2 offsetMax;
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero { get { return new Vector2(0, 0); } }
        public void Set(float newX, float newY) { x = newX; y = newY; }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public float this[int i] { get { return i == 0 ? x : i == 1 ? y : z; } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1, 1, 1); } }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public static class Mathf
    {
        public const float Infinity = float.PositiveInfinity;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static void Log(object message) { Write(message, LogType.Log); }
        public static void LogError(object message) { Write(message, LogType.Error); }

        static void Write(object message, LogType type)
        {
            string text = message == null ? "Null" : message.ToString();
            Console.WriteLine((type == LogType.Error ? "[Error] " : "") + text);
            Application.Raise(text, type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;
        public static int targetFrameRate;
        public static string streamingAssetsPath;
        public static string persistentDataPath;
        internal static void Raise(string text, LogType type) { if (logMessageReceived != null) logMessageReceived(text, string.Empty, type); }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int width, height, sleepTimeout;
    }

    public static class Resources
    {
        public static void UnloadAsset(Object assetToUnload) { assetToUnload.destroyed = true; }
    }

    public class Texture : Object { }

    public class Texture2D : Texture { }

    public class TextAsset : Object
    {
        public byte[] bytes;
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
    }

    /// <summary>A bundle is a zip of its asset files; the manifest bundle holds one text asset,
    /// "AssetBundleManifest", a line per bundle: its name, then the bundles it depends on.</summary>
    public class AssetBundle : Object
    {
        readonly Dictionary<string, byte[]> assets = new Dictionary<string, byte[]>();

        /// <summary>
        /// Opens the same file again while a copy is still loaded, whereas Unity logs an error and
        /// returns null.
        /// </summary>
        public static AssetBundle LoadFromFile(string path) { return File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null; }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            AssetBundle bundle = new AssetBundle();
            using (ZipArchive zip = new ZipArchive(new MemoryStream(binary)))
                foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.Name != ""))
                    using (MemoryStream data = new MemoryStream())
                    {
                        entry.Open().CopyTo(data);
                        bundle.assets[entry.FullName.Replace('\\', '/')] = data.ToArray();
                    }
            return bundle;
        }

        /// <summary>
        /// Names keep the case of the zip entries, whereas Unity lists asset paths in lower case.
        /// </summary>
        public string[] GetAllAssetNames() { return assets.Keys.ToArray(); }

        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

        public Object LoadAsset(string name, Type type)
        {
            byte[] data;
            if (!assets.TryGetValue(name, out data)) return null;
            Object asset;
            if (type == typeof(GameObject)) asset = new GameObject(Path.GetFileNameWithoutExtension(name), false);
            else if (type == typeof(AssetBundleManifest)) asset = new AssetBundleManifest(new TextAsset { bytes = data }.text);
            else asset = new TextAsset { bytes = data };
            asset.name = Path.GetFileNameWithoutExtension(name);
            return asset;
        }

        /// <summary>
        /// Marks the bundle destroyed whatever the argument, whereas in Unity Unload(true) also
        /// destroys the assets loaded from it.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { destroyed = true; }
    }

    public class AssetBundleManifest : Object
    {
        readonly Dictionary<string, string[]> bundles = new Dictionary<string, string[]>();

        internal AssetBundleManifest(string text)
        {
            foreach (string line in text.Split('\n').Select(l => l.Trim()).Where(l => l != ""))
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                bundles[words[0]] = words.Skip(1).ToArray();
            }
        }

        public string[] GetAllAssetBundles() { return bundles.Keys.ToArray(); }
        public string[] GetAllDependencies(string assetBundleName) { return bundles[assetBundleName]; }
    }

    /// <summary>
    /// Reads file:// URLs; http(s)://host/path is read from WWW_FOLDER/host/path when the
    /// environment variable WWW_FOLDER names a folder, otherwise asked over the network.
    /// </summary>
    public class WWW : CustomYieldInstruction, IDisposable
    {
        static readonly HttpClient http = new HttpClient();
        readonly Task<byte[]> request;
        public readonly string url;

        public WWW(string url)
        {
            this.url = url;
            request = Fetch(url);
        }

        static Task<byte[]> Fetch(string url)
        {
            try
            {
                Uri uri = new Uri(url);
                string folder = Environment.GetEnvironmentVariable("WWW_FOLDER");
                if (!uri.IsFile && string.IsNullOrEmpty(folder)) return http.GetByteArrayAsync(uri);
                string path = uri.IsFile ? uri.LocalPath : Path.Combine(folder, uri.Host, Uri.UnescapeDataString(uri.AbsolutePath).TrimStart('/'));
                return Task.Run(() => File.Exists(path) ? File.ReadAllBytes(path) : throw new FileNotFoundException("404 Not Found"));
            }
            catch (Exception e)
            {
                return Task.FromException<byte[]>(e);
            }
        }

        public override bool keepWaiting { get { return !request.IsCompleted; } }
        public bool isDone { get { return request.IsCompleted; } }
        public byte[] bytes { get { return request.IsCompletedSuccessfully ? request.Result : new byte[0]; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
        public string error { get { return request.IsFaulted ? request.Exception.InnerException.Message : null; } }
        /// <summary>
        /// Does nothing, unlike Unity, where Dispose aborts the request and frees its data.
        /// </summary>
        public void Dispose() { }
    }

    /// <summary>The device's Java side: a static call is logged with its arguments.</summary>
    public class AndroidJavaClass
    {
        readonly string className;
        public AndroidJavaClass(string className) { this.className = className; }
        public void CallStatic(string methodName, params object[] args)
        {
            // Only logs, whereas Unity calls the Java method on the device.
            Debug.Log("AndroidJavaClass " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
        }
    }
}

// Stand-in for the Unity engine (see Object.cs): rendering, camera, physics, input, UI events, video.
// It draws nothing: no UI graphic is ever under the pointer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>The shaders are missing art: a shader of the asked name.</summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    /// <summary>A shader and a table of properties; a property exists once it has been set.</summary>
    public class Material : Object
    {
        readonly Dictionary<string, object> properties;
        public Shader shader;

        public Material(Shader shader) { this.shader = shader; properties = new Dictionary<string, object>(); }
        public Material(Material source) { shader = source.shader; properties = new Dictionary<string, object>(source.properties); }

        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        /// <summary>
        /// Only properties that have been set count here, while Unity also reports every property
        /// that the material's shader declares.
        /// </summary>
        public bool HasProperty(string name) { return properties.ContainsKey(name); }
        public void SetColor(string name, Color value) { properties[name] = value; }
        public void SetFloat(string name, float value) { properties[name] = value; }
        public void SetTexture(string name, Texture value) { properties[name] = value; }
        public Color GetColor(string name) { object v; return properties.TryGetValue(name, out v) ? (Color)v : default(Color); }
        public float GetFloat(string name) { object v; return properties.TryGetValue(name, out v) ? (float)v : 0; }
        public Texture GetTexture(string name) { object v; return properties.TryGetValue(name, out v) ? (Texture)v : null; }
    }

    public class Renderer : Component
    {
        Material own;
        public Material sharedMaterial;

        /// <summary>The first read gives the renderer its own copy of the shared material.</summary>
        public Material material
        {
            get { if (own == null && sharedMaterial != null) own = new Material(sharedMaterial); return own; }
            set { own = value; sharedMaterial = value; }
        }
    }

    public class SkinnedMeshRenderer : Renderer { }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct RaycastHit
    {
        public Transform transform;
        public float distance;
    }

    /// <summary>One world unit a pixel from the camera's position; rays go along +z.</summary>
    public class Camera : Behaviour
    {
        public Rect rect = new Rect(0, 0, 1, 1);

        public static Camera main
        {
            get { return GameObject.scene.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled); }
        }

        public Ray ScreenPointToRay(Vector3 pos) { return new Ray(transform.position + new Vector3(pos.x, pos.y, 0), new Vector3(0, 0, 1)); }
        public Vector3 WorldToScreenPoint(Vector3 position) { return position - transform.position; }
    }

    public class Collider : Component { }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
    }

    public static class Physics
    {
        /// <summary>The nearest active box that the ray enters within maxDistance.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit { distance = float.PositiveInfinity };
            foreach (GameObject go in GameObject.scene.Where(g => g.activeInHierarchy))
                foreach (BoxCollider box in go.components.OfType<BoxCollider>())
                {
                    float near = 0, far = maxDistance;
                    Vector3 c = box.transform.position + box.center;
                    for (int i = 0; i < 3; i++)
                    {
                        float o = ray.origin[i], d = ray.direction[i], lo = c[i] - box.size[i] / 2, hi = c[i] + box.size[i] / 2;
                        if (d == 0) { if (o < lo || o > hi) far = -1; continue; }
                        float t1 = (lo - o) / d, t2 = (hi - o) / d;
                        near = Math.Max(near, Math.Min(t1, t2));
                        far = Math.Min(far, Math.Max(t1, t2));
                    }
                    if (near <= far && near < hitInfo.distance)
                        hitInfo = new RaycastHit { transform = box.transform, distance = near };
                }
            return hitInfo.transform != null;
        }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;
    }

    /// <summary>The host sets the touches of each frame; there is no mouse.</summary>
    public static class Input
    {
        public static Touch[] touches = new Touch[0];
        public static Vector3 mousePosition;
        public static int touchCount { get { return touches.Length; } }
        public static Touch GetTouch(int index) { return touches[index]; }
        public static bool GetMouseButtonDown(int button) { return false; }
        public static bool GetMouseButton(int button) { return false; }
        public static bool GetMouseButtonUp(int button) { return false; }
    }
}

namespace UnityEngine.EventSystems
{
    public struct RaycastResult { }

    public class PointerEventData
    {
        public Vector2 position;
        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current;
        void Awake() { current = this; }
        void OnDestroy() { if (current == this) current = null; }
        public bool IsPointerOverGameObject() { return false; }
        public bool IsPointerOverGameObject(int pointerId) { return false; }
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults) { }
    }
}

namespace UnityEngine.UI
{
    public class CanvasScaler : MonoBehaviour
    {
        public Vector2 referenceResolution;
    }
}

namespace UnityEngine.Events
{
    public class UnityEvent<T0>
    {
        readonly List<Action<T0>> listeners = new List<Action<T0>>();
        public void AddListener(Action<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg0) { foreach (Action<T0> call in listeners.ToList()) call(arg0); }
    }
}

namespace UnityEngine.Video
{
    /// <summary>Prepare reads nothing but whether the url's file exists; Play starts and ends at once.</summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public event EventHandler prepareCompleted, started, loopPointReached;
        public event ErrorEventHandler errorReceived;
        public string url;

        public void Prepare()
        {
            string path = url != null && url.StartsWith("file://") ? new Uri(url).LocalPath : url;
            if (File.Exists(path)) { if (prepareCompleted != null) prepareCompleted(this); }
            else if (errorReceived != null) errorReceived(this, "Cannot read file " + url);
        }

        public void Play()
        {
            if (started != null) started(this);
            if (loopPointReached != null) loopPointReached(this);
        }
    }
}

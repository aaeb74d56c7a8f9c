/*
 * Stand-in for the Unity engine (UnityEngine with its Events, SceneManagement, Rendering, UI and
 * EventSystems parts). No renderer: it keeps the object model with Unity's null rule, transforms,
 * the frame loop, input that the host holds, and the maths and UI components the plug-in calls.
 * Host controls, which are not Unity's API: Host.Step, Host.Run, Host.Hold, Host.Release and
 * Host.Reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    /// <summary>
    /// Drives the stand-in engine: one Step is one frame; the keys it holds are what Input reads.
    /// </summary>
    public static class Host {
        internal static readonly List<GameObject> objects = new();
        internal static readonly List<MonoBehaviour> behaviours = new();
        static readonly List<Object> doomed = new();
        static readonly HashSet<KeyCode> held = new(), now = new(), before = new();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new();
        internal static int lastId, sceneHandle = 1;
        internal static long serial;

        public static void Hold(params KeyCode[] keys) => held.UnionWith(keys);
        /// <summary>Releases the keys given, or every key when none is given.</summary>
        public static void Release(params KeyCode[] keys) { if (keys.Length == 0) held.Clear(); else held.ExceptWith(keys); }
        internal static bool Down(KeyCode key) => now.Contains(key);
        internal static bool Pressed(KeyCode key) => now.Contains(key) && !before.Contains(key);
        internal static bool AnyPressed => now.Any(k => !before.Contains(k));

        /// <summary>
        /// One frame: Start for behaviours that have not started, then every Update, then every
        /// LateUpdate, ordered by DefaultExecutionOrder and then creation; destroyed objects go at
        /// the end.
        /// </summary>
        public static void Step(float seconds = 1f / 60f) {
            before.Clear(); before.UnionWith(now); now.Clear(); now.UnionWith(held);
            Time.frameCount++; Time.deltaTime = seconds; Time.unscaledTime += seconds;
            var order = behaviours.OrderBy(b => b.order).ThenBy(b => b.serial).ToList();
            foreach (var b in order) if (Runs(b) && !b.started) { b.started = true; Send(b, "Start"); }
            foreach (var b in order) if (Runs(b) && b.started) Send(b, "Update");
            foreach (var b in order) if (Runs(b) && b.started) Send(b, "LateUpdate");
            Flush();
        }
        /// <summary>Steps frames of 1/60 s until the time given has passed.</summary>
        public static void Run(float seconds) { for (float t = 0f; t < seconds - 1e-4f; t += 1f / 60f) Step(); }
        /// <summary>Destroys every object at once, releases all keys and starts a new scene.</summary>
        public static void Reset() {
            foreach (var go in objects.ToArray()) if (go && !go.transform.parent) Object.Destroy(go);
            Flush(); held.Clear(); now.Clear(); before.Clear(); sceneHandle++;
        }
        static bool Runs(MonoBehaviour b) => b && b.enabled && b.gameObject.activeInHierarchy;
        /// <summary>
        /// Finds a message the way Unity does, by name on the behaviour's own type or a base type,
        /// private or not; an exception in it is logged and the frame goes on.
        /// </summary>
        internal static void Send(MonoBehaviour b, string name) {
            var type = b.GetType();
            if (!messages.TryGetValue((type, name), out var method)) {
                for (var t = type; method == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(type, name)] = method;
            }
            try { method?.Invoke(b, null); } catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
        }
        internal static void Doom(Object o) { if (o && !doomed.Contains(o)) doomed.Add(o); }
        static void Flush() { while (doomed.Count > 0) { var o = doomed[0]; doomed.RemoveAt(0); if (o) Kill(o); } }
        static void Kill(Object o) {
            if (o is GameObject go) {
                foreach (var child in go.transform.children.ToArray()) if (child) Kill(child.gameObject);
                foreach (var c in go.components.ToArray()) if (c is MonoBehaviour b) Kill(b);
                go.transform.SetParent(null, false);
                foreach (var c in go.components) c.destroyed = true;
                go.destroyed = true; objects.Remove(go);
                return;
            }
            // No OnDisable is sent before OnDestroy, unlike Unity.
            if (o is MonoBehaviour behaviour) { Send(behaviour, "OnDestroy"); behaviours.Remove(behaviour); }
            if (o is Component component) component.gameObject.components.Remove(component);
            o.destroyed = true;
        }
    }

    public class Object {
        readonly int id = ++Host.lastId;
        internal bool destroyed;
        public string name { get; set; } = "";
        public int GetInstanceID() => id;
        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        /// <summary>A destroyed object compares equal to null and is false, as in Unity.</summary>
        public static implicit operator bool(Object o) => !Dead(o);
        public static bool operator ==(Object a, Object b) => Dead(a) ? Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && Dead(this);
        public override int GetHashCode() => id;
        /// <summary>
        /// Gives the bare name, whereas Unity's ToString puts the type in parentheses after the
        /// name.
        /// </summary>
        public override string ToString() => name;
        /// <summary>Destroys at the end of the frame, as Unity does.</summary>
        public static void Destroy(Object o) => Host.Doom(o);
        public static T[] FindObjectsOfType<T>() where T : Object =>
            Host.objects.Where(g => g && g.activeInHierarchy).SelectMany(g => g.components.OfType<T>()).ToArray();
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new();
        bool active = true;
        public Transform transform { get; }
        public Scene scene { get; } = new Scene(Host.sceneHandle);
        /// <summary>A RectTransform among the types replaces the plain Transform.</summary>
        public GameObject(string name, params Type[] types) {
            this.name = name; Host.objects.Add(this);
            transform = (Transform)Attach(types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (var type in types) if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (!transform.parent || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// Only the flag changes here: no OnEnable or OnDisable is sent and no held-back Awake
        /// runs, unlike Unity's SetActive; Host.Step just stops sending Start, Update and
        /// LateUpdate to behaviours under an inactive object.
        /// </summary>
        public void SetActive(bool value) => active = value;
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        /// <summary>Awake runs at once.</summary>
        public Component AddComponent(Type type) => Attach((Component)Activator.CreateInstance(type, true));
        Component Attach(Component c) {
            c.gameObject = this; c.name = name; components.Add(c);
            if (c is MonoBehaviour b) {
                b.serial = ++Host.serial; b.order = b.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0;
                // Awake is sent at once even on an inactive object, and no OnEnable follows,
                // unlike Unity, which holds Awake until the object is first active and then sends
                // OnEnable.
                Host.behaviours.Add(b); Host.Send(b, "Awake"); }
            return c;
        }
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) {
            var found = new List<T>(); Collect(this, includeInactive, found); return found.ToArray();
        }
        static void Collect<T>(GameObject go, bool includeInactive, List<T> found) {
            if (!includeInactive && !go.activeInHierarchy) return;
            found.AddRange(go.components.OfType<T>());
            foreach (var child in go.transform.children) Collect(child.gameObject, includeInactive, found);
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        /// <summary>
        /// Inactive objects are searched too, unlike Unity's GetComponentInParent, which by default
        /// skips components on inactive objects.
        /// </summary>
        public T GetComponentInParent<T>() {
            for (var t = transform; t; t = t.parent) { var c = t.GetComponent<T>(); if (c != null) return c; }
            return default;
        }
    }

    public class Behaviour : Component {
        /// <summary>
        /// A plain flag: turning it on or off sends no OnEnable or OnDisable, unlike Unity;
        /// Host.Step only skips the behaviour while it is false.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour {
        internal bool started;
        internal long serial;
        internal int order;
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute {
        public int order { get; }
        public DefaultExecutionOrder(int order) { this.order = order; }
    }

    public class Transform : Component {
        Transform parentTransform;
        internal readonly List<Transform> children = new();
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent { get => parentTransform; set => SetParent(value); }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        public Vector3 position {
            get => parentTransform ? parentTransform.TransformPoint(localPosition) : localPosition;
            set => localPosition = parentTransform ? parentTransform.InverseTransformPoint(value) : value;
        }
        public Quaternion rotation {
            get => parentTransform ? parentTransform.rotation * localRotation : localRotation;
            set => localRotation = parentTransform ? Quaternion.Inverse(parentTransform.rotation) * value : value;
        }
        public Vector3 lossyScale => parentTransform ? Vector3.Scale(parentTransform.lossyScale, localScale) : localScale;
        public Vector3 forward => rotation * Vector3.forward;
        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(lossyScale, point);
        public Vector3 InverseTransformPoint(Vector3 point) {
            Vector3 local = Quaternion.Inverse(rotation) * (point - position), scale = lossyScale;
            return new Vector3(local.x / scale.x, local.y / scale.y, local.z / scale.z);
        }
        public void SetParent(Transform newParent, bool worldPositionStays = true) {
            Vector3 worldPosition = position; Quaternion worldRotation = rotation;
            if (parentTransform) parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (newParent) newParent.children.Add(this);
            if (worldPositionStays) { position = worldPosition; rotation = worldRotation; }
        }
        /// <summary>
        /// Matches a direct child by exact name only, whereas Unity's Find also takes a
        /// slash-separated path to reach deeper descendants.
        /// </summary>
        public Transform Find(string childName) => children.FirstOrDefault(c => c && c.gameObject.name == childName);
        public bool IsChildOf(Transform other) {
            for (var t = this; t; t = t.parentTransform) if (t == other) return true;
            return false;
        }
    }

    public sealed class RectTransform : Transform {
        /// <summary>A rect without a RectTransform parent measures against this screen.</summary>
        static readonly Vector2 Screen = new(1280f, 720f);
        public Vector2 anchorMin { get; set; } = new(.5f, .5f);
        public Vector2 anchorMax { get; set; } = new(.5f, .5f);
        public Vector2 pivot { get; set; } = new(.5f, .5f);
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; } = new(100f, 100f);
        public Vector2 offsetMin {
            get => anchoredPosition - Vector2.Scale(sizeDelta, pivot);
            set { var shift = value - offsetMin; sizeDelta -= shift; anchoredPosition += Vector2.Scale(shift, Vector2.one - pivot); }
        }
        public Vector2 offsetMax {
            get => anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot);
            set { var shift = value - offsetMax; sizeDelta += shift; anchoredPosition += Vector2.Scale(shift, pivot); }
        }
        public Rect rect {
            get {
                var outer = parent is RectTransform r ? r.rect.size : Screen;
                var size = Vector2.Scale(outer, anchorMax - anchorMin) + sizeDelta;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }
    }

    public static class Time {
        public static int frameCount { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float deltaTime { get; internal set; } = 1f / 60f;
    }

    /// <summary>Unity's own key numbers, for the keys listed.</summary>
    public enum KeyCode {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        BackQuote = 96, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127, KeypadEnter = 271, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        Mouse0 = 323, Mouse1, Mouse2, JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3
    }

    public static class Input {
        public static bool GetKey(KeyCode key) => Host.Down(key);
        /// <summary>Held now and not in the frame before.</summary>
        public static bool GetKeyDown(KeyCode key) => Host.Pressed(key);
        public static bool anyKeyDown => Host.AnyPressed;
        public static bool GetMouseButton(int button) => Host.Down(KeyCode.Mouse0 + button);
    }

    public enum CursorLockMode { None, Locked, Confined }
    public static class Cursor {
        /// <summary>
        /// Starts Locked here, whereas Unity starts with None.
        /// </summary>
        public static CursorLockMode lockState { get; set; } = CursorLockMode.Locked;
        public static bool visible { get; set; }
    }

    public static class Application {
        /// <summary>
        /// Settable here, whereas Unity's isFocused is read-only and follows the real window.
        /// </summary>
        public static bool isFocused { get; set; } = true;
    }

    public static class Debug {
        public static void Log(object message) => Console.WriteLine("[Unity] " + message);
        public static void LogException(Exception exception) => Console.WriteLine("[Unity exception] " + exception);
    }

    public static class Mathf {
        public static float Min(float a, float b) => a < b ? a : b;
        public static float Max(float a, float b) => a > b ? a : b;
        public static int Min(int a, int b) => a < b ? a : b;
        public static int Max(int a, int b) => a > b ? a : b;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp(t, 0f, 1f);
    }

    public struct Vector2 {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0f, 0f);
        public static Vector2 one => new(1f, 1f);
        public float sqrMagnitude => x * x + y * y;
        public static Vector2 Scale(Vector2 a, Vector2 b) => new(a.x * b.x, a.y * b.y);
        public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.x - b.x, a.y - b.y);
        public override string ToString() => $"({x:F2}, {y:F2})";
    }

    public struct Vector3 {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 zero => new(0f, 0f, 0f);
        public static Vector3 one => new(1f, 1f, 1f);
        public static Vector3 up => new(0f, 1f, 0f);
        public static Vector3 forward => new(0f, 0f, 1f);
        public float sqrMagnitude => x * x + y * y + z * z;
        public float magnitude => (float)Math.Sqrt(sqrMagnitude);
        public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
        public static float Magnitude(Vector3 v) => v.magnitude;
        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Mathf.Clamp(t, 0f, 1f);
        public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
        public static Vector3 Min(Vector3 a, Vector3 b) => new(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Min(a.z, b.z));
        public static Vector3 Max(Vector3 a, Vector3 b) => new(Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y), Mathf.Max(a.z, b.z));
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
        public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
        public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
    }

    public struct Vector4 {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public float sqrMagnitude => x * x + y * y + z * z + w * w;
    }

    public struct Quaternion {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity => new(0f, 0f, 0f, 1f);
        public static Quaternion AngleAxis(float angle, Vector3 axis) {
            double half = angle * Math.PI / 360.0; var a = axis.normalized * (float)Math.Sin(half);
            return new Quaternion(a.x, a.y, a.z, (float)Math.Cos(half));
        }
        public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);
        public static Quaternion operator *(Quaternion a, Quaternion b) => new(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y, a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        public static Vector3 operator *(Quaternion q, Vector3 v) {
            var r = q * new Quaternion(v.x, v.y, v.z, 0f) * Inverse(q);
            return new Vector3(r.x, r.y, r.z);
        }
    }

    public struct Color {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color clear => new(0f, 0f, 0f, 0f);
        public static Color white => new(1f, 1f, 1f);
        /// <summary>Equal when the channels differ by almost nothing, as Unity compares.</summary>
        public static bool operator ==(Color x, Color y) => new Vector4(x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a).sqrMagnitude < 1e-10f;
        public static bool operator !=(Color x, Color y) => !(x == y);
        public override bool Equals(object other) => other is Color c && this == c;
        public override int GetHashCode() => (r, g, b, a).GetHashCode();
    }

    public struct Rect {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public Vector2 size => new(width, height);
    }

    public struct Bounds {
        public Vector3 center, extents;
        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * .5f; }
        public Vector3 min => center - extents;
        public Vector3 max => center + extents;
        public void Encapsulate(Vector3 point) => SetMinMax(Vector3.Min(min, point), Vector3.Max(max, point));
        public void Encapsulate(Bounds other) { Encapsulate(other.min); Encapsulate(other.max); }
        void SetMinMax(Vector3 low, Vector3 high) { extents = (high - low) * .5f; center = low + extents; }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    /// <summary>
    /// Tags are ignored: Unity's Camera.main takes only an enabled camera tagged MainCamera, while
    /// this takes whichever enabled camera FindObjectsOfType lists first.
    /// </summary>
    public sealed class Camera : Behaviour {
        /// <summary>The first enabled camera on an active object.</summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled);
    }

    public sealed class Mesh : Object {
        public Bounds bounds { get; set; }
        public int subMeshCount { get; set; } = 1;
    }

    public sealed class MeshFilter : Component {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component {
        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get; set; } = Array.Empty<Material>();
        public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        internal virtual Mesh Shape => GetComponent<MeshFilter>()?.sharedMesh;
        /// <summary>World bounds: the mesh's box carried through the transform.</summary>
        public Bounds bounds {
            get {
                var mesh = Shape;
                if (!mesh) return new Bounds(transform.position, Vector3.zero);
                Bounds local = mesh.bounds, world = new(transform.TransformPoint(local.min), Vector3.zero);
                for (int corner = 0; corner < 8; corner++)
                    world.Encapsulate(transform.TransformPoint(local.center + Vector3.Scale(local.extents,
                        new Vector3((corner & 1) == 0 ? -1 : 1, (corner & 2) == 0 ? -1 : 1, (corner & 4) == 0 ? -1 : 1))));
                return world;
            }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class SkinnedMeshRenderer : Renderer {
        public Mesh sharedMesh { get; set; }
        internal override Mesh Shape => sharedMesh;
        /// <summary>Copies the current pose, which here is the shared mesh itself.</summary>
        public void BakeMesh(Mesh mesh) {
            // Only the bounds and sub-mesh count are copied, with no vertex data, unlike Unity's
            // BakeMesh; with no shared mesh the target keeps what it had.
            if (!sharedMesh) return;
            mesh.bounds = sharedMesh.bounds; mesh.subMeshCount = sharedMesh.subMeshCount;
        }
    }

    public sealed class Shader : Object {
        /// <summary>
        /// Each Find makes a new Shader object, so two finds of the same name are not equal under
        /// ==, whereas Unity hands back the same shader object each time.
        /// </summary>
        static readonly string[] BuiltIn = { "Standard", "Sprites/Default" };
        /// <summary>Known built-in shader names only; anything else is null.</summary>
        public static Shader Find(string name) => BuiltIn.Contains(name) ? new Shader { name = name } : null;
    }

    public sealed class Material : Object {
        public Shader shader { get; }
        public Color color { get; set; } = Color.white;
        public int renderQueue { get; set; } = 2000;
        public Material(Shader shader) { this.shader = shader; }
        /// <summary>No renderer reads the blend settings, so these keep nothing.</summary>
        public void SetOverrideTag(string tag, string value) { }
        public void SetInt(string property, int value) { }
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }
    }

    public class Collider : Component {
        public bool enabled { get; set; } = true;
    }

    public sealed class BoxCollider : Collider { }

    public sealed class CharacterController : Collider {
        /// <summary>
        /// Unity's CharacterController starts with its center at zero; here it starts one unit up,
        /// so the default bounds run from the object's position up to a height of 2.
        /// </summary>
        public Vector3 center { get; set; } = new(0f, 1f, 0f);
        public float radius { get; set; } = .5f;
        public float height { get; set; } = 2f;
        public Bounds bounds {
            get { var s = transform.lossyScale; return new Bounds(transform.TransformPoint(center), new Vector3(2f * radius * s.x, height * s.y, 2f * radius * s.z)); }
        }
    }

    public sealed class Canvas : Behaviour {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
    }

    public sealed class CanvasGroup : Component {
        public float alpha { get; set; } = 1f;
    }

    /// <summary>
    /// CreateDynamicFontFromOSFont ignores its size argument, unlike Unity, and the font keeps
    /// nothing but its name.
    /// </summary>
    public sealed class Font : Object {
        public Font(string name) { this.name = name; }
        /// <summary>Like Unity, gives a font even when the system lacks it (it falls back).</summary>
        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new(fontname);
    }

    public sealed class Sprite : Object {
        public Rect rect { get; }
        public Vector4 border { get; }
        internal Sprite(string name, Rect rect, Vector4 border) { this.name = name; this.rect = rect; this.border = border; }
    }

    /// <summary>
    /// Only a Font at the path Arial.ttf is known; any other type or path gives null. Each call
    /// makes a new Font, so two calls are not ==, unlike Unity, which returns the same built-in
    /// font.
    /// </summary>
    public static class Resources {
        public static T GetBuiltinResource<T>(string path) where T : Object =>
            typeof(T) == typeof(Font) && path == "Arial.ttf" ? (T)(Object)new Font(path) : null;
    }
}

namespace UnityEngine.SceneManagement {
    public readonly struct Scene {
        public int handle { get; }
        public Scene(int handle) { this.handle = handle; }
    }
}

namespace UnityEngine.Rendering {
    public enum BlendMode { Zero, One, DstColor, SrcColor, OneMinusDstColor, SrcAlpha, OneMinusSrcColor, DstAlpha, OneMinusDstAlpha, SrcAlphaSaturate, OneMinusSrcAlpha }
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine.Events {
    public delegate void UnityAction();
    public class UnityEvent {
        readonly List<UnityAction> listeners = new();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (var call in listeners.ToArray()) call(); }
    }
}

namespace UnityEngine.EventSystems {
    public sealed class EventSystem : MonoBehaviour {
        public static EventSystem current { get; private set; }
        public bool sendNavigationEvents { get; set; } = true;
        public GameObject currentSelectedGameObject { get; private set; }
        /// <summary>
        /// Only stores the selection, whereas Unity's SetSelectedGameObject also sends deselect and
        /// select events to the old and new objects.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        /// <summary>
        /// Set in Awake, so the last EventSystem created becomes current even if it is inactive or
        /// disabled, whereas Unity sets current when an EventSystem is enabled.
        /// </summary>
        void Awake() => current = this;
    }
}

namespace UnityEngine.UI {
    public class Graphic : Behaviour {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public sealed class Image : Graphic {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        public Type type { get; set; }
    }

    public sealed class Text : Graphic {
        public string text { get; set; } = "";
        public Font font { get; set; }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        public bool resizeTextForBestFit { get; set; }
        public int resizeTextMinSize { get; set; }
        public int resizeTextMaxSize { get; set; }
    }

    public struct Navigation {
        public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
    }

    public class Selectable : Behaviour {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        public bool interactable { get; set; } = true;
        public Transition transition { get; set; } = Transition.ColorTint;
        public Navigation navigation { get; set; } = new() { mode = Navigation.Mode.Automatic };
        public Graphic targetGraphic { get; set; }
    }

    /// <summary>
    /// Nothing here turns input into a click: listeners run only when code calls onClick.Invoke,
    /// whereas Unity's Button invokes them on a pointer click or submit.
    /// </summary>
    public sealed class Button : Selectable {
        public sealed class ButtonClickedEvent : Events.UnityEvent { }
        /// <summary>A click invokes these listeners.</summary>
        public ButtonClickedEvent onClick { get; } = new();
    }

    /// <summary>
    /// The settings are only stored: nothing scales the UI, and RectTransform still measures root
    /// rects against its fixed 1280×720 screen.
    /// </summary>
    public sealed class CanvasScaler : Behaviour {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new(800f, 600f);
        public ScreenMatchMode screenMatchMode { get; set; }
    }

    public sealed class GraphicRaycaster : Behaviour { }
}

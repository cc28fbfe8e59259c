/*
 * Stand-in for the Unity engine, written from what src/ and the example call; the engine itself is
 * not rebuilt. Vectors, the transform tree (position and scale, no rotation), game objects with
 * their components, an orthographic camera with one world unit to one pixel, and Resources files
 * read from disk do real work. Gizmos print their lines instead of drawing them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public struct Vector2 {
        public float x;
        public float y;
        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }
        public static Vector2 zero {
            get { return new Vector2(0, 0); }
        }
        public float magnitude {
            get { return (float)Math.Sqrt(x * x + y * y); }
        }
        public Vector2 normalized {
            get {
                float m = magnitude;
                // Only an exactly zero length gives zero here; Unity also returns zero for a
                // length below a small threshold.
                return m > 0 ? this / m : zero;
            }
        }
        public static Vector2 ClampMagnitude(Vector2 v, float maxLength) {
            float m = v.magnitude;
            return m > maxLength ? v * (maxLength / m) : v;
        }
        public static Vector2 operator +(Vector2 a, Vector2 b) {
            return new Vector2(a.x + b.x, a.y + b.y);
        }
        public static Vector2 operator -(Vector2 a, Vector2 b) {
            return new Vector2(a.x - b.x, a.y - b.y);
        }
        public static Vector2 operator *(Vector2 a, float d) {
            return new Vector2(a.x * d, a.y * d);
        }
        public static Vector2 operator /(Vector2 a, float d) {
            return new Vector2(a.x / d, a.y / d);
        }
        public static bool operator ==(Vector2 a, Vector2 b) {
            // Compares exactly in this stub; Unity's == counts two vectors as equal when they
            // differ by only a tiny amount.
            return a.x == b.x && a.y == b.y;
        }
        public static bool operator !=(Vector2 a, Vector2 b) {
            return !(a == b);
        }
        public static implicit operator Vector3(Vector2 v) {
            return new Vector3(v.x, v.y, 0);
        }
        public static implicit operator Vector2(Vector3 v) {
            return new Vector2(v.x, v.y);
        }
        public override string ToString() {
            return string.Format("({0:0.##}, {1:0.##})", x, y);
        }
    }

    public struct Vector3 {
        public float x;
        public float y;
        public float z;
        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }
        public override string ToString() {
            return string.Format("({0:0.##}, {1:0.##}, {2:0.##})", x, y, z);
        }
    }

    public static class Mathf {
        public static float Abs(float f) {
            return Math.Abs(f);
        }
        public static float Min(float a, float b) {
            return Math.Min(a, b);
        }
        public static float Clamp(float value, float min, float max) {
            // Math.Clamp throws when min is greater than max; Unity's Mathf.Clamp does not throw.
            return Math.Clamp(value, min, max);
        }
        public static int FloorToInt(float f) {
            return (int)Math.Floor(f);
        }
        public static int CeilToInt(float f) {
            return (int)Math.Ceiling(f);
        }
    }

    public struct Color {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
        public static Color blue {
            get { return new Color(0, 0, 1); }
        }
        public static Color red {
            get { return new Color(1, 0, 0); }
        }
        public override string ToString() {
            return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a);
        }
    }

    public static class Debug {
        public static void Log(object message) {
            Console.WriteLine(message);
        }
        public static void LogError(object message) {
            Console.Error.WriteLine(message);
        }
    }

    /// <summary>
    /// The engine sets the frame's time before it calls Update; the example plays that part.
    /// </summary>
    public static class Time {
        /// <summary>
        /// A fixed value in this stub until someone assigns it; Unity sets it anew each frame.
        /// </summary>
        public static float unscaledDeltaTime = 1f / 60f;
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class RangeAttribute : Attribute {
        /// <summary>
        /// The bounds are ignored here; Unity keeps them in the attribute's min and max fields.
        /// </summary>
        public RangeAttribute(float min, float max) {
        }
    }

    public class Object {
        public static implicit operator bool(Object o) {
            // Only a null reference gives false in this stub, while Unity's bool conversion also
            // gives false for an object that has been destroyed.
            return o is not null;
        }
    }

    public class GameObject : Object {
        public string name;
        bool activeSelf = true;
        readonly List<Component> components = new List<Component>();
        public Transform transform { get; private set; }

        public GameObject(string name) : this(name, new Type[0]) {
        }
        /// <summary>
        /// A Transform type among the components takes the place of the plain Transform.
        /// </summary>
        public GameObject(string name, params Type[] components) {
            this.name = name;
            Type transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            transform = (Transform)AddComponent(transformType);
            foreach (Type t in components.Where(t => t != transformType))
                AddComponent(t);
        }
        Component AddComponent(Type type) {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            return c;
        }
        public T AddComponent<T>() where T : Component {
            return (T)AddComponent(typeof(T));
        }
        public T GetComponent<T>() {
            return components.OfType<T>().FirstOrDefault();
        }
        public void SetActive(bool value) {
            activeSelf = value;
        }
        public bool activeInHierarchy {
            get { return activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }
        /// <summary>
        /// Calls the named method with no parameters, private ones included, on each component
        /// that has it; this is how the engine calls Start, Update and OnDrawGizmos.
        /// </summary>
        public void SendMessage(string methodName) {
            // A message that no component takes does nothing in this stub, while Unity's
            // SendMessage reports an error by default when there is no receiver.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (Component c in components.ToList()) {
                for (Type t = c.GetType(); t != null; t = t.BaseType) {
                    MethodInfo m = t.GetMethod(methodName, flags, null, Type.EmptyTypes, null);
                    if (m != null) {
                        m.Invoke(c, null);
                        break;
                    }
                }
            }
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform {
            get { return gameObject.transform; }
        }
        public T GetComponent<T>() {
            return gameObject.GetComponent<T>();
        }
    }

    public class Behaviour : Component {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour {
    }

    /// <summary>
    /// Position and scale only: a point goes through each scale and offset up the parent chain.
    /// </summary>
    public class Transform : Component {
        readonly List<Transform> children = new List<Transform>();
        public Transform parent { get; private set; }
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1, 1, 1);

        /// <summary>
        /// Keeps the local position and scale.
        /// </summary>
        public void SetParent(Transform newParent) {
            // Unity's SetParent with one argument keeps the world position and changes the local
            // one instead.
            if (parent != null)
                parent.children.Remove(this);
            parent = newParent;
            if (parent != null)
                parent.children.Add(this);
        }
        public int childCount {
            get { return children.Count; }
        }
        public Transform GetChild(int index) {
            return children[index];
        }
        public void SetSiblingIndex(int index) {
            parent.children.Remove(this);
            parent.children.Insert(Math.Min(index, parent.children.Count), this);
        }
        public Vector3 position {
            get { return parent == null ? localPosition : parent.TransformPoint(localPosition); }
        }
        public Vector3 TransformVector(Vector3 v) {
            Vector3 scaled = new Vector3(v.x * localScale.x, v.y * localScale.y, v.z * localScale.z);
            return parent == null ? scaled : parent.TransformVector(scaled);
        }
        public Vector3 TransformPoint(Vector3 p) {
            Vector3 v = TransformVector(p);
            Vector3 o = position;
            return new Vector3(o.x + v.x, o.y + v.y, o.z + v.z);
        }
        public Vector3 InverseTransformPoint(Vector3 p) {
            Vector3 local = parent == null ? p : parent.InverseTransformPoint(p);
            return new Vector3((local.x - localPosition.x) / localScale.x, (local.y - localPosition.y) / localScale.y, (local.z - localPosition.z) / localScale.z);
        }
    }

    public class RectTransform : Transform {
    }

    /// <summary>
    /// Orthographic, one world unit to one pixel, centred on its transform's world position.
    /// </summary>
    public class Camera : Behaviour {
        /// <summary>
        /// Settable fields in this stub; Unity's pixelWidth and pixelHeight are read-only and come
        /// from the screen.
        /// </summary>
        public int pixelWidth;
        public int pixelHeight;
        internal Vector2 WorldToScreen(Vector3 world) {
            Vector3 c = transform.position;
            return new Vector2(world.x - c.x + pixelWidth / 2f, world.y - c.y + pixelHeight / 2f);
        }
        internal Vector3 ScreenToWorld(Vector2 screen) {
            Vector3 c = transform.position;
            return new Vector3(screen.x + c.x - pixelWidth / 2f, screen.y + c.y - pixelHeight / 2f, c.z);
        }
    }

    public static class RectTransformUtility {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint) {
            // Always true in this stub; Unity returns false when the screen point does not reach
            // the rectangle's plane.
            localPoint = rect.InverseTransformPoint(cam.ScreenToWorld(screenPoint));
            return true;
        }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) {
            return cam.WorldToScreen(worldPoint);
        }
    }

    /// <summary>
    /// A renderer is not rebuilt: each line is printed with its colour and both ends.
    /// </summary>
    public static class Gizmos {
        public static Color color = Color.blue;
        public static void DrawLine(Vector3 from, Vector3 to) {
            Console.WriteLine("DrawLine {0} {1} {2}", color, from, to);
        }
    }

    public class TextAsset : Object {
        public byte[] bytes { get; internal set; }
    }

    public class Texture2D : Object {
    }

    public static class Application {
        /// <summary>
        /// The folder Assets beside the running program's build output.
        /// </summary>
        public static string dataPath {
            get { return Path.Combine(AppContext.BaseDirectory, "Assets"); }
        }
    }

    public static class Resources {
        /// <summary>
        /// Reads &lt;dataPath&gt;/Resources/&lt;path&gt;.bytes as a TextAsset; null when there is no
        /// such file.
        /// </summary>
        public static T Load<T>(string path) where T : Object {
            string file = Path.Combine(Application.dataPath, "Resources", path + ".bytes");
            // Any type other than TextAsset gives null in this stub, while Unity loads assets of
            // any type.
            if (typeof(T) != typeof(TextAsset) || !File.Exists(file))
                return null;
            return new TextAsset { bytes = File.ReadAllBytes(file) } as T;
        }
    }
}

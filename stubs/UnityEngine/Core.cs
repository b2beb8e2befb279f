// Stand-in for the Unity engine's core API: only the members this project calls, with the
// behaviour Unity gives them. No rendering, physics or assets; PlayerLoop runs the frames.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;

namespace UnityEngine
{
    public class Object
    {
        internal static readonly List<GameObject> Destroyed = new List<GameObject>();
        public string name;

        /// <summary>
        /// Copies a GameObject with its components and children under the parent, active.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            // Unity gives the clone the original's own active state, but here the copy is always
            // switched on, so an inactive template yields active copies.
            GameObject copy = original.Copy(parent);
            copy.SetActive(true);
            return copy;
        }

        /// <summary>
        /// Removes the object at the end of the frame, as Unity does.
        /// </summary>
        public static void Destroy(Object obj) => Destroyed.Add((GameObject)obj);
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> All = new List<GameObject>();
        private readonly List<Component> components = new List<Component>();
        public Transform transform { get; private set; }
        public bool activeSelf { get; private set; } = true;
        internal bool ActiveInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.ActiveInHierarchy);
        internal IEnumerable<Component> Components => components;

        public GameObject(string name)
        {
            this.name = name;
            All.Add(this);
            // Every object gets a RectTransform here, where Unity gives a plain Transform to
            // objects not made for UI.
            transform = AddComponent<RectTransform>();
        }

        /// <summary>
        /// Only the flag changes here: no OnEnable, OnDisable or first-activation Awake is sent, as
        /// Unity would send.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        internal GameObject Copy(Transform parent)
        {
            GameObject copy = new GameObject(name) { activeSelf = activeSelf };
            copy.components.Clear();
            foreach (Component component in components)
            {
                copy.components.Add(component.CopyTo(copy));
            }
            copy.transform = copy.GetComponent<Transform>();
            copy.transform.SetParent(parent);
            foreach (Transform child in transform.Children)
            {
                child.gameObject.Copy(copy.transform);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T component = t.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
            }
            return default;
        }

        internal virtual Component CopyTo(GameObject owner)
        {
            // This is a shallow copy: fields keep pointing at the original's objects and the
            // Awoken and Started flags carry over, so a copied behaviour gets no Awake or Start,
            // whereas Unity remaps references inside the copied hierarchy and wakes the copy.
            Component copy = (Component)MemberwiseClone();
            copy.gameObject = owner;
            return copy;
        }
    }

    public class MonoBehaviour : Component
    {
        internal bool Awoken, Started;

        public void StartCoroutine(System.Collections.IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);

        public void StopAllCoroutines() => PlayerLoop.StopCoroutines(this);
    }

    public class Transform : Component
    {
        internal List<Transform> Children = new List<Transform>();
        public Vector3 localPosition { get; set; }
        public Quaternion rotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = Vector3.one;
        public Transform parent { get; private set; }
        public int childCount => Children.Count;
        private Vector3 WorldScale => parent == null ? localScale : Multiply(parent.WorldScale, localScale);

        /// <summary>
        /// World position through the parents' positions and scales; set only on roots here.
        /// </summary>
        public Vector3 position
        {
            // Parent rotation is ignored here, unlike Unity; the setter stores the value as the
            // local position even under a parent, where Unity converts it to local space.
            get => parent == null ? localPosition : parent.position + Multiply(parent.WorldScale, localPosition);
            set => localPosition = value;
        }

        public Transform GetChild(int index) => Children[index];

        /// <summary>
        /// The local position is kept, so the world position moves, while Unity's one-argument
        /// SetParent keeps the world position.
        /// </summary>
        public void SetParent(Transform newParent)
        {
            parent?.Children.Remove(this);
            parent = newParent;
            parent?.Children.Add(this);
        }

        private static Vector3 Multiply(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        internal override Component CopyTo(GameObject owner)
        {
            Transform copy = (Transform)base.CopyTo(owner);
            copy.Children = new List<Transform>();
            copy.parent = null;
            return copy;
        }
    }

    public class RectTransform : Transform
    {
        public Vector3 anchoredPosition3D { get => localPosition; set => localPosition = value; }
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1f;
    }

    public struct Vector3
    {
        public float x, y, z;
        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(d * a.x, d * a.y, d * a.z);
        public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => (1f - Mathf.Clamp01(t)) * a + Mathf.Clamp01(t) * b;
        public override string ToString() => $"({x:0.00}, {y:0.00}, {z:0.00})";
    }

    public struct Quaternion
    {
        private System.Numerics.Quaternion q;
        public static Quaternion identity => new Quaternion { q = System.Numerics.Quaternion.Identity };

        /// <summary>
        /// Rotation from angles in degrees, applied about z, then x, then y.
        /// </summary>
        public static Quaternion Euler(Vector3 euler) => new Quaternion
        {
            q = System.Numerics.Quaternion.CreateFromYawPitchRoll(euler.y * Degrees, euler.x * Degrees, euler.z * Degrees)
        };

        public static Quaternion Lerp(Quaternion a, Quaternion b, float t) => new Quaternion
        {
            q = System.Numerics.Quaternion.Lerp(a.q, b.q, Mathf.Clamp01(t))
        };

        private const float Degrees = (float)Math.PI / 180f;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color Lerp(Color c, Color d, float t) => new Color(Mathf.Lerp(c.r, d.r, t), Mathf.Lerp(c.g, d.g, t), Mathf.Lerp(c.b, d.b, t), Mathf.Lerp(c.a, d.a, t));
    }

    public static class Mathf
    {
        public static float Clamp01(float value) => value < 0f ? 0f : value > 1f ? 1f : value;
        public static float Abs(float f) => Math.Abs(f);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
    }

    public class AnimationCurve
    {
        private float timeStart, valueStart, timeEnd, valueEnd;

        /// <summary>
        /// Curve with flat tangents at both keys; time outside the keys is clamped.
        /// </summary>
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve { timeStart = timeStart, valueStart = valueStart, timeEnd = timeEnd, valueEnd = valueEnd };
        }

        public float Evaluate(float time)
        {
            float u = Mathf.Clamp01((time - timeStart) / (timeEnd - timeStart));
            return valueStart + (valueEnd - valueStart) * u * u * (3f - 2f * u);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public enum KeyCode
    {
        Return = 13, BackQuote = 96, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Home = 278
    }

    public static class Input
    {
        internal static KeyCode[] Keys = new KeyCode[0];
        public static string inputString { get; internal set; } = "";

        public static bool GetKeyDown(KeyCode key) => Keys.Contains(key);
    }

    /// <summary>
    /// Kept in a file in the working directory.
    /// </summary>
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";

        private static Dictionary<string, string> Load() => File.Exists(FileName)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FileName))
            : new Dictionary<string, string>();

        public static string GetString(string key) => Load().TryGetValue(key, out string value) ? value : "";

        public static void SetString(string key, string value)
        {
            Dictionary<string, string> prefs = Load();
            prefs[key] = value;
            File.WriteAllText(FileName, JsonSerializer.Serialize(prefs));
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message ?? "Null");
    }

    public static class Application
    {
        internal static bool QuitAsked, QuitCancelled;

        public static void Quit() => QuitAsked = true;

        public static void CancelQuit() => QuitCancelled = true;
    }

    /// <summary>
    /// Fetches the text at once; when the request fails, it is empty and error holds the reason.
    /// </summary>
    public class WWW
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        public string text { get; }
        public string error { get; }

        public WWW(string url)
        {
            try
            {
                text = Client.GetStringAsync(url).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                text = "";
                error = e.Message;
            }
        }

        /// <summary>
        /// Nothing to release: the stand-in's requests share one HttpClient.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class WaitForSeconds
    {
        internal readonly float Seconds;

        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    public class SerializeField : Attribute
    {
    }

    public class HideInInspector : Attribute
    {
    }
}

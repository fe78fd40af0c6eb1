// Stand-in for the Unity engine, which can't be had here: only the members that src/ calls, plus
// what the start (example/) needs to build a scene and run frames. Each does its plain work: there
// is no physics simulation and no drawing.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name;

    public static GameObject Instantiate(GameObject original) => Engine.Copy(original, null, null);

    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation) =>
        Engine.Copy(original, position, rotation);

    /// <summary>Takes the object and its children out of the scene.</summary>
    public static void Destroy(Object obj)
    {
        // Unity delays destruction until the end of the current frame and also accepts components.
        // This stub removes the GameObject and its children at once, and the cast throws for
        // anything that is not a GameObject.
        var gone = (GameObject)obj;
        gone.SetActive(false);
        gone.transform.SetParent(null, true);
        foreach (var g in gone.Tree().ToList()) Engine.objects.Remove(g);
    }
}

public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    /// <summary>Time.time when the object last became active.</summary>
    internal float since;

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        components.Add(transform);
        Engine.objects.Add(this);
    }

    public Transform transform { get; }
    public bool activeSelf { get; internal set; } = true;
    public bool activeInHierarchy =>
        activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public static GameObject Find(string name) =>
        Engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this };
        components.Add(c);
        // Unity also calls OnEnable here and on each later activation. This stub calls only Awake
        // and never OnEnable.
        if (activeInHierarchy && c is MonoBehaviour b) b.Wake();
        return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T[] GetComponents<T>() => components.OfType<T>().ToArray();

    public void SetActive(bool value) => Change(() => activeSelf = value);

    internal IEnumerable<GameObject> Tree() =>
        new[] { this }.Concat(transform.children.SelectMany(c => c.gameObject.Tree()));

    /// <summary>
    /// Runs a change, then wakes the behaviours of each object that it activated (Awake the first
    /// time) and calls OnDisable on those of each object that it deactivated.
    /// </summary>
    internal void Change(Action change)
    {
        var tree = Tree().ToList();
        var was = tree.Select(g => g.activeInHierarchy).ToList();
        change();
        for (int i = 0; i < tree.Count; i++)
        {
            var g = tree[i];
            if (g.activeInHierarchy == was[i]) continue;
            if (!was[i]) g.since = Time.time;
            foreach (var b in g.components.OfType<MonoBehaviour>().ToList())
            {
                if (was[i]) b.Call("OnDisable");
                else b.Wake();
            }
        }
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public T[] GetComponents<T>() => gameObject.GetComponents<T>();
}

/// <summary>A script: Awake, Start, Update and OnDisable are found by name, as Unity does.</summary>
public class MonoBehaviour : Component
{
    internal bool awake, started;

    internal void Wake()
    {
        if (awake) return;
        awake = true;
        Call("Awake");
    }

    internal void Call(string method) =>
        GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
}

public class Transform : Component
{
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;
    public Vector3 localScale = new Vector3(1, 1, 1);
    internal readonly List<Transform> children = new List<Transform>();

    public Transform parent { get; private set; }

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.TransformPoint(localPosition);
        set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
    }

    public Quaternion rotation => parent == null ? localRotation : parent.rotation * localRotation;

    Vector3 TransformPoint(Vector3 p)
    {
        p = localPosition + localRotation * Vector3.Scale(localScale, p);
        return parent == null ? p : parent.TransformPoint(p);
    }

    Vector3 InverseTransformPoint(Vector3 p)
    {
        if (parent != null) p = parent.InverseTransformPoint(p);
        p = Quaternion.Inverse(localRotation) * (p - localPosition);
        return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
    }

    /// <summary>Moves along the transform's own axes.</summary>
    public void Translate(Vector3 translation) => position += rotation * translation;

    /// <summary>Turns by Euler angles about the transform's own axes.</summary>
    public void Rotate(Vector3 eulers) => localRotation = localRotation * Quaternion.Euler(eulers.x, eulers.y, eulers.z);

    public void SetParent(Transform newParent, bool worldPositionStays) => gameObject.Change(() =>
    {
        Vector3 at = position;
        Quaternion turn = rotation;
        parent?.children.Remove(this);
        parent = newParent;
        newParent?.children.Add(this);
        if (worldPositionStays)
        {
            position = at;
            localRotation = newParent == null ? turn : Quaternion.Inverse(newParent.rotation) * turn;
        }
    });

    internal Bounds Box => new Bounds(position, localScale);
}

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y) { this.x = x; this.y = y; }

    public void Set(float newX, float newY) { x = newX; y = newY; }

    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

    public static Vector3 zero => new Vector3(0, 0, 0);
    public static Vector3 down => new Vector3(0, -1, 0);
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

    public void Set(float newX, float newY, float newZ) { x = newX; y = newY; z = newZ; }

    internal float this[int axis] => axis == 0 ? x : axis == 1 ? y : z;

    internal static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

    internal static Vector3 Cross(Vector3 a, Vector3 b) =>
        new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
}

public struct Quaternion
{
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

    public static Quaternion identity => new Quaternion(0, 0, 0, 1);

    /// <summary>Turns about z, then x, then y, in degrees.</summary>
    public static Quaternion Euler(float x, float y, float z) =>
        About(new Vector3(0, 1, 0), y) * About(new Vector3(1, 0, 0), x) * About(new Vector3(0, 0, 1), z);

    static Quaternion About(Vector3 axis, float degrees)
    {
        float half = degrees * MathF.PI / 360, s = MathF.Sin(half);
        return new Quaternion(axis.x * s, axis.y * s, axis.z * s, MathF.Cos(half));
    }

    internal static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var u = new Vector3(q.x, q.y, q.z);
        var t = Vector3.Cross(u, v) * 2;
        return v + t * q.w + Vector3.Cross(u, t);
    }
}

public record struct Color(float r, float g, float b, float a)
{
    public static Color red => new Color(1, 0, 0, 1);
    public static Color yellow => new Color(1, 1, 0, 1);
    public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1);
}

public struct Bounds
{
    public Vector3 center, size;

    public Bounds(Vector3 center, Vector3 size) { this.center = center; this.size = size; }

    public Vector3 min => center - size * 0.5f;
    public Vector3 max => center + size * 0.5f;
}

public static class Mathf
{
    public static float Sign(float f) => f >= 0 ? 1 : -1;

    public static float Repeat(float t, float length) => t - MathF.Floor(t / length) * length;
}

public static class Random
{
    static readonly System.Random source = new System.Random();

    /// <summary>From min up to max, max left out.</summary>
    public static int Range(int min, int max) => source.Next(min, max);
}

public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static float timeScale = 1;
}

public class Material : Object
{
    public Material(string name) { this.name = name; }
}

/// <summary>Its bounds are an axis-aligned box at the object's position, of its localScale.</summary>
public class Renderer : Component
{
    public Material material;
    /// <summary>
    /// Unity gives the world box of the drawn mesh. This stub gives the object's position with its
    /// own localScale as size, ignoring parent scale and rotation.
    /// </summary>
    public Bounds bounds => transform.Box;
}

public class MeshRenderer : Renderer { }

public class Collider : Component
{
    public Bounds bounds => transform.Box;
}

/// <summary>No physics: the velocity stays as set.</summary>
public class Rigidbody : Component
{
    public Vector3 velocity;
}

public class AudioSource : Component
{
    public bool isPlaying { get; private set; }

    /// <summary>
    /// In Unity isPlaying turns false when the clip ends. Here it stays true until Stop.
    /// </summary>
    public void Play() => isPlaying = true;

    public void Stop() => isPlaying = false;
}

/// <summary>Alive for its duration after its object is activated.</summary>
public class ParticleSystem : Component
{
    public float duration = 1;

    public bool IsAlive() => gameObject.activeInHierarchy && Time.time < gameObject.since + duration;
}

public struct Ray
{
    public Vector3 origin, direction;

    public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
}

public struct RaycastHit
{
    public Collider collider;
    public Transform transform => collider.transform;
}

public static class Physics
{
    /// <summary>The nearest active collider that the ray crosses.</summary>
    public static bool Raycast(Ray ray, out RaycastHit hit)
    {
        hit = default;
        float best = float.MaxValue;
        foreach (var c in Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.GetComponents<Collider>()))
        {
            Bounds box = c.bounds;
            float near = 0, far = float.MaxValue;
            for (int axis = 0; axis < 3; axis++)
            {
                float o = ray.origin[axis], d = ray.direction[axis], lo = box.min[axis], hi = box.max[axis];
                if (d == 0)
                {
                    if (o < lo || o > hi) far = -1;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                near = MathF.Max(near, MathF.Min(t1, t2));
                far = MathF.Min(far, MathF.Max(t1, t2));
            }
            if (near <= far && near < best)
            {
                best = near;
                hit.collider = c;
            }
        }
        return hit.collider != null;
    }
}

/// <summary>A perspective camera looking along its transform's forward (z) axis.</summary>
public class Camera : Component
{
    /// <summary>The vertical angle of view, in degrees.</summary>
    public float fieldOfView = 60;

    /// <summary>
    /// Unity's Camera.main is the first enabled camera tagged MainCamera. This stub ignores tags
    /// and takes the camera of the first active object that has one.
    /// </summary>
    public static Camera main =>
        Engine.objects.Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null);

    public float aspect => (float)Screen.width / Screen.height;
    float Slope => MathF.Tan(fieldOfView * MathF.PI / 360);

    /// <summary>x and y from 0 to 1 across the view; z, the distance in front.</summary>
    public Vector3 WorldToViewportPoint(Vector3 point)
    {
        var v = Quaternion.Inverse(transform.rotation) * (point - transform.position);
        return new Vector3(0.5f + v.x / (2 * v.z * Slope * aspect), 0.5f + v.y / (2 * v.z * Slope), v.z);
    }

    public Ray ScreenPointToRay(Vector3 pos)
    {
        var d = new Vector3((2 * pos.x / Screen.width - 1) * Slope * aspect, (2 * pos.y / Screen.height - 1) * Slope, 1);
        return new Ray(transform.position, transform.rotation * d);
    }
}

public enum TouchPhase { Began }

public struct Touch
{
    public Vector2 position;
    public TouchPhase phase;
}

/// <summary>Set by the start before a frame.</summary>
public static class Input
{
    public static Touch[] touches = new Touch[0];
    public static bool simulateMouseWithTouches;
    public static Vector3 mousePosition;
    public static bool buttonHeld;
    public static readonly HashSet<string> keysHeld = new HashSet<string>();

    public static int touchCount => touches.Length;

    public static bool GetMouseButton(int button) => button == 0 && buttonHeld;

    public static bool GetKey(string name) => keysHeld.Contains(name);
}

public enum ScreenOrientation { Portrait, LandscapeLeft, LandscapeRight, Landscape = LandscapeLeft }

public static class Screen
{
    /// <summary>
    /// Fixed at 480 by 800. Unity reports the real screen's size, and setting orientation here
    /// never swaps width and height.
    /// </summary>
    public static int width = 480, height = 800;
    public static ScreenOrientation orientation;
    public static bool autorotateToLandscapeLeft, autorotateToLandscapeRight, autorotateToPortrait, autorotateToPortraitUpsideDown;
}

public enum RuntimePlatform { Android, WindowsEditor }

public static class Application
{
    public static RuntimePlatform platform;
}

/// <summary>
/// Kept in a plain text file, one key=value a line, read at first use and written on Save. The
/// environment variable PLAYERPREFS names the file; tests set their own.
/// </summary>
public static class PlayerPrefs
{
    public static string file = Environment.GetEnvironmentVariable("PLAYERPREFS") ?? "PlayerPrefs.txt";
    internal static Dictionary<string, int> values;

    static Dictionary<string, int> Values => values ??= File.Exists(file)
        ? File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
        : new Dictionary<string, int>();

    public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out int v) ? v : defaultValue;

    public static void SetInt(string key, int value) => Values[key] = value;

    public static void Save() => File.WriteAllLines(file, Values.Select(p => p.Key + "=" + p.Value));
}

/// <summary>The host's part, which the start drives: the scene's objects, frames and quitting.</summary>
public static class Engine
{
    public static readonly List<GameObject> objects = new List<GameObject>();

    /// <summary>An empty scene at time 0, with nothing held and the settings read anew.</summary>
    public static void Reset()
    {
        objects.Clear();
        Time.time = 0;
        Time.timeScale = 1;
        Input.touches = new Touch[0];
        Input.buttonHeld = false;
        Input.keysHeld.Clear();
        Screen.orientation = ScreenOrientation.Portrait;
        Application.platform = RuntimePlatform.Android;
        PlayerPrefs.values = null;
    }

    /// <summary>One frame: Start for behaviours that have not started, then Update, on active objects.</summary>
    public static void Frame(float seconds)
    {
        Time.deltaTime = seconds * Time.timeScale;
        Time.time += Time.deltaTime;
        var live = objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        foreach (var b in live.Where(b => !b.started && b.gameObject.activeInHierarchy))
        {
            b.started = true;
            b.Call("Start");
        }
        foreach (var b in live.Where(b => b.gameObject.activeInHierarchy)) b.Call("Update");
    }

    /// <summary>Disables every object, then saves PlayerPrefs.</summary>
    public static void Quit()
    {
        foreach (var g in objects.Where(g => g.transform.parent == null).ToList()) g.SetActive(false);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Copies the object with its children and components, pointing the copy's references to
    /// parts of the original at the copy's parts. The copy is active.
    /// </summary>
    internal static GameObject Copy(GameObject original, Vector3? position, Quaternion? rotation)
    {
        var map = new Dictionary<Object, Object>();
        var copy = Clone(original, null, map);
        copy.name = original.name + "(Clone)";
        foreach (var (from, to) in map.Where(p => p.Key is Component && !(p.Key is Transform)))
            for (var t = from.GetType(); t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Unity's Instantiate copies only serialized fields. This stub copies every
                    // instance field, private ones included, except those declared in Component
                    // and MonoBehaviour themselves.
                    var value = f.GetValue(from);
                    f.SetValue(to, value is Object part && map.TryGetValue(part, out var mine) ? mine : value);
                }
        if (position != null)
        {
            copy.transform.localPosition = position.Value;
            copy.transform.localRotation = rotation.Value;
        }
        // Unity's clone keeps the original's active state, so a clone of an inactive prefab stays
        // inactive. This stub always activates the copy, which wakes its behaviours.
        copy.activeSelf = false;
        copy.SetActive(true);
        return copy;
    }

    static GameObject Clone(GameObject original, Transform parent, Dictionary<Object, Object> map)
    {
        var copy = new GameObject(original.name) { activeSelf = original.activeSelf };
        Transform from = original.transform, to = copy.transform;
        to.localPosition = from.localPosition;
        to.localRotation = from.localRotation;
        to.localScale = from.localScale;
        if (parent != null)
        {
            to.SetParent(parent, false);
        }
        map[original] = copy;
        map[from] = to;
        foreach (var c in original.components.Skip(1))
        {
            var mine = (Component)Activator.CreateInstance(c.GetType());
            mine.gameObject = copy;
            copy.components.Add(mine);
            map[c] = mine;
        }
        foreach (var child in from.children) Clone(child.gameObject, to, map);
        return copy;
    }
}

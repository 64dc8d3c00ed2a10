// Stand-in for the Unity engine (UnityEngine), not Unity itself: the world of objects and components,
// transforms, math, time, keys, logging and the frame loop, as far as the game's scripts use them.
// Engine, Resources.Add and Input.Press are the start's hooks into it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public class SerializeField : Attribute { }

public enum KeyCode { Escape = 27 }
public enum Space { World, Self }
public enum ForceMode { Acceleration = 5 }
public enum RigidbodyConstraints { FreezePositionY = 4 }

public class Object
{
    /// <summary>
    /// On a component this field is its own and stays null unless set, unlike Unity, where a
    /// component's name is its GameObject's name.
    /// </summary>
    public string name;
    internal bool _destroyed;

    public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || (IsNull(a) && IsNull(b));
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object exists) => !IsNull(exists);
    static bool IsNull(Object o) => ReferenceEquals(o, null) || o._destroyed;

    public static void Destroy(Object obj) => Engine._destroyQueue.Add(obj);

    public static void DontDestroyOnLoad(Object target) => (target as GameObject ?? ((Component)target).gameObject)._kept = true;

    // Copies the hierarchy; references inside it point at the copies, serialized fields only.
    public static T Instantiate<T>(T original, Transform parent = null) where T : Object
    {
        var copies = new Dictionary<Object, Object>();
        GameObject copy = Copy(original as GameObject ?? ((Component)(Object)original).gameObject, parent, copies);
        copy.name += "(Clone)";
        foreach (KeyValuePair<Object, Object> pair in copies.Where(p => p.Key is Component))
        {
            for (Type type = pair.Key.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(Engine.DECLARED))
                {
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField))) continue;
                    object value = field.GetValue(pair.Key);
                    field.SetValue(pair.Value, value is Object o && copies.TryGetValue(o, out Object mapped) ? mapped : value);
                }
            }
        }
        Engine.Awake(copy);
        return (T)copies[original];
    }

    static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> copies)
    {
        var copy = new GameObject(source.name) { tag = source.tag, _active = source._active };
        copy.transform.SetParent(parent, false);
        copy.transform.localPosition = source.transform.localPosition;
        copy.transform.localRotation = source.transform.localRotation;
        copies[source] = copy;
        copies[source.transform] = copy.transform;
        foreach (Component component in source._components.Where(c => c is not Transform))
            copies[component] = copy.AddComponent(component.GetType());
        foreach (Transform child in source.transform)
            Copy(child.gameObject, copy.transform, copies);
        return copy;
    }
}

public class GameObject : Object
{
    internal readonly List<Component> _components = new List<Component>();
    internal bool _active = true;
    internal bool _kept;
    public string tag = "Untagged";

    public GameObject(string name, params Type[] components)
    {
        this.name = name;
        transform = (Transform)AddComponent(typeof(Transform));
        Engine._world.Add(this);
        foreach (Type type in components) AddComponent(type);
    }

    public Transform transform { get; }
    public GameObject gameObject => this;
    public bool activeSelf => _active;
    public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Only Awake is sent, to components not yet awake once the object is active; neither direction
    /// sends OnEnable or OnDisable, which Unity sends.
    /// </summary>
    public void SetActive(bool value)
    {
        _active = value;
        Engine.Awake(this);
    }

    /// <summary>
    /// Awake is not sent here but at the next Step, Instantiate or SetActive, whereas Unity sends
    /// it at once when the GameObject is active.
    /// </summary>
    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type, true);
        component.gameObject = this;
        _components.Add(component);
        return component;
    }

    public T GetComponent<T>() => _components.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => _components.OfType<T>().ToArray();
    public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;

    /// <summary>
    /// Only whole names match; a path with slashes is not walked as Unity walks it.
    /// </summary>
    public static GameObject Find(string name) => Engine._world.FirstOrDefault(g => g.activeInHierarchy && g.name == name);

    /// <summary>
    /// Any string is accepted here, while Unity throws for a tag that is not defined.
    /// </summary>
    public static GameObject[] FindGameObjectsWithTag(string tag) => Engine._world.Where(g => g.activeInHierarchy && g.tag == tag).ToArray();

    /// <summary>
    /// A component without the method is skipped silently; Unity by default logs an error when no
    /// component receives the message.
    /// </summary>
    public void SendMessage(string methodName, object value = null)
    {
        foreach (Component component in _components.ToArray()) Engine.Send(component, methodName, value);
    }

    public void BroadcastMessage(string methodName, object value = null)
    {
        SendMessage(methodName, value);
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeSelf) child.gameObject.BroadcastMessage(methodName, value);
        }
    }
}

public class Component : Object
{
    internal bool _awake;
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);

    public T GetComponentInParent<T>()
    {
        for (Transform t = transform; t != null; t = t.parent)
        {
            if (t.TryGetComponent(out T component)) return component;
        }
        return default;
    }
}

public class Behaviour : Component
{
    public bool enabled = true;
    internal bool _started;
}

public sealed class Coroutine
{
    internal MonoBehaviour _owner;
    internal IEnumerator _routine;
    internal float _resumeAt;
}

public class MonoBehaviour : Behaviour
{
    public Coroutine StartCoroutine(IEnumerator routine)
    {
        var coroutine = new Coroutine { _owner = this, _routine = routine };
        Engine._coroutines.Add(coroutine);
        Engine.Advance(coroutine);
        return coroutine;
    }

    public void StopCoroutine(IEnumerator routine) => Engine._coroutines.RemoveAll(c => c._routine == routine);
}

public class WaitForSecondsRealtime
{
    public float waitTime;
    public WaitForSecondsRealtime(float time) => waitTime = time;
}

public class Transform : Component, IEnumerable
{
    internal readonly List<Transform> _children = new List<Transform>();
    public Vector3 localPosition;
    public Quaternion localRotation = Quaternion.identity;

    public Transform parent { get; private set; }

    public void SetParent(Transform newParent, bool worldPositionStays)
    {
        Vector3 oldPosition = position;
        Quaternion oldRotation = rotation;
        parent?._children.Remove(this);
        parent = newParent;
        newParent?._children.Add(this);
        if (worldPositionStays)
        {
            position = oldPosition;
            rotation = oldRotation;
        }
    }

    public Vector3 position
    {
        get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
        set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
    }

    public Quaternion rotation
    {
        get => parent == null ? localRotation : parent.rotation * localRotation;
        set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
    }

    public Vector3 forward => rotation * new Vector3(0, 0, 1);
    public Vector3 right => rotation * new Vector3(1, 0, 0);

    /// <summary>
    /// Only direct children are searched by whole name; Unity also follows a path with slashes.
    /// </summary>
    public Transform Find(string n) => _children.FirstOrDefault(c => c.gameObject.name == n);
    public IEnumerator GetEnumerator() => _children.ToList().GetEnumerator();

    public void Rotate(float xAngle, float yAngle, float zAngle) => localRotation *= Quaternion.Euler(xAngle, yAngle, zAngle);

    public void Translate(Vector3 translation, Space relativeTo = Space.Self) =>
        position += relativeTo == Space.World ? translation : rotation * translation;
}

public class Rigidbody : Component
{
    public Vector3 velocity { get; set; }
    /// <summary>
    /// Gravity, drag and constraints are stored but never applied; Step only moves the body by its
    /// velocity.
    /// </summary>
    public bool useGravity { get; set; } = true;
    public float drag { get; set; }
    public RigidbodyConstraints constraints { get; set; }

    /// <summary>
    /// The mode is ignored and velocity changes at once by force times deltaTime, with no mass and
    /// no physics step, unlike Unity.
    /// </summary>
    public void AddForce(Vector3 force, ForceMode mode) => velocity += force * Time.deltaTime;
}

public class Collider : Component { }

public class Canvas : Behaviour { }

public class Animator : Behaviour
{
    readonly HashSet<string> _triggers = new HashSet<string>();
    public void SetTrigger(string name) => _triggers.Add(name);
    /// <summary>
    /// Reports true for any name ever given to SetTrigger, and triggers never reset, unlike Unity,
    /// which keeps bool and trigger parameters apart and consumes triggers.
    /// </summary>
    public bool GetBool(string name) => _triggers.Contains(name);
}

public static class Time
{
    public static float deltaTime { get; internal set; }
    public static float unscaledDeltaTime { get; internal set; }
    public static float realtimeSinceStartup { get; internal set; }
}

public static class Input
{
    static HashSet<KeyCode> _pressed = new HashSet<KeyCode>();
    static HashSet<KeyCode> _down = new HashSet<KeyCode>();

    public static bool GetKeyDown(KeyCode key) => _down.Contains(key);

    // Not Unity: the start presses a key, which is down during the next frame.
    public static void Press(KeyCode key) => _pressed.Add(key);

    internal static void NextFrame()
    {
        _down = _pressed;
        _pressed = new HashSet<KeyCode>();
    }
}

public static class Mathf
{
    /// <summary>
    /// Math.Clamp throws when min exceeds max; Unity's Mathf.Clamp does not throw.
    /// </summary>
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    public static void LogError(object message) => Console.WriteLine("Error: " + message);
    public static void LogException(Exception exception) => Console.WriteLine($"Exception: {exception.GetType().Name}: {exception.Message}");
}

public static class Resources
{
    static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

    public static Object Load(string path) => _prefabs.GetValueOrDefault(path);

    // Not Unity: hands a prefab to the table; it leaves the world, so it is never updated or found.
    public static void Add(string path, GameObject prefab)
    {
        Engine._world.RemoveAll(Engine.Tree(prefab).Contains);
        _prefabs[path] = prefab;
    }
}

/// <summary>
/// Not Unity: the engine's part that the start drives. Start empties the world and loads the
/// first scene; Step runs one frame; Quit sends OnApplicationQuit.
/// </summary>
public static class Engine
{
    internal const BindingFlags DECLARED = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    internal static readonly List<GameObject> _world = new List<GameObject>();
    internal static readonly List<Object> _destroyQueue = new List<Object>();
    internal static readonly List<Coroutine> _coroutines = new List<Coroutine>();
    static readonly Queue<(SendOrPostCallback, object)> _posted = new Queue<(SendOrPostCallback, object)>();
    static readonly FrameContext _context = new FrameContext();
    static readonly Dictionary<(Type, string), MethodInfo> _methods = new Dictionary<(Type, string), MethodInfo>();

    public static IReadOnlyList<GameObject> World => _world;

    public static void Start(string firstScene)
    {
        foreach (GameObject g in _world)
        {
            g._destroyed = true;
            g._components.ForEach(c => c._destroyed = true);
        }
        _world.Clear();
        _destroyQueue.Clear();
        _coroutines.Clear();
        _posted.Clear();
        SynchronizationContext.SetSynchronizationContext(_context);
        SceneManager.Reset();
        SceneManager.Load(firstScene);
        StartAll();
    }

    public static void Step(float deltaTime)
    {
        SynchronizationContext.SetSynchronizationContext(_context);
        Time.deltaTime = Time.unscaledDeltaTime = deltaTime;
        Time.realtimeSinceStartup += deltaTime;
        Input.NextFrame();
        AwakeAll();
        StartAll();
        foreach (Rigidbody body in Live<Rigidbody>())
            body.transform.position += body.velocity * deltaTime;
        foreach (Behaviour behaviour in Live<Behaviour>().Where(b => b._started))
        {
            if (IsLive(behaviour)) Send(behaviour, "Update");
        }
        foreach (Coroutine coroutine in _coroutines.ToArray())
        {
            // A coroutine ends here only when its owner is destroyed; Unity also stops it when the
            // owner's GameObject is deactivated.
            if (!coroutine._owner) _coroutines.Remove(coroutine);
            else if (Time.realtimeSinceStartup > coroutine._resumeAt) Advance(coroutine);
        }
        RunPosted();
        while (_destroyQueue.Count > 0)
        {
            Object target = _destroyQueue[0];
            _destroyQueue.RemoveAt(0);
            DestroyNow(target);
        }
        // A scene loaded now has started before the next input, as it has once Unity shows it.
        if (SceneManager.LoadPending()) StartAll();
    }

    static void StartAll()
    {
        foreach (Behaviour behaviour in Live<Behaviour>().Where(b => !b._started))
        {
            if (!IsLive(behaviour)) continue;
            behaviour._started = true;
            Send(behaviour, "Start");
        }
    }

    public static void Quit()
    {
        foreach (GameObject g in _world.ToArray()) g.SendMessage("OnApplicationQuit");
    }

    static T[] Live<T>() => _world.Where(g => g.activeInHierarchy).SelectMany(g => g._components).OfType<T>().ToArray();

    static bool IsLive(Behaviour b) => !b._destroyed && b.enabled && b.gameObject.activeInHierarchy;

    internal static IEnumerable<GameObject> Tree(GameObject root) =>
        root.transform._children.SelectMany(child => Tree(child.gameObject)).Prepend(root);

    internal static void AwakeAll()
    {
        foreach (GameObject root in _world.Where(g => g.transform.parent == null).ToArray()) Awake(root);
    }

    internal static void Awake(GameObject root)
    {
        if (!_world.Contains(root)) return;
        foreach (GameObject g in Tree(root).ToArray())
        {
            foreach (Component component in g._components.ToArray())
            {
                if (component._awake || !g.activeInHierarchy) continue;
                component._awake = true;
                Send(component, "Awake");
            }
        }
    }

    // Calls the named method of any visibility, passing the value where it takes one.
    internal static void Send(Component target, string methodName, object value = null)
    {
        Type targetType = target.GetType();
        if (!_methods.TryGetValue((targetType, methodName), out MethodInfo method))
        {
            for (Type type = targetType; type != null && method == null; type = type.BaseType)
                method = type.GetMethod(methodName, DECLARED);
            _methods[(targetType, methodName)] = method;
        }
        try
        {
            method?.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { value });
        }
        catch (Exception e)
        {
            Debug.LogException(e.InnerException ?? e);
        }
    }

    internal static void Advance(Coroutine coroutine)
    {
        try
        {
            if (coroutine._routine.MoveNext())
                coroutine._resumeAt = Time.realtimeSinceStartup + ((coroutine._routine.Current as WaitForSecondsRealtime)?.waitTime ?? 0);
            else
                _coroutines.Remove(coroutine);
        }
        catch (Exception e)
        {
            _coroutines.Remove(coroutine);
            Debug.LogException(e);
        }
    }

    internal static void DestroyNow(Object target)
    {
        if (!target) return;
        if (target is Component component)
        {
            Kill(component);
            component.gameObject._components.Remove(component);
            return;
        }
        var root = (GameObject)target;
        foreach (GameObject g in Tree(root).ToArray())
        {
            g._components.ForEach(Kill);
            g._destroyed = true;
            _world.Remove(g);
        }
        root.transform.SetParent(null, false);
    }

    static void Kill(Component component)
    {
        if (component._awake) Send(component, "OnDestroy");
        component._destroyed = true;
    }

    static void RunPosted()
    {
        while (_posted.Count > 0)
        {
            (SendOrPostCallback callback, object state) = _posted.Dequeue();
            try
            {
                callback(state);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    // Continuations and async void failures run inside the frame, as on Unity's main thread.
    sealed class FrameContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => _posted.Enqueue((d, state));
    }
}

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y) => (this.x, this.y) = (x, y);

    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);

    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);

    public void Normalize() => this = magnitude > 1e-5f ? this / magnitude : new Vector3();

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
    public override bool Equals(object other) => other is Vector3 v && this == v;
    public override int GetHashCode() => HashCode.Combine(x, y, z);
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

// Unity's conventions: left-handed, +Y up, +Z forward; Euler angles apply Z, then X, then Y.
public struct Quaternion
{
    public float x, y, z, w;

    public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);

    public static Quaternion identity => new Quaternion(0, 0, 0, 1);

    public static Quaternion Euler(float x, float y, float z) => Axis(0, 1, 0, y) * Axis(1, 0, 0, x) * Axis(0, 0, 1, z);

    static Quaternion Axis(float ax, float ay, float az, float degrees)
    {
        float half = degrees * MathF.PI / 360, sin = MathF.Sin(half);
        return new Quaternion(ax * sin, ay * sin, az * sin, MathF.Cos(half));
    }

    public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var axis = new Vector3(q.x, q.y, q.z);
        Vector3 twice = Cross(axis, v) * 2;
        return v + twice * q.w + Cross(axis, twice);
    }

    static Vector3 Cross(Vector3 a, Vector3 b) => new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

    // Read back from the rotation matrix in the order Euler builds it.
    public Vector3 eulerAngles => new Vector3(
        Degrees(MathF.Asin(Math.Clamp(-2 * (y * z - w * x), -1, 1))),
        Degrees(MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))),
        Degrees(MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));

    static float Degrees(float radians) => (radians * 180 / MathF.PI % 360 + 360) % 360;
}

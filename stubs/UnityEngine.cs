// Stand-in for the Unity engine: only the members that the plugin and the example host call.
// Objects, components and transforms, Unity's null for destroyed objects, messages sent by name, a
// world that is a flat floor at y = 0, and asset bundles in a plain text format of its own.
// Renderers draw nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    internal bool destroyed;
    public virtual string name { get; set; }

    static bool IsNull(Object obj) => (object)obj == null || obj.destroyed;
    public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : (object)a == b;
    public static bool operator !=(Object a, Object b) => !(a == b);
    public static implicit operator bool(Object obj) => !IsNull(obj);
    public override string ToString() => name + " (" + GetType().FullName + ")";

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
    {
        var copies = new Dictionary<Object, Object>();
        // Only a GameObject original is handled, and any other Object makes Copy fail on null,
        // whereas Unity also clones a component together with its GameObject and returns the
        // copy's component.
        var copy = Copy(original as GameObject, parent, copies);
        copy.name += "(Clone)";
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        var components = copies.Values.OfType<Component>().ToList();
        // References inside the copied hierarchy point at the copy's own objects, as in Unity.
        foreach (var component in components)
            foreach (var field in component.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (field.GetValue(component) is Object value && copies.TryGetValue(value, out var mapped))
                    field.SetValue(component, mapped);
        components.ForEach(Engine.Wake);
        return (T)(Object)copy;
    }

    static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> copies)
    {
        var copy = new GameObject(source.name) { layer = source.layer };
        copy.transform.parent = parent;
        copy.transform.localPosition = source.transform.localPosition;
        copy.transform.localRotation = source.transform.localRotation;
        copies[source] = copy;
        foreach (var component in source.components.Skip(1))
        {
            // MemberwiseClone copies fields shallowly, so arrays, lists and other values that are
            // not Objects are shared with the original, while Unity makes fresh copies of
            // serialized fields.
            var clone = (Component)component.MemberwiseClone();
            clone.gameObject = copy;
            copy.components.Add(clone);
            copies[component] = clone;
        }
        foreach (Transform child in source.transform)
            Copy(child.gameObject, copy.transform, copies);
        return copy;
    }

    /// <summary>
    /// The object and its components test as null at once, whereas Unity defers the destruction to
    /// the end of the current frame.
    /// </summary>
    public static void Destroy(Object obj)
    {
        if (obj is GameObject gameObject)
        {
            foreach (Transform child in gameObject.transform)
                Destroy(child.gameObject);
            gameObject.transform.parent = null;
            gameObject.components.ForEach(component => component.destroyed = true);
        }
        obj.destroyed = true;
    }

    /// <summary>
    /// Only a GameObject is accepted and anything else makes the cast throw; Unity also takes a
    /// component and keeps that component's GameObject.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) => ((GameObject)target).persistent = true;
}

public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    // An asset is loaded, not in a scene: its components get no messages until it is instantiated.
    internal readonly bool asset;
    internal bool persistent;
    public int layer;

    public GameObject(string name) : this(name, false) { }

    internal GameObject(string name, bool asset)
    {
        this.name = name;
        this.asset = asset;
        AddComponent<Transform>().localRotation = Quaternion.identity;
        if (!asset)
            Engine.Add(this);
    }

    public Transform transform => (Transform)components[0];
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

    public Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type, true);
        component.gameObject = this;
        components.Add(component);
        if (!asset)
            Engine.Wake(component);
        return component;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();

    public T GetComponentInChildren<T>() => gameObject.GetComponents<T>().Concat(transform.children.Select(child => child.GetComponentInChildren<T>())).FirstOrDefault(found => found != null);
}

public class Behaviour : Component
{
    internal bool started;
}

public class MonoBehaviour : Behaviour { }

public class ScriptableObject : Object { }

public class LineRenderer : Component
{
    public void SetPosition(int index, Vector3 position) { }
}

public class Transform : Component, IEnumerable
{
    internal readonly List<Transform> children = new List<Transform>();
    Transform parentTransform;
    public Vector3 localPosition;
    public Quaternion localRotation;

    public Transform parent
    {
        get => parentTransform;
        // Only the local values are kept, so the world position and rotation move with the new
        // parent, whereas Unity's parent setter keeps the world values and changes the local ones.
        set
        {
            parentTransform?.children.Remove(this);
            (parentTransform = value)?.children.Add(this);
        }
    }

    public Vector3 position
    {
        // No scale is modelled; Unity's world position also applies each parent's scale.
        get => parent ? parent.position + parent.rotation * localPosition : localPosition;
        set => localPosition = parent ? Quaternion.Inverse(parent.rotation) * (value - parent.position) : value;
    }

    public Quaternion rotation
    {
        get => parent ? parent.rotation * localRotation : localRotation;
        set => localRotation = parent ? Quaternion.Inverse(parent.rotation) * value : value;
    }

    public Vector3 forward
    {
        get => rotation * new Vector3(0, 0, 1);
        set => rotation = Quaternion.LookRotation(value);
    }

    public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
}

public record struct Vector3(float x, float y, float z)
{
    public static Vector3 zero => default;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => a + b * -1;
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public record struct Quaternion(float x, float y, float z, float w)
{
    public static Quaternion identity => new Quaternion(0, 0, 0, 1);

    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
        a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var r = q * new Quaternion(v.x, v.y, v.z, 0) * Inverse(q);
        return new Vector3(r.x, r.y, r.z);
    }

    public static Quaternion Inverse(Quaternion q) => new Quaternion(-q.x, -q.y, -q.z, q.w);

    // Degrees about y of degrees about x, as in Unity: a positive x looks down.
    public static Quaternion Euler(float x, float y)
    {
        float pitch = x * MathF.PI / 360f, yaw = y * MathF.PI / 360f;
        return new Quaternion(0, MathF.Sin(yaw), 0, MathF.Cos(yaw)) * new Quaternion(MathF.Sin(pitch), 0, 0, MathF.Cos(pitch));
    }

    public static Quaternion LookRotation(Vector3 forward)
    {
        float length = MathF.Sqrt(forward.x * forward.x + forward.y * forward.y + forward.z * forward.z);
        return Euler(-MathF.Asin(forward.y / length) * 180f / MathF.PI, MathF.Atan2(forward.x, forward.z) * 180f / MathF.PI);
    }
}

public static class Random
{
    static readonly System.Random random = new System.Random();
    /// <summary>
    /// NextDouble stays below 1, so the maximum is never returned, while Unity's float Range can
    /// return it.
    /// </summary>
    public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
}

public static class Mathf
{
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine("Log: " + message);
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
    public static void LogError(object message) => Console.WriteLine("Error: " + message);
    public static void LogException(Exception exception) => LogError(exception.GetType().Name + ": " + exception.Message);
}

public struct LayerMask
{
    public int value;
    // Unity's built-in layers; the others are named by the game.
    public static int NameToLayer(string layerName) => Array.IndexOf(new[] { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" }, layerName ?? "");
}

public enum QueryTriggerInteraction { Ignore }

public struct RaycastHit
{
    public Vector3 point;
    public Vector3 normal;
}

public static class Physics
{
    // The world is a flat floor at y = 0, on every layer.
    public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, LayerMask layerMask, QueryTriggerInteraction queryTriggerInteraction)
    {
        // distance counts multiples of direction, so maxDistance is a world length only for a unit
        // direction, whereas Unity measures along the normalized direction; the trigger setting is
        // ignored.
        float distance = -origin.y / direction.y;
        bool hit = direction.y < 0 && distance >= 0 && distance <= maxDistance;
        hitInfo = hit ? new RaycastHit { point = origin + direction * distance, normal = new Vector3(0, 1, 0) } : default;
        return hit;
    }
}

public class AssetBundle : Object
{
    readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();

    // One asset a line: path|type|component type or field=asset path|...
    public static AssetBundle LoadFromFile(string path)
    {
        if (!File.Exists(path))
            return null;
        var bundle = new AssetBundle { name = Path.GetFileName(path) };
        foreach (var parts in File.ReadLines(path).Where(line => !line.StartsWith("#")).Select(line => line.Split('|')))
        {
            var type = typeof(Object).Assembly.GetType(parts[1], true);
            var asset = type == typeof(GameObject) ? new GameObject("", true) : (Object)Activator.CreateInstance(type);
            asset.name = Path.GetFileNameWithoutExtension(parts[0]);
            foreach (var field in parts.Skip(2).Select(part => part.Split('=')))
                if (field.Length == 2)
                    type.GetField(field[0]).SetValue(asset, bundle.assets[field[1]]);
                else
                    ((GameObject)asset).AddComponent(typeof(Object).Assembly.GetType(field[0], true));
            bundle.assets[parts[0].ToLowerInvariant()] = asset;
        }
        return bundle;
    }

    public string[] GetAllAssetNames() => assets.Keys.ToArray();
    public T LoadAsset<T>(string name) where T : Object => assets.GetValueOrDefault(name.ToLowerInvariant()) as T;
}

// The player loop, which the host drives: it sends Unity's messages by name, so Harmony's patches on
// them run.
public static class Engine
{
    static readonly List<GameObject> sceneObjects = new List<GameObject>();
    static readonly List<Behaviour> behaviours = new List<Behaviour>();
    public static readonly List<GameObject> appeared = new List<GameObject>();

    internal static void Add(GameObject gameObject)
    {
        sceneObjects.Add(gameObject);
        appeared.Add(gameObject);
    }

    internal static void Wake(Component component)
    {
        if (component is not Behaviour behaviour)
            return;
        behaviour.started = false;
        behaviours.Add(behaviour);
        Send(behaviour, "Awake");
    }

    static void Send(Behaviour behaviour, string message)
    {
        try
        {
            behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(behaviour, null);
        }
        catch (TargetInvocationException e)
        {
            Debug.LogException(e.InnerException);
        }
    }

    public static void Frame()
    {
        foreach (var behaviour in behaviours.ToArray().Where(behaviour => behaviour))
        {
            if (!behaviour.started)
                Send(behaviour, "Start");
            behaviour.started = true;
            // Each behaviour gets one FixedUpdate just before its own Update in every frame,
            // whereas Unity runs fixed steps on their own clock, zero or more per frame, before
            // the frame's Updates.
            Send(behaviour, "FixedUpdate");
            Send(behaviour, "Update");
        }
        behaviours.RemoveAll(behaviour => !behaviour);
    }

    public static void UnloadScene()
    {
        foreach (var gameObject in sceneObjects.Where(gameObject => !gameObject.persistent && gameObject.transform.parent == null).ToArray())
            Object.Destroy(gameObject);
        sceneObjects.RemoveAll(gameObject => !gameObject);
    }
}

// Stand-in for the Unity engine, not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public class Object
{
    static readonly Dictionary<int, Object> registry = new();
    static int lastId;
    int instanceId;
    public string name;

    public Object() => Register();

    void Register() => registry[instanceId = ++lastId] = this;

    public int GetInstanceID() => instanceId;

    public static Object FindObjectFromInstanceID(int instanceId) => registry.GetValueOrDefault(instanceId);

    public static bool DoesObjectWithInstanceIDExist(int instanceId) => registry.ContainsKey(instanceId);

    /// <summary>
    /// Removal happens at once, while Unity defers Destroy to the end of the frame. The object also
    /// stays usable here and does not compare equal to null as in Unity.
    /// </summary>
    public static void Destroy(Object obj)
    {
        registry.Remove(obj.instanceId);
        (obj as GameObject)?.components.ForEach(Destroy);
    }

    T Clone<T>() where T : Object
    {
        var clone = (T)MemberwiseClone();
        clone.Register();
        return clone;
    }

    public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
    {
        var source = original as GameObject ?? (original as Component).gameObject;
        var copy = source.Clone<GameObject>();
        copy.components = source.components.ConvertAll(c => c.Clone<Component>());
        copy.components.ForEach(c => c.gameObject = copy);
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        return (T)(original == source ? copy : (Object)copy.components[source.components.IndexOf(original as Component)]);
    }
}

public class GameObject : Object
{
    internal List<Component> components = [];

    public GameObject(string name)
    {
        this.name = name;
        AddComponent<Transform>();
    }

    public Transform transform => (Transform)components[0];

    public T AddComponent<T>() where T : Component, new()
    {
        components.Add(new T { gameObject = this });
        return (T)components[^1];
    }

    public T[] GetComponents<T>() => components.OfType<T>().ToArray();
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
}

public class Transform : Component
{
    public Vector3 position;
    public Quaternion rotation;
}

public class Collider : Component { }

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);

    public static void LogError(object message, Object context = null) => Console.Error.WriteLine(message);
}

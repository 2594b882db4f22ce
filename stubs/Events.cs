// Stand-in for the Unity engine's events, not rebuilt.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Events;

public enum PersistentListenerMode { EventDefined, Void, Object, Int, Float, String, Bool }

public class ArgumentCache
{
    public Object unityObjectArgument;
    public int intArgument;
    public float floatArgument;
    public string stringArgument;
    public bool boolArgument;
}

public class PersistentCall
{
    public Object target;
    public string methodName;
    public PersistentListenerMode mode;
    public ArgumentCache arguments = new();
}

public class PersistentCallGroup
{
    readonly List<PersistentCall> calls = new();

    public List<PersistentCall> GetListeners() => calls;

    public PersistentCall GetListener(int index) => calls[index];
}

public abstract class UnityEventBase
{
    PersistentCallGroup m_PersistentCalls = new();

    // As the serializer would.
    public void AddPersistentCall(PersistentCall call) => m_PersistentCalls.GetListeners().Add(call);

    public MethodInfo FindMethod(PersistentCall call)
    {
        // Object mode takes the argument's runtime type, where Unity reads a stored type name.
        // EventDefined looks for a parameterless method, where Unity defers to the event.
        Type argument = call.mode switch
        {
            PersistentListenerMode.Bool => typeof(bool),
            PersistentListenerMode.Float => typeof(float),
            PersistentListenerMode.Int => typeof(int),
            PersistentListenerMode.String => typeof(string),
            PersistentListenerMode.Object => call.arguments.unityObjectArgument?.GetType() ?? typeof(Object),
            _ => null,
        };
        return call.target.GetType().GetMethod(call.methodName, argument == null ? Type.EmptyTypes : new[] { argument });
    }
}

public class UnityEvent : UnityEventBase { }

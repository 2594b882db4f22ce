/*
 * Reads the serialized persistent listeners of a UnityEvent through its non-public
 * m_PersistentCalls field. The static constructor finds that field once and compiles a getter for
 * it. Each public method uses that getter to get the call group, then lists the listeners,
 * resolves one listener's method, or reads its stored argument.
 */
using System;
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;
using UnityEngine.Events;

namespace Internals;

public static class UnityEventExtensions
{
    private static readonly FieldInfo m_persistentCallsField;

    /// <summary>
    /// Compiled once, so each read is a direct field access rather than a reflective GetValue.
    /// </summary>
    private static readonly Func<UnityEventBase, PersistentCallGroup> m_persistentCallsDelegate;

    internal static PersistentCallGroup GetPersistentCallsInternal(UnityEventBase eventBase)
    {
        return m_persistentCallsDelegate(eventBase);
    }

    public static IList GetPersistentCalls(this UnityEventBase eventBase)
    {
        return GetPersistentCallsInternal(eventBase).GetListeners();
    }

    public static MethodInfo FindMethod(this UnityEventBase eventBase, int persistentCallIndex)
    {
        // Hands the listener at that index to the event's own FindMethod overload.
        return eventBase.FindMethod(GetPersistentCallsInternal(eventBase).GetListener(persistentCallIndex));
    }

    public static object GetArgument(this UnityEventBase eventBase, int persistentCallIndex)
    {
        PersistentCall listener = GetPersistentCallsInternal(eventBase).GetListener(persistentCallIndex);
        // Only the five single-argument modes return a value; any other mode gives null, as does a
        // null stored object or string.
        return listener.mode switch
        {
            PersistentListenerMode.Bool => listener.arguments.boolArgument,
            PersistentListenerMode.Float => listener.arguments.floatArgument,
            PersistentListenerMode.Int => listener.arguments.intArgument,
            PersistentListenerMode.Object => listener.arguments.unityObjectArgument,
            PersistentListenerMode.String => listener.arguments.stringArgument,
            _ => null,
        };
    }

    private static Func<TType, TField> BuildGetter<TType, TField>(FieldInfo field)
    {
        ParameterExpression parameterExpression = Expression.Parameter(typeof(TType), "value");
        // Builds the lambda value => value.field and compiles it into a delegate.
        return Expression.Lambda<Func<TType, TField>>(Expression.Field(parameterExpression, field), parameterExpression).Compile();
    }

    static UnityEventExtensions()
    {
        // If the field is missing, GetField returns null and Expression.Field throws, so every
        // later use of this class raises TypeInitializationException.
        m_persistentCallsField = typeof(UnityEventBase).GetField("m_PersistentCalls", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        m_persistentCallsDelegate = BuildGetter<UnityEventBase, PersistentCallGroup>(m_persistentCallsField);
    }
}

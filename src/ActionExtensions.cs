using System;
using UnityEngine;

/// <summary>
/// Raising an event that may have no subscribers: with <c>logErrors</c>, a subscriber that throws is logged and the
/// others still run; without it, the exception goes to the caller.
/// </summary>
public static class ActionExtensions
{
    private static void InvokeEach(Delegate action, bool logErrors, Action<Delegate> invoke)
    {
        if (action == null)
        {
            return;
        }
        foreach (var subscriber in action.GetInvocationList())
        {
            try
            {
                invoke(subscriber);
            }
            catch (Exception e) when (logErrors)
            {
                Debug.LogException(e);
            }
        }
    }

    public static void SafeInvoke(this Action action, bool logErrors = false)
    {
        InvokeEach(action, logErrors, d => ((Action)d)());
    }

    public static void SafeInvoke<T1>(this Action<T1> action, T1 arg1, bool logErrors = false)
    {
        InvokeEach(action, logErrors, d => ((Action<T1>)d)(arg1));
    }

    public static void SafeInvoke<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2, bool logErrors = false)
    {
        InvokeEach(action, logErrors, d => ((Action<T1, T2>)d)(arg1, arg2));
    }

    public static void SafeInvoke<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3, bool logErrors = false)
    {
        InvokeEach(action, logErrors, d => ((Action<T1, T2, T3>)d)(arg1, arg2, arg3));
    }

    public static void SafeInvoke<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4, bool logErrors = false)
    {
        InvokeEach(action, logErrors, d => ((Action<T1, T2, T3, T4>)d)(arg1, arg2, arg3, arg4));
    }
}

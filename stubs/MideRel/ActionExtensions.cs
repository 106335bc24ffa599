// Stand-in for the maker's null-safe event helper (global ActionExtensions), written from this project's
// callers: SafeInvoke does nothing on a null delegate; with catchExceptions set, a throwing handler is
// logged and the remaining handlers still run.
using System;
using UnityEngine;

public static class ActionExtensions
{
    public static void SafeInvoke(this Action action, bool catchExceptions = false)
    {
        Invoke(action, catchExceptions, handler => ((Action)handler)());
    }

    public static void SafeInvoke<T>(this Action<T> action, T instigator, bool catchExceptions = false)
    {
        Invoke(action, catchExceptions, handler => ((Action<T>)handler)(instigator));
    }

    public static void SafeInvoke<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2, bool catchExceptions = false)
    {
        Invoke(action, catchExceptions, handler => ((Action<T1, T2>)handler)(arg1, arg2));
    }

    public static void SafeInvoke<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3, bool catchExceptions = false)
    {
        Invoke(action, catchExceptions, handler => ((Action<T1, T2, T3>)handler)(arg1, arg2, arg3));
    }

    private static void Invoke(Delegate action, bool catchExceptions, Action<Delegate> call)
    {
        if (action == null)
        {
            return;
        }
        if (!catchExceptions)
        {
            call(action);
            return;
        }
        foreach (var handler in action.GetInvocationList())
        {
            try
            {
                call(handler);
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
        }
    }
}

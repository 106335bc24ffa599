// Stand-in for the engine's player loop, written from this project's callers.
//
// PlayerLoop.RunFrame(deltaTime) is THE call that advances the game by one frame of deltaTime seconds:
// the host example and the tests drive everything through it. One frame runs, in this order:
//   1. Time moves (Time.time, deltaTime, frameCount, ...; deltaTime is scaled by Time.timeScale);
//   2. Start on behaviours that are enabled and have not started yet; then pending scene loads finish
//      (SceneManager): as in the engine, a loaded scene's objects get Awake/OnEnable now and Start next frame,
//      after the code waiting on the load has run;
//   3. as many fixed steps as fit the elapsed time: FixedUpdate, physics contacts, WaitForFixedUpdate;
//   4. Update, then due Invoke/InvokeRepeating calls, then coroutines waiting for null, WaitForSeconds,
//      other coroutines and AsyncOperations;
//   5. animators with a controller step (state machine behaviours, animation events; see Animator), then the
//      network's messages are read and changed SyncVars sent (NetworkPump);
//   6. LateUpdate, then coroutines waiting for WaitForEndOfFrame;
//   7. Destroy calls that are due are applied (objects compare == null from then on).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class PlayerLoop
    {
        internal enum Phase { Fixed, Update, EndOfFrame }

        internal sealed class Invocation
        {
            internal readonly MonoBehaviour Target;
            internal readonly string Method;
            internal readonly float Repeat;
            internal float DueAt;

            internal Invocation(MonoBehaviour target, string method, float delay, float repeat)
            {
                Target = target;
                Method = method;
                Repeat = repeat;
                DueAt = Time.time + delay;
            }
        }

        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Invocation> Invokes = new List<Invocation>();
        private static readonly List<KeyValuePair<Object, float>> Destroys = new List<KeyValuePair<Object, float>>();
        internal static int FixedStep;

        /// <summary>Advances the game by one frame of <paramref name="deltaTime"/> seconds (see the top of this file).</summary>
        public static void RunFrame(float deltaTime)
        {
            Time.Advance(deltaTime);

            foreach (MonoBehaviour b in Snapshot())
                if (!b.Started && b.isActiveAndEnabled)
                {
                    b.Started = true;
                    Messages.Call(b, "Start");
                }
            SceneManagement.SceneManager.FinishPendingLoads();

            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.BeginFixedStep();
                FixedStep++;
                CallAll("FixedUpdate");
                Physics.Step(Time.fixedDeltaTime);
                ResumeCoroutines(Phase.Fixed);
                Time.EndFixedStep();
            }

            CallAll("Update");
            foreach (Invocation i in Invokes.ToArray())
            {
                if (i.DueAt > Time.time || !Invokes.Contains(i)) continue;
                if (i.Repeat >= 0f) i.DueAt += Mathf.Max(i.Repeat, 0.0001f);
                else Invokes.Remove(i);
                if (!i.Target.IsDestroyed) Messages.Call(i.Target, i.Method);
            }
            ResumeCoroutines(Phase.Update);
            foreach (Animator a in Animator.Running.ToArray())
                if (a.isActiveAndEnabled) a.Step(Time.deltaTime);
            Networking.NetworkPump.Pump();
            CallAll("LateUpdate");
            ResumeCoroutines(Phase.EndOfFrame);

            foreach (KeyValuePair<Object, float> d in Destroys.ToArray())
                if (d.Value <= Time.time)
                {
                    Destroys.Remove(d);
                    d.Key.DestroyNow();
                }
        }

        /// <summary>Set by Application.Quit(): the program's loop ends once it is set.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>Sends OnApplicationPause(<paramref name="paused"/>) to every active behaviour, as the engine does when the
        /// player leaves or returns to the application.</summary>
        public static void SendApplicationPause(bool paused) => SendAll("OnApplicationPause", paused);

        /// <summary>Sends OnApplicationQuit to every active behaviour, as the engine does before the application ends.</summary>
        public static void SendApplicationQuit() => SendAll("OnApplicationQuit", null);

        private static void SendAll(string message, object argument)
        {
            foreach (MonoBehaviour b in Snapshot())
                if (b.isActiveAndEnabled) Messages.Send(b, message, argument);
        }

        internal static void ScheduleDestroy(Object obj, float delay) => Destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));

        private static MonoBehaviour[] Snapshot() => Behaviours.ToArray();

        private static void CallAll(string message)
        {
            foreach (MonoBehaviour b in Snapshot())
                if (b.Started && b.isActiveAndEnabled) Messages.Call(b, message);
        }

        private static void ResumeCoroutines(Phase phase)
        {
            foreach (MonoBehaviour b in Snapshot())
                foreach (Coroutine c in b.Routines.ToArray())
                    if (!c.Done && c.Ready(phase)) c.Step();
        }
    }

    /// <summary>Finds and calls the engine messages (Awake, Update, OnTriggerEnter, ...) that a script declares, by reflection.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<(Type, string, bool), MethodInfo> Cache = new Dictionary<(Type, string, bool), MethodInfo>();

        private static MethodInfo Find(Type type, string name, bool withArgument)
        {
            if (Cache.TryGetValue((type, name, withArgument), out MethodInfo found)) return found;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == (withArgument ? 1 : 0));
                if (found != null) break;
            }
            return Cache[(type, name, withArgument)] = found;
        }

        /// <summary>Calls the message if the object declares it; a coroutine message (IEnumerator Start) starts as a coroutine.</summary>
        internal static void Call(object target, string name) => Send(target, name, null);

        internal static bool Send(object target, string name, object argument)
        {
            MethodInfo m = argument == null ? Find(target.GetType(), name, false) ?? Find(target.GetType(), name, true)
                : Find(target.GetType(), name, true) ?? Find(target.GetType(), name, false);
            if (m == null) return false;
            try
            {
                object result = m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { argument });
                if (result is System.Collections.IEnumerator routine && target is MonoBehaviour b) b.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            return true;
        }
    }
}

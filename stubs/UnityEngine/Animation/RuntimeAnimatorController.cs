// Stand-in for the engine's animator controller asset, written from this project's callers (the scripts'
// Animators and the host that builds their controllers in code): states holding StateMachineBehaviours,
// transitions taken on trigger names and/or after a time in the state, and animation events at a time after
// a state is entered. Each Animator that runs it makes its own copies of the behaviours (see Animator).
using System.Collections.Generic;

namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        internal sealed class State
        {
            internal string Name;
            internal StateMachineBehaviour[] Behaviours;
        }

        internal sealed class Transition
        {
            internal string From;
            internal int? Trigger;
            internal string To;
            internal float ExitTime;
        }

        internal sealed class Event
        {
            internal string State;
            internal float Time;
            internal string Function;
            internal object Argument;
        }

        internal readonly List<State> States = new List<State>();
        internal readonly List<Transition> Transitions = new List<Transition>();
        internal readonly List<Event> Events = new List<Event>();

        /// <summary>Adds a state running <paramref name="behaviours"/>; the first state added is the entry state.</summary>
        public void AddState(string name, params StateMachineBehaviour[] behaviours)
        {
            States.Add(new State { Name = name, Behaviours = behaviours });
        }

        /// <summary>Moves from state <paramref name="from"/> (null: from any state) to <paramref name="to"/> when the
        /// trigger is set (or the integer parameter of that name is not 0); the trigger stays set until a transition
        /// consumes it or it is reset (an integer is consumed the same way). With an
        /// <paramref name="exitTime"/>, not before that many seconds in the state (the state's clip played out); a
        /// transition with an exit time may have no trigger (null).</summary>
        public void AddTransition(string from, string trigger, string to, float exitTime = -1f)
        {
            Transitions.Add(new Transition
            {
                From = from, Trigger = trigger == null ? (int?)null : Animator.StringToHash(trigger), To = to, ExitTime = exitTime
            });
        }

        /// <summary>An animation event: <paramref name="time"/> seconds after <paramref name="state"/> is entered, the
        /// Animator's game object gets SendMessage(<paramref name="function"/>).</summary>
        public void AddEvent(string state, float time, string function) => AddEvent(state, time, function, null);

        /// <summary>An animation event whose function takes <paramref name="argument"/> (a string, int or float).</summary>
        public void AddEvent(string state, float time, string function, object argument)
        {
            Events.Add(new Event { State = state, Time = time, Function = function, Argument = argument });
        }
    }
}

/*
 * Keeps states keyed by a behavior value, plus a global state, for one agent. Registering a state
 * or setting the global state gives that state a back-reference to this machine, through which it
 * reaches Agent. Update ticks the global state before the current one, skipping either when null.
 */
using Assets.Scripts.Utils.FSM;
using System;
using System.Collections.Generic;
using UnityEngine;

public class StateMachine<TAgent, TBehavior> where TAgent : MonoBehaviour
{
    /// <summary>
    /// The state that will always be updated.
    /// </summary>
    private State<TAgent, TBehavior> _globalState;

    /// <summary>
    /// The state that is active.
    /// </summary>
    private State<TAgent, TBehavior> _currentState;

    /// <summary>
    /// Keeps track of all states.
    /// </summary>
    private readonly Dictionary<TBehavior, State<TAgent, TBehavior>> _stateMapping = new Dictionary<TBehavior, State<TAgent, TBehavior>>();

    public StateMachine(TAgent agent)
    {
        Agent = agent;
    }

    public TBehavior CurrentStateType { get; private set; }
    public TAgent Agent { get; private set; }

    #region State Control

    public void RegisterState(TBehavior behavior, State<TAgent, TBehavior> state)
    {
        // Each behavior maps to one state; a duplicate key throws rather than replacing the
        // earlier state.
        if (_stateMapping.ContainsKey(behavior))
        {
            throw new Exception(string.Format("Behavior '{0}' already mapped.", behavior));
        }

        _stateMapping.Add(behavior, state);
        state.SetOwningStateMachine(this);
    }

    public void SetGlobalState(State<TAgent, TBehavior> newState)
    {
        if (newState == null)
        {
            return;
        }

        // The owner is set before ChangeState so Enter can already use Agent.
        newState.SetOwningStateMachine(this);
        ChangeState(ref _globalState, newState);
    }

    /// <summary>
    /// Writes through the ref into the field passed in. Exit runs on the old state before the field
    /// changes, and Enter runs after, when the field already holds the new state.
    /// </summary>
    private void ChangeState(ref State<TAgent, TBehavior> currentState, State<TAgent, TBehavior> newState)
    {
        if (currentState != null)
        {
            currentState.Exit();
        }

        currentState = newState;

        if (currentState != null)
        {
            currentState.Enter();
        }
    }

    #endregion

    private State<TAgent, TBehavior> FindStateByBehavior(TBehavior behavior)
    {
        State<TAgent, TBehavior> state;
        return !_stateMapping.TryGetValue(behavior, out state) ? null : state;
    }

    public void Update()
    {
        if (_globalState != null)
        {
            _globalState.Update();
        }

        if (_currentState != null)
        {
            _currentState.Update();
        }
    }
}

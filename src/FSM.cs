/*
 * Keeps named states, each with a table of predicates leading to other states, plus any-state
 * predicates checked from every state. Each Execute call picks the next state, raises OnTransition
 * on a change, then runs the current state's action once. The predicates run under a seeded Random
 * whose seed changes only on transitions, so random choices in them repeat frame to frame until
 * the state changes.
 */
using System.Collections.Generic;
using UnityEngine;

using System;

public class FSM
{
    public delegate void OnTranstionHandler(string from, string to);
    public event OnTranstionHandler OnTransition;

    private State currentState = null;

    private Dictionary<string, State> states = new Dictionary<string, State>();
    /// <summary>
    /// Keyed by target state; a second predicate for the same target replaces the first.
    /// </summary>
    private Dictionary<State, Func<bool>> anyTransitions = new Dictionary<State, Func<bool>>();

    /// <summary>
    /// Returns null for an unknown name.
    /// </summary>
    public State this[string name]
    {
        get
        {
            State s = null;
            states.TryGetValue(name, out s);
            return s;
        }
    }

    /// <summary>
    /// Stays fixed while the state is unchanged and is re-rolled, within 0 to 1117, on each
    /// transition.
    /// </summary>
    private int randomSeed = 0;

    public void AddState(State state)
    {
        // Duplicate names are ignored and the first state kept; the first state added becomes
        // current.
        if (!states.ContainsKey(state.Name))
        {
            states.Add(state.Name, state);
            if (currentState == null)
                currentState = state;
        }
    }

    public void AddInitialState(State state)
    {
        if (!states.ContainsKey(state.Name))
            states.Add(state.Name, state);

        // Becomes current even when other states were added first.
        currentState = state;
    }

    public void AddTransition(string from, string to, Func<bool> func)
    {
        // Both names must be registered: an unknown from gives null from the indexer, an unknown
        // to gives a null key, and either throws.
        this[from].AddTransition(this[to], func);
    }

    public void AddAnyTransition(string to, Func<bool> func)
    {
        // Throws KeyNotFoundException if the target is not registered.
        State s = states[to];
        if (anyTransitions.ContainsKey(s))
        {
            anyTransitions[s] = func;
        }
        else
        {
            anyTransitions.Add(s, func);
        }
    }

    public string GetCurrentStateName()
    {
        // Throws if no state was ever added.
        return currentState.Name;
    }

    public void Execute()
    {
        // The caller's Random state is saved and restored, so the seed affects only the
        // predicates, not the action run below.
        UnityEngine.Random.State previousState = UnityEngine.Random.state;
        UnityEngine.Random.InitState(randomSeed);

        State next = currentState.GetNextState();
        // All any-transitions are checked after the state's own exit and override it; if several
        // hold, the last one enumerated wins.
        foreach (var c in anyTransitions)
        {
            if (c.Value())
                next = c.Key;
        }

        UnityEngine.Random.state = previousState;

        if (next != currentState)
        {
            if (OnTransition != null)
                OnTransition(currentState.Name, next.Name);

            randomSeed = DateTime.Now.Millisecond + DateTime.Now.Second + DateTime.Now.Minute;
        }
        currentState = next;

        // The action runs on every call, including the frame a state is entered.
        currentState.Execute();
    }

    #region INNER STATE CLASS

    public class State
    {
        public State(string name, Action action)
        {
            this.Name = name;
            this.Action = action;

            Transitions = new Dictionary<State, Func<bool>>();
        }

        public string Name { get; private set; }
        public Dictionary<State, Func<bool>> Transitions { get; private set; }

        public Action Action { get; private set; }

        public void AddTransition(State other, Func<bool> func)
        {
            if (Transitions.ContainsKey(other))
            {
                Transitions[other] = func;
            }
            else
            {
                Transitions.Add(other, func);
            }
        }

        /// <summary>
        /// Returns the target of the first predicate that holds in dictionary order, or the state
        /// itself; staying put raises no OnTransition.
        /// </summary>
        public State GetNextState()
        {
            foreach (KeyValuePair<State, Func<bool>> c in Transitions)
            {
                if (c.Value())
                    return c.Key;
            }

            return this;
        }

        public void Execute()
        {
            Action();
        }
    }

    #endregion
}

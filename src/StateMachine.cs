/*
 * Holds one instance per state type and switches between them, calling Exit on the old state and
 * Enter on the new one. It forwards Update to whichever state is current.
 */
using System;
using System.Collections.Generic;

public class StateMachine
{
    private Dictionary<Type, IState> _states = new Dictionary<Type, IState>();
    private IState currentState;

    public void AddState(IState state)
    {
        // States are keyed by runtime type, so adding a second state of the same type throws. Init
        // runs at once, before any Enter.
        _states.Add(state.GetType(), state);
        state.Init();
    }

    public IState GetCurrentState()
    {
        return currentState;
    }

    public StateMachine SetState<T>() where T : IState
    {
        var type = typeof(T);
        // Requesting the current type does nothing, and an unregistered type is ignored, leaving
        // the current state in place.
        if (currentState != null && currentState.GetType() == type)
            return this;
        if (_states.TryGetValue(type, out var newState))
        {
            currentState?.Exit();
            currentState = newState;
            currentState.Enter();
        }
        return this;
    }

    public void Update()
    {
        if (currentState != null)
        {
            currentState.Update();
        }
    }
}

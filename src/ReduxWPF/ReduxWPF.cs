/*
 * Declares Reducer, a delegate that takes existing state and an action.
 */
using System;
using System.Dynamic;

namespace ReduxWPF
{
    public delegate void Reducer(State existingState, Action action);
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;


namespace ReduxWPF
{
    /// <summary>
    /// Redux, a static object controlling all states and reducers.
    /// </summary>
    public static class Redux
    {
        /// <summary>
        /// Gets the combined state associated to this redux object
        /// </summary>
        public static CombinedState CombinedState { get; private set; }
        
        /// <summary>
        /// Gets the combined state (short form) - use to access the state
        /// </summary>
        public static CombinedState S { get { return CombinedState; } }

        /// <summary>
        /// Initializes the state object and all the sub states.
        /// </summary>
        public static void CombineReducers( Dictionary<string, Reducer> reducers ) {
            // combining reducers creates a new state object and initializes all the sub-states
            CombinedState = new CombinedState( );
            // Calling this again replaces every State, dropping all updaters added so far.
            foreach ( string name in reducers.Keys ) {
                CombinedState[ name ] = new State( );
                CombinedState[ name ].Reducer = reducers[ name ];
            }
        }

        /// <summary>
        /// Dispatches the action and calls the reducers, calls the updaters when the state changes.
        /// </summary>
        /// <param name="action"></param>
        public static void Dispatch( Action action ) {
            // go through each state
            foreach (var state in CombinedState.states.Values)
            {
                // store the current state in a variable and call the reducer
                State previousState = new State( state );
                // The reducer mutates the live state in place; the copy taken just before is the
                // only record of the old values.
                state.Reducer( state, action );
                // see what changed
                string[] diff = previousState.Diff( state );
                // Updaters are looked up per state, so an updater only sees changes to the state
                // it was added to.
                foreach (var updater in state.Updaters)
                {
                    // check that the state actually changed and this updater listens to it
                    if ( diff.Intersect( updater.RespondTo ).Any( ) ) {
                        // Invoke blocks the calling thread until the handler has run on the UI
                        // thread, so dispatching from a worker waits on the UI.
                        Application.Current.Dispatcher.Invoke(updater.Handler, state);
                    }
                }
            }
        }

        public static void AddUpdater( string stateName, Updater updater ) {
            // Throws if stateName was not registered through CombineReducers.
            CombinedState.states[stateName].Updaters.Add(updater);
        }

        /// <summary>
        /// Semantical sugar
        /// </summary>
        public static void Start() {
            // Gives every reducer a first pass so that initial values exist and updaters fire
            // once.
            Dispatch( Action.Initialize );
        }


    }
}

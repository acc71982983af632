using System.Collections.Generic;

namespace ReduxWPF
{
    /// <summary>
    /// CombinedState class:
    ///     1) combines State objects into one unified dictionary
    ///     2) Each item is named with it's archetype
    /// </summary>
    public class CombinedState
    {
        /// <summary>
        /// Dictionary that maps the name of the state to the state object itself
        /// </summary>
        public Dictionary<string, State> states;
         
        /// <summary>
        /// Getting and setting a state in the combined state by name
        /// </summary>
        /// <param name="var">Name of the state to get or set</param>
        public State this[ string var ] {
            // An unknown state name returns null; callers indexing into it will then throw.
            get { return states.ContainsKey( var ) ? states[ var ] : null; }
            set { states[ var ] = value; }
        }

        /// <summary>
        /// Initializing dem lists!
        /// </summary>
        public CombinedState( ) { 
            // Empty until Redux.CombineReducers fills it with one State per reducer.
            states = new Dictionary<string, State>( );
        }
    }
}

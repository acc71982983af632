using System;
using System.Collections.Generic;
using System.Linq;

namespace ReduxWPF
{
    /// <summary>
    /// Represents a State object to hold a variable number of state variables
    /// </summary>
    public class State
    {
        /// <summary>
        /// Holds all the state variables in a dictionary:
        ///     1) Keys are what you access the state variables with
        ///     2) Items are the state variables themselves (of type object a.k.a anything you want)
        /// </summary>
        private Dictionary<string, object> state;
        
        /// <summary>
        /// Holds the updaters:
        ///     When an action is dispatched and the reducer is executed, and the state variables THAT THE UPDATER RESPONDS TO change
        ///     it executes the handler
        /// </summary>
        public List<Updater> Updaters;
        
        /// <summary>
        /// Represents the associated reducer with that state object
        /// </summary>
        public Reducer Reducer { get; set; }
        
        /// <summary>
        /// Getting or setting a specific property to the State variable
        /// </summary>
        /// <param name="var">The name of the variable the property belongs to:
        /// Example: 
        /// State state = new State();
        /// state["myNumber"] = 4    - now this state variable holds a variable named "myNumber" with the value of 4
        /// state["myNumber"]        - will return 4
        /// </param>
        public object this[ string var ] {
            // A missing key reads as null rather than throwing, so an unset variable and one set
            // to null look the same to callers.
            get { return state.ContainsKey( var ) ? state[ var ] : null; }
            set { state[ var ] = value; }
        }

        /// <summary>
        /// Basic constructor of the state object. Initializes the lists.
        /// </summary>
        public State( ) {
            state = new Dictionary<string, object>( );
            Updaters = new List<Updater>( );
        }

        /// <summary>
        /// Copy-style constructor
        /// </summary>
        /// <param name="clone">Object to clone</param>
        public State( State clone ) {
            // The dictionary is copied shallowly: values are shared, so a reducer that mutates an
            // object in place will not show up in Diff.
            this.state = new Dictionary<string, object>( clone.state );
            this.Updaters = new List<Updater>( clone.Updaters );
            this.Reducer = clone.Reducer;
        }

        /// <summary>
        /// Returns an array of all the variables that have changed between the state and the StateB parameter
        /// </summary>
        /// <param name="b">State to check diff with</param>
        /// <returns></returns>
        public string[] Diff( State b ) {
            // Compares with reference equality on object, so boxed numbers with equal values still
            // count as changed. Only keys present in b are checked, so a removed key is never
            // reported.
            return b.state.Keys.Where( key => !( b[ key ] == this[ key ] ) ).ToArray( );
        } 
        
    }
}

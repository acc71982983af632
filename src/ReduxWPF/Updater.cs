using System;

namespace ReduxWPF
{
    /// <summary>
    /// An updater object. Used with the state variable
    /// </summary>
    public class Updater
    {
        /// <summary>
        /// List of all variable names the updater responds to (when the state changes between dispatch and dispatch,
        /// if the updater responds to the variable, this updater will get called)
        /// </summary>
        public string[] RespondTo;
        
        /// <summary>
        /// Function that gets called when and updater is triggered by a dispatch and the state variables (that this updater responds to) have changed
        /// </summary>
        public Action<State> Handler;

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="handler">The handler function</param>
        /// <param name="respondto">Array of variable names the updater responds to</param>
        public Updater( Action<State> handler, params string[] respondto ) {
            // With no names given, RespondTo is an empty array and the updater can never fire.
            RespondTo = respondto;
            Handler = handler;
        }
    }
}

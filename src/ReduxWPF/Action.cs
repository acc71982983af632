/*
 * Pairs an action type string with an untyped payload for Redux.Dispatch; Initialize is the shared
 * action that Redux.Start dispatches.
 */
using System;

namespace ReduxWPF
{
    public class Action
    {
        public string Type { get; private set; }
        public object Payload { get; private set; }

        public Action( string type, object payload ) {
            Type = type;
            Payload = payload;
        }

        public static Action Initialize = new Action("INITIALIZE", null);
    }
}

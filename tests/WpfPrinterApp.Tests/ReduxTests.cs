using System.Collections.Generic;
using ReduxWPF;
using Xunit;

namespace WpfPrinterApp.Tests
{
    // The store is one static object, so the tests that set it up run one at a time.
    [Collection("Redux")]
    public class ReduxTests
    {
        [Fact]
        public void DiffNamesExactlyTheKeysWhoseValueChanged()
        {
            var state = new State();
            state["screen"] = "LoadingScreen";
            state["connected"] = false;
            state["comport"] = "";

            // Dispatch keeps a copy of the state before the reducer runs and diffs it with the result.
            var before = new State(state);
            state["screen"] = "MainScreen";
            state["connected"] = true;

            Assert.Equal(new[] { "screen", "connected" }, before.Diff(state));
            Assert.Empty(new State(state).Diff(state));
        }

        [Fact]
        public void EachReducerGetsAStateHoldingItsOwnUpdaters()
        {
            Reducer screens = (state, action) => { };
            Reducer printer = (state, action) => { };
            Redux.CombineReducers(new Dictionary<string, Reducer> {
                { "screens", screens },
                { "printer", printer },
            });
            var updater = new Updater(state => { }, "status");

            Redux.AddUpdater("printer", updater);

            Assert.Same(screens, Redux.S["screens"].Reducer);
            Assert.Same(printer, Redux.S["printer"].Reducer);
            Assert.Equal(new[] { updater }, Redux.S["printer"].Updaters);
            Assert.Empty(Redux.S["screens"].Updaters);
        }
    }
}

/*
 * Checks that AsyncManager.Execute runs one action at a time: while one runs, it returns false and
 * drops any other.
 */
using System.Threading;
using AsyncTools;
using Xunit;

namespace WpfPrinterApp.Tests
{
    public class AsyncToolsTests
    {
        [Fact]
        public void AnActionIsDiscardedWhileAnotherRuns()
        {
            var release = new ManualResetEventSlim();
            var secondRan = false;

            Assert.True(AsyncManager.Execute(() => release.Wait()));
            Assert.False(AsyncManager.Execute(() => secondRan = true));

            release.Set();
            // Retries Execute for up to five seconds until the released action ends and a new one
            // is accepted.
            Assert.True(SpinWait.SpinUntil(() => AsyncManager.Execute(() => { }), 5000));
            Assert.False(secondRan);
        }
    }
}

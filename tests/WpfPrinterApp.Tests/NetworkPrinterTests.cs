using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using ReduxWPF;
using Xunit;

namespace WpfPrinterApp.Tests
{
    [Collection("Redux")]
    public class NetworkPrinterTests
    {
        [Fact]
        public void PingReportsStatusAndProgressAndAnUnreachableServerIsNotFatal()
        {
            // debug.txt points the client at 127.0.0.1:8000, where this test listens.
            Directory.CreateDirectory("conf");
            File.WriteAllText("conf/debug.txt", "");
            Redux.CombineReducers(new Dictionary<string, Reducer> {
                { "network", (state, action) => { } },
                { "printer", (state, action) => { } },
            });
            Redux.S["network"]["id"] = 7;
            Redux.S["network"]["current_print_status"] = "present";
            Redux.S["printer"]["progress"] = 37.5f;

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:8000/");
            listener.Start();
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE, a culture-formatted float would read 37,5, so the expected 37.5 shows
            // that the progress is written with a dot.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try {
                NetworkPrinter.Ping();
            } finally {
                CultureInfo.CurrentCulture = culture;
            }
            // Blocks until Ping's request arrives, which works only because the listener was
            // started before Ping.
            var context = listener.GetContext();
            // The stored status "present" is expected to go out as Printing.
            Assert.Equal("/p/syncdata/?status=Printing&progress=37.5", context.Request.RawUrl);
            context.Response.Close();
            listener.Stop();

            // Nothing listens now; the failed report must not end the program.
            NetworkPrinter.GcodeFinished();
        }
    }
}

/*
 * Checks the G-code helpers. The tests cover parsing the printer's temperature reply into current
 * and target values for extruder and bed, choosing which lines count as commands, and streaming a
 * file line by line. They also check that sending a command to a serial port that was never opened
 * returns.
 */
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using PrinterInterface;
using Xunit;

namespace WpfPrinterApp.Tests
{
    public class PrinterInterfaceTests
    {
        [Fact]
        public void TemperatureReplyGivesTheFourValues()
        {
            // In each T: and B: pair, the number before the slash is the current temperature and
            // the one after it is the target.
            var result = GcodeParser.ProcessTemperatureResponse("ok T:201.3 /210.0 B:59.8 /60.0 @:0 B@:0");

            Assert.True(result.IsTemperatureLine);
            Assert.Equal(201.3f, result.EventArgs.ExtruderTemperature);
            Assert.Equal(210f, result.EventArgs.ExtruderTemperatureTarget);
            Assert.Equal(59.8f, result.EventArgs.BedTemperature);
            Assert.Equal(60f, result.EventArgs.BedTemperatureTarget);

            // A bare ok holds no temperatures, so it yields no event arguments.
            var ok = GcodeParser.ProcessTemperatureResponse("ok");
            Assert.False(ok.IsTemperatureLine);
            Assert.Null(ok.EventArgs);

            // The printer sends dot decimals whatever the machine's culture.
            var culture = CultureInfo.CurrentCulture;
            // de-DE takes the comma as its decimal mark, so a culture-bound parse would not give
            // 201.3.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try {
                Assert.Equal(201.3f, GcodeParser.ProcessTemperatureResponse("T:201.3 /210.0 B:59.8 /60.0").EventArgs.ExtruderTemperature);
            } finally {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void CommandToAPortThatIsNotOpenReturns()
        {
            var sp = new SerialPrinterInterface("COM_TEST");

            // The five-second wait fails the test if SendCommand blocks instead of returning.
            Assert.True(Task.Run(() => sp.SendCommand("M105")).Wait(5000));
        }

        [Fact]
        public void FilePrintableStreamsEveryLineInOrderThenNull()
        {
            var path = Path.GetTempFileName();
            // The comment line and the empty line are counted and returned too: four lines go in
            // and four come out.
            File.WriteAllLines(path, new[] { "; start", "G28", "", "m104 S200" });
            var file = new FilePrintable(path);

            Assert.Equal(4, file.TotalLineCount());
            Assert.Equal("; start", file.GetNextLine());
            Assert.Equal("G28", file.GetNextLine());
            Assert.Equal("", file.GetNextLine());
            Assert.Equal("m104 S200", file.GetNextLine());
            // Once the lines run out, GetNextLine gives null.
            Assert.Null(file.GetNextLine());
            file.Dispose();
            File.Delete(path);
        }

        [Fact]
        public void OnlyGAndMCommandsAreSentAndOnlyM109WaitsForHeat()
        {
            Assert.True(GcodeParser.IsActionLine("G1 X10 F3000"));
            Assert.True(GcodeParser.IsActionLine("M104 S200"));
            // Lowercase g and m count as commands.
            Assert.True(GcodeParser.IsActionLine("g28"));
            Assert.True(GcodeParser.IsActionLine("m105"));
            Assert.False(GcodeParser.IsActionLine("; layer 1"));
            Assert.False(GcodeParser.IsActionLine(""));

            Assert.True(GcodeParser.IsTemperatureCommand("M109 S210"));
            // M104 only sets the target, so it is not treated as a command that waits for heat.
            Assert.False(GcodeParser.IsTemperatureCommand("M104 S210"));
        }
    }
}

using System.IO;
using PrinterInterface;
using Xunit;

namespace WpfPrinterApp.Tests
{
    public class PrinterInterfaceTests
    {
        [Fact]
        public void TemperatureReplyGivesTheFourValues()
        {
            var result = GcodeParser.ProcessTemperatureResponse("ok T:201.3 /210.0 B:59.8 /60.0 @:0 B@:0");

            Assert.True(result.IsTemperatureLine);
            Assert.Equal(201.3f, result.EventArgs.ExtruderTemperature);
            Assert.Equal(210f, result.EventArgs.ExtruderTemperatureTarget);
            Assert.Equal(59.8f, result.EventArgs.BedTemperature);
            Assert.Equal(60f, result.EventArgs.BedTemperatureTarget);

            var ok = GcodeParser.ProcessTemperatureResponse("ok");
            Assert.False(ok.IsTemperatureLine);
            Assert.Null(ok.EventArgs);
        }

        [Fact]
        public void FilePrintableStreamsEveryLineInOrderThenNull()
        {
            var path = Path.GetTempFileName();
            File.WriteAllLines(path, new[] { "; start", "G28", "", "m104 S200" });
            var file = new FilePrintable(path);

            Assert.Equal(4, file.TotalLineCount());
            Assert.Equal("; start", file.GetNextLine());
            Assert.Equal("G28", file.GetNextLine());
            Assert.Equal("", file.GetNextLine());
            Assert.Equal("m104 S200", file.GetNextLine());
            Assert.Null(file.GetNextLine());
            file.Dispose();
            File.Delete(path);
        }

        [Fact]
        public void OnlyGAndMCommandsAreSentAndOnlyM109WaitsForHeat()
        {
            Assert.True(GcodeParser.IsActionLine("G1 X10 F3000"));
            Assert.True(GcodeParser.IsActionLine("M104 S200"));
            Assert.True(GcodeParser.IsActionLine("g28"));
            Assert.True(GcodeParser.IsActionLine("m105"));
            Assert.False(GcodeParser.IsActionLine("; layer 1"));
            Assert.False(GcodeParser.IsActionLine(""));

            Assert.True(GcodeParser.IsTemperatureCommand("M109 S210"));
            Assert.False(GcodeParser.IsTemperatureCommand("M104 S210"));
        }
    }
}

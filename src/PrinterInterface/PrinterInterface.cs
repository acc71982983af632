/*
 * Declares printer status values, a source of printable lines, and delegate types for temperature
 * and motor event handlers.
 */
namespace PrinterInterface
{
    public enum PrinterStatus
    {
        /// <summary>
        /// PrinterNotFound is 0, so a default PrinterStatus value reads as no printer found.
        /// </summary>
        PrinterNotFound = 0,
        Idle = 1,
        Printing = 2,
        Pausing = 3,
        Paused = 4,
        Resume = 5,
        Stopping = 6
    }

    public interface IPrintable
    {
        string GetNextLine();
        int TotalLineCount();
        void Dispose();
    }

    public delegate void TemperatureEventHandler(object sender, TemperatureEventArgs e);
    public delegate void MotorsEventHandler(object sender, MotorsEventArgs e);
}

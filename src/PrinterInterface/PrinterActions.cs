/*
 * Names the printer action types and wraps each dispatch in a static helper, so the serial and
 * print code report events to the Redux store without building actions themselves. Requests
 * (PAUSE_PRINT, STOP_PRINT, RESUME_PRINT) are dispatched by Printer's public methods, while
 * confirmations (PRINT_PAUSED, PRINT_RESUMED, PRINT_ENDED) come from the print loop.
 */
using System;
using ReduxWPF;
using WpfPrinterApp;

namespace PrinterInterface
{
    class PrinterActions
    {
        // GENERIC
        public const string PRINTER_CONNECTED = "PRINTER_CONNECTED";
        public const string PRINTER_DISCONNECTED = "PRINTER_DISCONNECTED";
        public const string PRINTER_TEMP_UPDATE = "PRINTER_TEMP_UPDATE";
        // PRINT
        public const string PRINTING_STARTED = "PRINTING_STARTED";
        public const string PAUSE_PRINT = "PAUSE_PRINT";
        public const string PRINT_PAUSED = "PRINT_PAUSED";
        public const string RESUME_PRINT = "RESUME_PRINT";
        public const string PRINT_RESUMED = "PRINT_RESUMED";
        public const string STOP_PRINT = "STOP_PRINT";
        public const string PRINT_ENDED = "PRINT_ENDED";
        public const string RESET_PROGRESS = "RESET_PROGRESS";
        public const string PRINT_PROGRESS_UPDATE = "PRINT_PROGRESS_UPDATE";

        /// <summary>
        /// The payload is the name of the opened port.
        /// </summary>
        public static void Connected( string comport ) {
            Redux.Dispatch( new ReduxWPF.Action( PRINTER_CONNECTED, comport ) );
        }

        public static void Disconnected() {
            Redux.Dispatch( new ReduxWPF.Action( PRINTER_DISCONNECTED, null ) );
        }

        /// <summary>
        /// Called from the serial reading thread; the payload is the parsed reading.
        /// </summary>
        public static void UpdateTemperature(TemperatureEventArgs temp) {
            Redux.Dispatch( new ReduxWPF.Action( PRINTER_TEMP_UPDATE, temp ) );
        }

        public static void PausePrint( ) {
            Redux.Dispatch( new ReduxWPF.Action( PAUSE_PRINT, null ) );
        }

        public static void PrintPaused() {
            Redux.Dispatch( new ReduxWPF.Action( PRINT_PAUSED, null ) );
        }

        public static void StopPrint() {
            Redux.Dispatch( new ReduxWPF.Action( STOP_PRINT, null ) );
        }

        /// <summary>
        /// The payload is a float: PrintSync passes 100 when a run completes, and the stop path
        /// leaves 0.
        /// </summary>
        public static void PrintEnded(float percent = 0) {
            Redux.Dispatch( new ReduxWPF.Action( PRINT_ENDED, percent ) );
        }

        public static void ResumePrint() {
            Redux.Dispatch( new ReduxWPF.Action( RESUME_PRINT, null ) );
        }

        public static void PrintResumed( ) {
            Redux.Dispatch( new ReduxWPF.Action( PRINT_RESUMED, null ) );
        }

        /// <summary>
        /// Converts thousandths into a percentage payload, so 625 becomes 62.5f.
        /// </summary>
        public static void SetProgress(int millis) {
            Redux.Dispatch( new ReduxWPF.Action( PRINT_PROGRESS_UPDATE, millis / 10f ) );
        } 
    }
}

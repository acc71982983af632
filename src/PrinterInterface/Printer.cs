/*
 * Drives a print job over the serial link, with the shared Redux "printer" status as its control
 * channel. Connect starts a background thread that waits for a port, opens it and then polls
 * temperature forever. Print starts a second background thread that streams action lines one at a
 * time. Pause, Resume and Stop only dispatch actions, and the streaming loop acts on the status
 * change between lines. Progress is tracked in thousandths of the file's lines.
 */
using System;
using System.Threading;

namespace PrinterInterface
{
    sealed class Printer
    {
        /// <summary>
        /// After this many sent action lines PrintSync requests a temperature itself, because the
        /// polling loop sends no query while printing.
        /// </summary>
        private static readonly int MAX_LINES_NO_TEMP_CHECK = 50;
        private static readonly int PRINTER_STATUS_CHECK_INT_MS = 50;
        private static readonly int TEMP_FETCH_DELAY_MS = 300;
        private SerialPrinterInterface sp;

        /// <summary>
        /// Ranges 0 to 1000; SetProgress divides by 10 to report a percentage.
        /// </summary>
        public int ProgressMillis { get; private set; } = 0;
        public int TotalLineCount { get; private set; } = 1;
        public int CurrentLine { get; private set; } = 0;
        /// <summary>
        /// Read from the shared store on every access, so each check in the worker loops sees
        /// actions dispatched from other threads.
        /// </summary>
        public PrinterStatus Status { 
            get {
                return (PrinterStatus)ReduxWPF.Redux.S[ "printer" ][ "status" ]; 
            } 
        }

        public Printer( ) { }

        public void Connect( string comport = null ) {
            // Runs in the background because it retries every 100 ms until a port is defined, and
            // the temperature loop it ends in never returns.
            new Thread( ( ) => {
                sp = new SerialPrinterInterface( comport );
                while (!sp.PortDefined) {
                    Thread.Sleep( 100 );
                    sp = new SerialPrinterInterface(comport);
                }
                sp.Connect( );
                QueryTemperatureLoop( );
            } ){ IsBackground = true }.Start( );
        }

        public void Disconnect() {
            sp.Disconnect( );
        }

        public bool Connected {
            get {
                return sp != null && sp.PortDefined && sp.Connected;
            }
        }

        /// <summary>
        /// Runs on the worker thread started by Print. Between sent lines it checks the shared
        /// status: Pausing parks the thread in PauseSync, and Stopping ends the job and closes the
        /// file.
        /// </summary>
        private void PrintSync( IPrintable file ) {
            int n = 0; // lines since last temp update check
            TotalLineCount = file.TotalLineCount( );
            CurrentLine = 0;
            ProgressMillis = 0;
            PrinterActions.SetProgress( 0 );
            string line;
            while ( ( line = file.GetNextLine( ) ) != null ) {
                // Incremented before the action-line check, so comments and blank lines still
                // advance progress.
                CurrentLine++;
                if ( !GcodeParser.IsActionLine( line ) )
                    continue;
                if (Status == PrinterStatus.Pausing) {
                    PauseSync( );
                }
                // Checked after a pause as well, so a Stop issued while paused ends the job here
                // without sending the current line.
                if (Status == PrinterStatus.Stopping) {
                    PrinterActions.PrintEnded( );
                    file.Dispose( );
                    return;
                }
                // Blocks until the printer answers ok, so lines are sent strictly one after
                // another.
                sp.SendCommand( line );
                if ( ( ++n ) >= MAX_LINES_NO_TEMP_CHECK ) {
                    sp.GetTemperatureAsync( );
                    n = 0;
                }
                int progress = (int)((1000L * CurrentLine) / TotalLineCount);
                if (progress != ProgressMillis) {
                    ProgressMillis = progress;
                    PrinterActions.SetProgress( progress );
                }
            }
            file.Dispose( );
            WpfPrinterApp.NetworkPrinter.GcodeFinished( );
            // Passes 100 for a completed run; the stop path leaves the default of 0.
            PrinterActions.PrintEnded( 100 );
        }

        /// <summary>
        /// Raises the head 10 units in relative mode (G91), then restores absolute mode (G90). It
        /// waits while the status is Paused, and on Resume lowers the head by the same amount
        /// before printing continues. On Stop the head stays raised.
        /// </summary>
        private void PauseSync() {
            PrinterActions.PrintPaused( );
            // move up to be able to see the print and also move the head out of the way
            sp.SendCommand( "G91" );
            sp.SendCommand( "G1 Z10" );
            sp.SendCommand( "G90" );
            while (Status == PrinterStatus.Paused ) {
                Thread.Sleep( PRINTER_STATUS_CHECK_INT_MS );
            }
            // only if the user wants to resume the print
            if ( Status == PrinterStatus.Resume ) {
                sp.SendCommand( "G91" );
                sp.SendCommand( "G1 Z-10" );
                sp.SendCommand( "G90" );
                PrinterActions.PrintResumed( );
            }
        }

        /// <summary>
        /// Ignored unless the printer is Idle.
        /// </summary>
        public void Print( IPrintable file ) {

            if ( Status == PrinterStatus.Idle) {
                new Thread(( ) => {
                    PrintSync( file );
                }){ IsBackground = true }.Start( );
                // we need to mention this because a synchronous dispatch might
                // get entered as an infinite loop
                ReduxWPF.Redux.Dispatch( new ReduxWPF.Action( "PRINTING_STARTED", null ) );
            }
        }

        public void Pause() {
            if (Status == PrinterStatus.Printing) {
                PrinterActions.PausePrint( );
            }
        }

        /// <summary>
        /// Stop is only dispatched while Paused; PrintSync checks for Stopping right after
        /// PauseSync returns.
        /// </summary>
        public void Stop( ) {
            if (Status == PrinterStatus.Paused) {
                PrinterActions.StopPrint( );
            }
        }

        public void Resume() {
            if ( Status == PrinterStatus.Paused ) {
                PrinterActions.ResumePrint( );
            }
        }

        /// <summary>
        /// Polls every 300 ms on the connect thread. It sends M105 only while Idle or Paused and
        /// leaves temperature reads during a print to PrintSync.
        /// </summary>
        private void QueryTemperatureLoop() {
            while ( true ) {
                PrinterStatus status = (PrinterStatus)ReduxWPF.Redux.S[ "printer" ][ "status" ];
                if ( ( status == PrinterStatus.Idle ) || ( status == PrinterStatus.Paused ) ) {
                    // we don't need to query for temperature updates since PrintSync does that
                    sp.GetTemperatureAsync( );
                }
                Thread.Sleep( TEMP_FETCH_DELAY_MS );
            }
        }

        /// <summary>
        /// Refused while printing so that manual commands do not interleave with job lines; the
        /// sends are handed to AsyncTools.AsyncManager.Execute.
        /// </summary>
        public void SimpleMovement( params string[] movements ) {
            if ( Status != PrinterStatus.Printing ) {
                AsyncTools.AsyncManager.Execute( ( ) => {
                    foreach (var s in movements) {
                        sp.SendCommand( s );
                    }
                });
            }
        }

        /// <summary>
        /// Brackets a single move with G91 and G90, so its coordinates are taken relative to the
        /// current position before absolute mode is restored.
        /// </summary>
        public void RelativeMovement( string movement ) {
            if ( Status != PrinterStatus.Printing ) {
                AsyncTools.AsyncManager.Execute( ( ) => {
                    sp.SendCommand( "G91" );
                    sp.SendCommand( movement );
                    sp.SendCommand( "G90" );
                });
            }
        }

    }
}

/*
 * Talks to a printer over a serial port at 250000 baud with 500 ms timeouts. A background reader
 * thread consumes every reply, publishing temperature reports and clearing the busy flag when a
 * line starting with "ok" arrives. SendCommand sets that flag, writes the line and spins until the
 * reader clears it. The port is either the one named or found by probing each system port. Connect
 * must run before SendCommand, because the reader thread only starts there.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;

using DebugTools;
using System.IO;

namespace PrinterInterface
{
    internal class SerialPrinterInterface
    {
        #region Fields
        private SerialPort port;
        private string portname;
        /// <summary>
        /// Volatile so that the spin in SendCommand sees the write made by the reader thread.
        /// </summary>
        private volatile bool isBusy = false;
        private Thread readingThread;

        public bool Connected => PortDefined && port.IsOpen;

        public bool PortDefined => port != null;

        // if the printer is currently heating up, this will return true. Updated by the reading thread
        public bool IsHeating { get; private set; } = false;
        #endregion

        #region Events
        public TemperatureEventHandler TemperatureData;

        [Obsolete("Not supported by the printer.")]
        public MotorsEventHandler MotorData;
        #endregion

        #region Methods

        /// <summary>
        /// With no name it probes via OpenAuto, which may leave port null; Printer.Connect keeps
        /// reconstructing the object until PortDefined is true.
        /// </summary>
        public SerialPrinterInterface(string portname = null)
        {
            Debugger.Log("Initializing SerialPrinterInterface class");
            if (portname == null)
            {
                Debugger.Log($"No PORTNAME supplied. Trying to find a comport");
                port = OpenAuto();
            }
            else
            {
                Debugger.Log("Using PORTNAME {0}", portname);
                port = new SerialPort()
                {
                    PortName = portname, 
                    BaudRate = 250000,
                    ReadTimeout = 500,
                    WriteTimeout = 500
                };
            }
        }
        
        /// <summary>
        /// Returns null at end of input or for a temperature report, which ends
        /// ClearInitialBuffer's drain loop.
        /// </summary>
        private string ReadCmdNoTempBlock( string line ) {
            if ( line == null || GcodeParser.ProcessTemperatureResponse( line ).IsTemperatureLine ) {
                return null;
            }
            return line;
        }
    
        private static bool DEBUG = true;

        /// <summary>
        /// Tries each port in turn: it opens the port, writes a greeting and reads until a read
        /// throws. A read timeout lands in the catch, which returns the closed port if the
        /// collected replies contained "ok". Closing either way lets Connect reopen the port later.
        /// </summary>
        public SerialPort OpenAuto()
        {
            SerialPort sp = null;
            foreach (var port in SerialPort.GetPortNames())
            {
                var sb = new StringBuilder();
                try
                {
                    Debugger.Log($"Trying to connect on port {port}");
                    sp = new SerialPort();
                    sp.PortName = port;
                    sp.ReadTimeout = 500;
                    sp.WriteTimeout = 500;
                    sp.BaudRate = 250000;
                    Debugger.Log($"Opening");
                    sp.Open();
                    sp.WriteLine( "M117 Connected To Host" );
                    Debugger.Log($"Opened");
                    string line = "";
                    while ((line = sp.ReadLine()) != null)
                    {
                        sb.Append(line);
                    }
                    sp.Close();
                    return sp;
                }
                catch (Exception)
                {
                    sp.Close();
                    if (sb.ToString().Contains("ok"))
                    {
                        Debugger.Log($"Succeeded connection on port {port}");
                        return sp;
                    }
                    else
                    {
                        Debugger.Log($"Failed to connect on port {port}");
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Opens the port, drains its startup output, then starts ReadCycle; Connected is
        /// dispatched only after the reader is running. Any failure is logged and returned through
        /// oe together with false.
        /// </summary>
        public bool Connect(out Exception oe)
        {
            try
            {
                Debugger.Log($"Trying to connect to COM Port");
                port.Open();
                // Runs before the reader thread exists, so this is the only code reading the port
                // while the startup output is drained.
                ClearInitialBuffer();
                Debugger.Log($"Port is open");
                readingThread = new Thread(new ThreadStart(ReadCycle))
                {
                    IsBackground = true
                };
                readingThread.Start();
                Debugger.Log($"Reading thread initialised");
                oe = null;
                PrinterActions.Connected( port.PortName );
                return true;
            }
            catch (Exception e)
            {
                Debugger.Log($"An exception occured while trying to connect. Details below");
                Debugger.Log($"{e.ToString()}");
                Debugger.Log($"{e.StackTrace}");
                Debugger.Log($"{e.Message}");
                oe = e;
                return false;
            }
        }

        /// <summary>
        /// Writes a line, then reads replies until one is a temperature report or a read times out
        /// after 500 ms; the timeout's exception is swallowed and ends the drain.
        /// </summary>
        private void ClearInitialBuffer( ) {
            port.Write( "G117 Connected.\n" );
            try {
                while ( ReadCmdNoTempBlock( port.ReadLine( ) ) != null ) { }
            } catch { }
        }

        public bool Connect()
        {
            return Connect(out Exception e);
        }

        /// <summary>
        /// Closes the port, then aborts the reader thread; any exception is returned through oe
        /// along with false.
        /// </summary>
        public bool Disconnect(out Exception oe)
        {
            try
            {
                port.Close();
                readingThread.Abort();
                readingThread = null;
                oe = null;
                return true;
            }
            catch (Exception e)
            {
                oe = e;
                return false;
            }
        }

        public bool Disconnect()
        {
            return Disconnect(out Exception e);
        }
        #endregion

        /// <summary>
        /// Busy-spins the calling thread until ReadCycle sees an "ok" reply. An M109 command sets
        /// IsHeating until that ok arrives. An InvalidOperationException from the write clears the
        /// flag so the spin ends at once; other write exceptions propagate.
        /// </summary>
        public void SendCommand(string command)
        {
            isBusy = true;
            if ( GcodeParser.IsTemperatureCommand( command ) ) {
                IsHeating = true;
            }
            try {
                port.Write(command);
                port.Write("\n");
            } catch ( InvalidOperationException ) {
                // not connected. Cant write to the printer, so no "ok" will clear the flag.
                isBusy = false;
            }
            // don't continue till the printer is no longer busy
            while (isBusy) { }
        }

        /// <summary>
        /// Reads a string from the port
        /// </summary>
        private void ReadCycle()
        {
            // Loops while the port is open. A read timeout just retries, while an IOException or
            // NullReferenceException ends the thread.
            while ( Connected )
            {
                string input;
                try
                {
                    input = port.ReadLine();
                }
                catch (TimeoutException) { continue; }
                catch (IOException)
                {
                    return;
                    // printer disconnected. Abort communication
                }
                catch (NullReferenceException)
                {
                    return;
                }
                // Every reply is checked for a temperature report, so temperature values reach the
                // store only from this thread.
                var result = GcodeParser.ProcessTemperatureResponse(input);
                if ( result.IsTemperatureLine ) {
                    PrinterActions.UpdateTemperature( result.EventArgs );
                }

                // if printer said OK then its not busy anymore
                if (input.StartsWith("ok"))
                {
                    // Releases the spin in SendCommand and resets IsHeating, so the heating flag
                    // covers an M109 only until its ok.
                    isBusy = false;
                    IsHeating = false;
                }
            }
        }

        /// <summary>
        /// Blocks like any other command until the ok for M105 arrives; the values themselves are
        /// published by ReadCycle.
        /// </summary>
        public void GetTemperatureAsync()
        {
            SendCommand("M105");
        }

        [Obsolete("Not supported by the printer.")]
        public void GetMotorStatusAsync()
        {
        }
    }
}

/*
 * Serves a G-code file to the print loop one line at a time, reading the whole file once up front
 * so the total line count is known before printing starts.
 */
using System;
using System.IO;
using System.Linq;

using WpfPrinterApp;

namespace PrinterInterface
{
    public class FilePrintable : IPrintable
    {
        private readonly StreamReader sr;
        private readonly int lineCount;
        public FilePrintable( string filepath ) {
            lineCount = File.ReadLines( filepath ).Count( );
            sr = new StreamReader( filepath );
        }

        public void Dispose( ) {
            sr.Close( );
        }

        /// <summary>
        /// Returns null at end of file, which ends PrintSync's read loop.
        /// </summary>
        public string GetNextLine( ) {
            return sr.ReadLine( );
        }

        public int TotalLineCount( ) {
            return lineCount;
        }
    }
}

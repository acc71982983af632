/*
 * Classifies G-code lines and parses the printer's temperature reports. ProcessTemperatureResponse
 * looks for text such as "T:200 /210 B:60 /60" and returns the four numbers, or a result flagged
 * false with null arguments when the pattern is absent.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace PrinterInterface
{
    public class GcodeParser
    {
        /// <summary>
        /// Only the first character is tested, so lines with leading spaces, comment lines and
        /// blank lines are not action lines, and PrintSync skips them.
        /// </summary>
        public static bool IsActionLine( string line ) {
            return line.StartsWith( "G" ) || line.StartsWith( "M" ) || line.StartsWith( "g" ) || line.StartsWith( "m" );
        }

        /// <summary>
        /// Leading whitespace is trimmed here, unlike IsActionLine; SendCommand uses this check to
        /// set IsHeating.
        /// </summary>
        public static bool IsTemperatureCommand(string line ) {
            return line.TrimStart( ).StartsWith( "M109" );
        }

        private static readonly string TemperatureFetchRegex = @"T\:(\d+(?:.\d+)?) \/(\d+(?:.\d+)?) B\:(\d+(?:.\d+)?) \/(\d+(?:.\d+)?)";
        
        public class TemperatureProcessResult {
            public bool IsTemperatureLine  { get; set; }
            public TemperatureEventArgs EventArgs { get; set; }
        }

        /// <summary>
        /// Groups 1 to 4 are extruder current, extruder target, bed current and bed target, parsed
        /// with the invariant culture so '.' is the decimal separator on any locale.
        /// </summary>
        public static TemperatureProcessResult ProcessTemperatureResponse( string line ) {
            var regex = new Regex( TemperatureFetchRegex );
            var match = regex.Match( line );
            if (match.Success) {
                return new TemperatureProcessResult( )
                {
                    IsTemperatureLine = true,
                    EventArgs = new TemperatureEventArgs( )
                    {
                        ExtruderTemperature = float.Parse( match.Groups[ 1 ].Value, CultureInfo.InvariantCulture ),
                        ExtruderTemperatureTarget = float.Parse( match.Groups[ 2 ].Value, CultureInfo.InvariantCulture ),
                        BedTemperature = float.Parse( match.Groups[ 3 ].Value, CultureInfo.InvariantCulture ),
                        BedTemperatureTarget = float.Parse( match.Groups[ 4 ].Value, CultureInfo.InvariantCulture )
                    }
                };
            } else {
                return new TemperatureProcessResult() {
                IsTemperatureLine = false,
                EventArgs = null
                };
            }
        }

    }
}

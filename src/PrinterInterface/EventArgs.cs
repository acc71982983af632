/*
 * Carries one reading's current and target temperatures for the extruder and the bed; the motor
 * argument class is empty and marked obsolete.
 */
using System;

namespace PrinterInterface
{
    public class TemperatureEventArgs : EventArgs
    {
        public float ExtruderTemperature;
        public float ExtruderTemperatureTarget;

        public float BedTemperature;
        public float BedTemperatureTarget;
    }

    [Obsolete("Not supported by the printer.")]
    public class MotorsEventArgs : EventArgs
    {
        
    }
}

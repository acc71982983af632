/*
 * Writes a console line prefixed with the local time, filling body's composite-format placeholders
 * from arg.
 */
using System;

namespace DebugTools
{
    class Debugger
    {
        public static void Log(string body, params object[] arg)
        {
            Console.WriteLine("[" + DateTime.Now.ToLongTimeString() + "] " + body, arg);
        }
    }
}

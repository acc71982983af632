/*
 * Holds mutable static settings for the application: a QR key and option table, a remote server
 * address, and a program identifier. The fields are public and not readonly, so any code can
 * reassign them at run time.
 */
using System;
using System.Collections.Generic;


namespace WpfPrinterApp
{
    public static class Config
    {
        // Printer
        public static string QR_API_KEY = "";
        public static string REMOTE_SERVER_PATH = "https://print-server.example";
        /// <summary>
        /// Values are either strings or string arrays keyed by option name, typed as object so both
        /// shapes fit in one dictionary; readers must cast per key.
        /// </summary>
        public static Dictionary<string, object> QR_OPTIONS = new Dictionary<string, object>()
        {
            {"bgColor","#000000"},
            {"body","japnese"},
            {"bodyColor","#FF903D"},
            {"brf1",new string[]{"fh"}},
            {"brf2",new string[]{""}},
            {"brf3",new string[]{"fh","fv"}},
            {"erf1",new string[]{"fh"}},
            {"erf2",new string[]{""}},
            {"erf3",new string[]{"fh","fv"}},
            {"eye","frame1"},
            {"eye1Color","#000000"},
            {"eye2Color","#000000"},
            {"eye3Color","#000000"},
            {"eyeBall","ball1"},
            {"eyeBall1Color","#000000"},
            {"eyeBall2Color","#000000"},
            {"eyeBall3Color","#000000"},
            {"gradientColor1","#FF3C00"},
            {"gradientColor2","#FFD600"},
            {"gradientOnEyes","true"},
            {"logo",""},
            {"logoMode","default"},
        };
        /// <summary>
        /// Set by App from the first command-line argument; null when none is given.
        /// </summary>
        public static String PROGRAM_ID = null;
    }
}

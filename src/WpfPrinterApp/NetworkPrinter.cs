/*
 * Connects the printer app to its remote print server. Initialize loads the stored id and key from
 * a per-program conf directory. Without an id the printer registers, saves the returned
 * credentials to disk and to the Redux store, and opens a QR code of its setup page; with an id it
 * sends a hello ping. QueryNextPrint downloads the next job's gcode and records its details
 * through NetworkActions, and FinishPrint reports a finished job before querying the next.
 */
using AsyncTools;
using DebugTools;
using Newtonsoft.Json;
using ReduxWPF;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Action = ReduxWPF.Action;

namespace WpfPrinterApp
{
    internal static class NetworkPrinter
    {
        /// <summary>
        /// Static initializers run in textual order on first use, so REMOTE is set before the
        /// endpoints built from it, and Config.PROGRAM_ID must already hold its final value for the
        /// debug marker to be found.
        /// </summary>
        private static string REMOTE = TryReadDebug() ? "http://127.0.0.1:8000" : Config.REMOTE_SERVER_PATH;
        private static string SETUP = REMOTE + "/admin/printers/printer/{0}/change/";
        private static string INIT = REMOTE + "/p/createnew/";
        private static string QUERY = REMOTE + "/p/nextprint/";
        private static string PING = REMOTE + "/p/syncdata/";
        private static string HELLO = REMOTE + "/p/hello/";
        private static string FINISH = REMOTE + "/p/printdone/";
        private static string GCODEDONE = REMOTE + "/p/gcodedone/";

        /// <summary>
        /// Used as Config.PROGRAM_ID + GCODE_PATH with no separator, so a program id of "p1" gives
        /// "p1gcode/temp.gcode".
        /// </summary>
        public static string GCODE_PATH = "gcode/temp.gcode";
        /// <summary>
        /// The endpoints are full URLs, so BaseAddress only matters for relative requests.
        /// DefaultRequestHeaders on this client go with every request to the print server; the
        /// QR request has its own client, so the printer's key stays with the print server.
        /// </summary>
        private static readonly HttpClient http = new HttpClient
        {
            BaseAddress = new Uri(REMOTE)
        };
        private static readonly HttpClient qrHttp = new HttpClient();

        /// <summary>
        /// The getter reads the store's network "private" entry and the setter dispatches
        /// SET_PRIVATE_KEY, so the value is held only in the store.
        /// </summary>
        public static string PrivateKey
        {
            get
            {
                return (string)Redux.S["network"]["private"];
            }

            set
            {
                NetworkActions.SetPrivateKey(value);
            }
        }

        /// <summary>
        /// Stored in the store like PrivateKey; the unboxing cast in the getter throws if the
        /// stored entry is not a boxed int.
        /// </summary>
        public static int Id
        {
            get
            {
                return (int)Redux.S["network"]["id"];
            }

            set
            {
                NetworkActions.SetId(value);
            }
        }

        /// <summary>
        /// Creates the directory if needed and returns null when the file is absent, so a first run
        /// gets null rather than an exception.
        /// </summary>
        private static string TryReadFile(string dir, string file)
        {
            VerifyDir(dir);
            if (!File.Exists($"{dir}/{file}"))
                return null;

            return File.ReadAllText($"{dir}/{file}");
        }

        private static void VerifyDir(string dir)
        {
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
        }

        public static void SetFile(string dir, string file, string content)
        {
            VerifyDir(dir);
            File.WriteAllText($"{dir}/{file}", content);
        }

        /// <summary>
        /// Missing or non-numeric content leaves id at 0 after TryParse, and Initialize treats 0 as
        /// not yet registered.
        /// </summary>
        private static int TryReadId()
        {
            var id_str = TryReadFile(Config.PROGRAM_ID + "conf", "id");
            int.TryParse(id_str, out int id);

            return id;
        }

        /// <summary>
        /// Only the presence of debug.txt in the conf directory is checked; its content is not
        /// read.
        /// </summary>
        private static bool TryReadDebug()
        {
            return File.Exists(Config.PROGRAM_ID + "conf/debug.txt");
        }

        private static string TryReadPrivate()
        {
            return TryReadFile(Config.PROGRAM_ID + "conf", "pem");
        }

        public static void Initialize()
        {
            http.DefaultRequestHeaders.Add("X-API-Key", "YOUR_API_KEY");
            qrHttp.DefaultRequestHeaders.Add("X-Mashape-Key", Config.QR_API_KEY);
            // The Id check below reads the value back through the store after these dispatches.
            Id = TryReadId();
            PrivateKey = TryReadPrivate();

            if (Id == 0)
                RegisterPrinter();
            else
            {
                // The Authorization header has to be in place before the hello ping so the server
                // receives the printer's credentials.
                SetTokenHeader();
                Ping(is_hello: true);
            }
        }

        public static void SetTokenHeader()
        {
            // Puts the id and key in one header, e.g. id 7 and key k give "Printer 7 k".
            http.DefaultRequestHeaders.Add("Authorization", $"Printer {Id} {PrivateKey}");
        }

        /// <summary>
        /// async void, so callers cannot await completion; a failure is logged. It does nothing
        /// once an id exists.
        /// </summary>
        public static async void RegisterPrinter()
        {
            if (Id != 0) return;

            int id;
            string prvt;
            try
            {
                // Posts with no body; the JSON reply's identifier and private_key fields become
                // the new credentials, and a failed request or a missing field ends in the catch.
                var response = await http.PostAsync(INIT, null);
                var registerResult = await response.Content.ReadAsStringAsync();

                dynamic j = JsonConvert.DeserializeObject(registerResult);
                id = (int)j.identifier;
                prvt = (string)j.private_key;
            }
            catch (Exception e)
            {
                Debugger.Log("Failed to register the printer {0}", e.Message);
                return;
            }

            // Written to disk before the store update, so on the next start TryReadId finds this
            // id and registration is skipped.
            SetFile(Config.PROGRAM_ID + "conf", "id", id.ToString());
            SetFile(Config.PROGRAM_ID + "conf", "pem", prvt);
            Id = id;
            PrivateKey = prvt;
            SetTokenHeader();

            // For id 7 this opens a QR code of REMOTE + "/admin/printers/printer/7/change/".
            MainWindow.OpenQR(string.Format(SETUP, Id));
        }

        /// <summary>
        /// Returns the imageUrl field of the QR service's JSON reply; unlike the async void methods
        /// here, a failure reaches the awaiting caller.
        /// </summary>
        public static async Task<string> GetQRCode(string content)
        {
            var payload = new StringContent(JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                { "config", Config.QR_OPTIONS },
                { "data", content },
                { "download", "imageUrl" },
                { "file", "png" },
                { "size", 300 }
            }), Encoding.UTF8, "application/json");

            using (var res = await qrHttp.PostAsync("https://qr-generator.qrcode.studio/qr/custom", payload))
            {
                var json = await res.Content.ReadAsStringAsync();
                dynamic j = JsonConvert.DeserializeObject(json);
                return (string)j.imageUrl;
            }
        }

        /// <summary>
        /// Pings the remote server to tell it we're alive, also updates it with the progress
        /// </summary>
        public static async void Ping(bool is_hello = false)
        {
            if (Id == 0)
                return;

            try
            {
                // Status is Printing only when the current print status is "present". The
                // invariant culture sends progress 0.5 as "0.5" rather than a culture-specific
                // "0,5".
                await http.GetStringAsync((is_hello ? HELLO : PING) + $"?status={((string)Redux.S["network"]["current_print_status"] == "present" ? "Printing" : "Idle")}&progress={((float)Redux.S["printer"]["progress"]).ToString(CultureInfo.InvariantCulture)}");
            }
            catch (Exception e)
            {
                Debugger.Log($"Failed to ping the server {e.ToString()}");
            }
        }

        /// <summary>
        /// Tells the remote that the gcode is done
        /// </summary>
        public static async void GcodeFinished()
        {
            try
            {
                await http.GetAsync(GCODEDONE);
            }
            catch (Exception e)
            {
                Debugger.Log("Failed to report the gcode done {0}", e.Message);
            }
        }

        /// <summary>
        /// Finds the next print
        /// </summary>
        public static async void QueryNextPrint()
        {
            // Marks a query as in progress before the request starts.
            NetworkActions.SetQueryingNextPrint();
            try
            {
                using (var response = await http.GetAsync(QUERY))
                {
                    // Any status other than 200 is thrown into the catch below, which records that
                    // no print is queued.
                    if (response.StatusCode != HttpStatusCode.OK)
                        throw new NullReferenceException();

                    VerifyDir(Config.PROGRAM_ID + "gcode");
                    // OpenOrCreate does not truncate, so the file is emptied first; otherwise a
                    // shorter download would leave the tail of the previous gcode.
                    File.WriteAllText(Config.PROGRAM_ID + GCODE_PATH, "");
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    {
                        using (var filestream = new FileStream(Config.PROGRAM_ID + GCODE_PATH, FileMode.OpenOrCreate, FileAccess.Write))
                        {
                            stream.CopyTo(filestream);
                        }
                    }

                    // GetValues throws when a header is absent, which also ends in the catch and
                    // marks no print even though the gcode file was written.
                    NetworkActions.SetCurrentPrint(
                        response.Headers.GetValues("X-Printable-Name").First(),
                        response.Headers.GetValues("X-Username").First(),
                        response.Headers.GetValues("X-Printable-Material").First(),
                        response.Headers.GetValues("X-Printable-Thumbnail").First()
                    );
                }
            }
            catch
            {
                NetworkActions.SetNoCurrentPrint();
            }
            finally
            {
                GC.Collect();
            }
        }

        /// <summary>
        /// The next job is queried only after the finish POST completes or fails.
        /// </summary>
        public static async void FinishPrint()
        {
            try
            {
                await http.PostAsync(FINISH, null);
            }
            catch (Exception e)
            {
                Debugger.Log("Failed to report the print done {0}", e.Message);
            }
            // Runs whether or not the finish report succeeded, because that failure is caught and
            // only logged.
            QueryNextPrint();
        }
    }

    /// <summary>
    /// Each method dispatches one Action typed by a constant here. SetCurrentPrint packs its
    /// arguments under the keys name, username, material and color, and the no-print and querying
    /// actions carry a null payload.
    /// </summary>
    internal class NetworkActions
    {
        public const string SET_PRIVATE_KEY = "SET_PRIVATE_KEY";
        public const string SET_ID = "SET_ID";
        public const string NEW_PRINT_QUERIED = "NEW_PRINT_QUERIED";
        public const string QUERYING_PRINT = "QUERYING_PRINT";
        public const string NO_PRINT_QUEUED = "NO_PRINT_QUEUED";

        public static void SetId(int id)
        {
            Redux.Dispatch(new Action(SET_ID, id));
        }

        public static void SetPrivateKey(string prvt)
        {
            Redux.Dispatch(new Action(SET_PRIVATE_KEY, prvt));
        }

        public static void SetCurrentPrint(string print, string username, string material, string material_color)
        {
            Redux.Dispatch(new Action(NEW_PRINT_QUERIED, new Dictionary<string, string>
            {
                {"name", print},
                {"username", username},
                {"material", material},
                {"color", material_color}
            }));
        }

        public static void SetNoCurrentPrint()
        {
            Redux.Dispatch(new Action(NO_PRINT_QUEUED, null));
        }

        public static void SetQueryingNextPrint()
        {
            Redux.Dispatch(new Action(QUERYING_PRINT, null));
        }
    }
}

/*
 * Runs a 3D-printer control window through a Redux-style store. Dispatched actions pass through
 * four reducers, keyed "screens", "printer", "network" and "qr", which write into shared State
 * slices. Updaters registered for named fields of those slices then set panel visibility, labels,
 * progress and the QR image. The constructor must combine reducers and add updaters before
 * Redux.Start. Window_Loaded later creates and connects the Printer, starts two polling timers and
 * asks for the next queued print, while mouse handlers send G-code or control calls to the printer
 * or dispatch actions.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using ReduxWPF;
using PrinterInterface;
using System.ComponentModel;
using Newtonsoft.Json;
using Action = ReduxWPF.Action;

namespace WpfPrinterApp
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Action type names shared by the reducers below; ACTION_INIT seeds every slice with the
		/// keys the updaters later cast.
		/// </summary>
		public const string ACTION_INIT        = "INITIALIZE";
		public const string ACTION_MOVE_SCREEN = "MOVE_SCREEN";
		public const string OPEN_QR            = "OPEN_QR";

		public const string QR_BASE_URL = "";

		/// <summary>
		/// Null until Window_Loaded runs; ExitQR, Window_Closing and the button handlers use it
		/// without a null check, while PrinterStatusLabelUpdate checks it.
		/// </summary>
		Printer printer;

		public static void GoToMainScreen()
		{
			Goto("MainScreen");
		}

		/// <summary>
		/// The name is stored by ScreensReducer and matched by ScreensUpdater against exactly three
		/// names; any other name collapses all three panels.
		/// </summary>
		public static void Goto(string screen)
		{
			Redux.Dispatch(new Action(ACTION_MOVE_SCREEN, screen));
		}

		/// <summary>
		/// OPEN_QR is dispatched before the screen change so the QR content is already set, and
		/// UpdateQRURL has begun loading, when QRScreen appears.
		/// </summary>
		public static void OpenQR(string url)
		{
			Redux.Dispatch(new Action(OPEN_QR, url));
			Goto("QRScreen");
		}

		/// <summary>
		/// Reads the live Printer rather than the store. On LoadingScreen,
		/// UpdateScreenWhenPrinterConnects moves on to MainScreen once a connection is reported.
		/// </summary>
		public void ExitQR()
		{
			if (printer.Connected) {
				Goto("MainScreen");
			}
			else {
				Goto("LoadingScreen");
			}
		}

		/// <summary>
		/// Writes into the screens slice in place; action types not listed leave it unchanged.
		/// </summary>
		public void ScreensReducer(State state, Action action)
		{
			switch (action.Type) {
			case ACTION_MOVE_SCREEN:
				state["screen"] = (string)action.Payload;
				break;
			case ACTION_INIT:
				state["screen"] = "LoadingScreen";
				break;
			}
		}

		/// <summary>
		/// Payload types must match the casts exactly: a string port, TemperatureEventArgs, and a
		/// boxed float for progress. Unboxing a double as float throws InvalidCastException.
		/// </summary>
		public void PrinterReducer(State state, Action action)
		{
			switch (action.Type) {
			case "PRINTER_CONNECTED":
				state["connected"] = true;
				state["comport"] = (string)action.Payload;
				break;
			case "PRINTER_TEMP_UPDATE":
				var args = (TemperatureEventArgs)action.Payload;
				state["extruder_temperature"] = args.ExtruderTemperature;
				state["bed_temperature"] = args.BedTemperature;
				state["extruder_temperature_target"] = args.ExtruderTemperatureTarget;
				state["bed_temperature_target"] = args.BedTemperatureTarget;
				break;
			case "RESET_PROGRESS":
				state["progress"] = 0f;
				break;
			case "PRINTING_STARTED":
				state["status"] = PrinterStatus.Printing;
				state["progress"] = 0f;
				break;
			// Pausing, Resume and Stopping are request states. They last until PRINT_PAUSED,
			// PRINT_RESUMED or PRINT_ENDED reports the outcome.
			case "PAUSE_PRINT":
				state["status"] = PrinterStatus.Pausing;
				break;
			case "PRINT_PAUSED":
				state["status"] = PrinterStatus.Paused;
				break;
			case "RESUME_PRINT":
				state["status"] = PrinterStatus.Resume;
				break;
			case "PRINT_RESUMED":
				state["status"] = PrinterStatus.Printing;
				break;
			case "STOP_PRINT":
				state["status"] = PrinterStatus.Stopping;
				break;
			case "PRINT_ENDED":
				state["status"] = PrinterStatus.Idle;
				state["progress"] = (float)action.Payload;
				break;
			case "PRINT_PROGRESS_UPDATE":
				state["progress"] = (float)action.Payload;
				break;

			// Values are stored as 0f because UpdateTemperatureLabels and UpdateProgress unbox
			// them as float.
			case ACTION_INIT:
				state["connected"] = false;
				state["extruder_temperature"] = 0f;
				state["extruder_temperature_target"] = 0f;
				state["bed_temperature"] = 0f;
				state["bed_temperature_target"] = 0f;
				state["status"] = PrinterStatus.Idle;
				state["progress"] = 0f;
				state["comport"] = "";
				break;
			}
		}

		public static void NetworkReducer(State state, Action action)
		{
			switch (action.Type) {
			case "SET_ID":
				state["id"] = action.Payload;
				break;
			case "SET_PRIVATE_KEY":
				state["private"] = action.Payload;
				break;

			// The payload must hold the keys name, username, material and color; a missing key
			// throws KeyNotFoundException.
			case "NEW_PRINT_QUERIED":
				var print = (Dictionary<string, string>)action.Payload;
				state["current_print_status"] = "present";
				state["current_print"] = print["name"];
				state["current_print_user"] = print["username"];
				state["current_print_material"] = print["material"];
				state["current_print_color"] = print["color"];
				// Dispatched from inside the reducer so the printer slice's progress drops to 0
				// for the newly queried print.
				Redux.Dispatch(new Action("RESET_PROGRESS", null));
				break;
			case "NO_PRINT_QUEUED":
				// The three status strings "present", "none" and "loading" are the only values
				// UpdateNetworkPrintData and QueryServer compare against.
				state["current_print_status"] = "none";
				state["current_print"] = null;
				state["current_print_user"] = null;
				state["current_print_material"] = null;
				state["current_print_color"] = null;
				break;
			case "QUERYING_PRINT":
				state["current_print_status"] = "loading";
				state["current_print"] = null;
				state["current_print_user"] = null;
				state["current_print_material"] = null;
				state["current_print_color"] = null;
				break;

			case ACTION_INIT:
				state["current_print_status"] = "none";
				state["current_print"] = null;
				state["current_print_user"] = null;
				state["current_print_material"] = null;
				state["current_print_color"] = null;
				state["id"] = 0;
				state["private"] = null;
				break;
			}
		}

		/// <summary>
		/// content holds the value passed to OpenQR. The empty string set on INITIALIZE makes
		/// UpdateQRURL skip loading.
		/// </summary>
		public static void QRReducer(State state, Action action)
		{
			if (action.Type == ACTION_INIT) {
				state["content"] = "";
				state["text"] = "Please scan the QR below";
			}
			else if (action.Type == OPEN_QR) {
				state["content"] = (string)action.Payload;
			}
		}

		/// <summary>
		/// Collapsed, unlike Hidden, also removes the element from layout.
		/// </summary>
		Visibility Visible(bool visible)
		{
			return visible ? Visibility.Visible : Visibility.Collapsed;
		}

		public void ScreensUpdater(State newState)
		{
			LoadingScreen.Visibility = Visible((string)newState["screen"] == "LoadingScreen");
			MainScreen.Visibility = Visible((string)newState["screen"] == "MainScreen");
			QRScreen.Visibility = Visible((string)newState["screen"] == "QRScreen");
			// Each time MainScreen becomes the current screen, the next print is queried.
			if ((string)newState["screen"] == "MainScreen") NetworkPrinter.QueryNextPrint();
		}

		public void UpdateScreenWhenPrinterConnects(State newState)
		{
			if ((bool)newState["connected"]) {
				// Leaves LoadingScreen only. If the connection arrives while QRScreen is shown,
				// the screen stays until ExitQR.
				if ((string)Redux.S["screens"]["screen"] == "LoadingScreen") {
					GoToMainScreen();
					this.Title = (string)newState["comport"];
				}
			}
		}

		/// <summary>
		/// Math.Round takes the floats as doubles and rounds midpoints to even. For example, 209.6
		/// and 210 give "Extruder: 210°/210°", and 0.5 rounds to 0.
		/// </summary>
		public void UpdateTemperatureLabels(State newState)
		{
			var extruderTemp = (float)newState["extruder_temperature"];
			var extruderTempTarget = (float)newState["extruder_temperature_target"];
			var bedTemp = (float)newState["bed_temperature"];
			var bedTempTarget = (float)newState["bed_temperature_target"];
			ExtruderTempLabel.Content = "Extruder: " + Math.Round(extruderTemp) + "°/" + Math.Round(extruderTempTarget) + "°";
			BedTempLabel.Content = "Bed: " + Math.Round(bedTemp) + "°/" + Math.Round(bedTempTarget) + "°";
		}

		/// <summary>
		/// In the transitional states Pausing, Resume and Stopping, no button is shown. Stop
		/// appears only while Paused.
		/// </summary>
		public void PrintingButtons(State newState)
		{
			var status = (PrinterStatus)newState["status"];
			PlayButton.Visibility = Visible(status == PrinterStatus.Idle || status == PrinterStatus.Paused);
			PauseButton.Visibility = Visible(status == PrinterStatus.Printing);
			StopButton.Visibility = Visible(status == PrinterStatus.Paused);
		}

		/// <summary>
		/// Shows the Printer's own Status rather than the status stored in the slice.
		/// </summary>
		public void PrinterStatusLabelUpdate(State newState)
		{
			if (printer != null) {
				PrinterStatusLabel.Content = printer.Status.ToString();
			}
			else {
				PrinterStatusLabel.Content = "Disconnected";
			}
		}

		public void UpdateProgress(State newState)
		{
			SetProgress((float)newState["progress"]);
		}

		/// <summary>
		/// async void, so only failures inside the try are turned into a label message. The
		/// returned string is prefixed with "https:" before being parsed as a Uri.
		/// </summary>
		public async void UpdateQRURL(State newState)
		{
			var id = (string)newState["content"];
			if (id == "")
				return;

			QRExitLabel.Content = "Loading QR...";
			try {
				string path = "https:" + await NetworkPrinter.GetQRCode(id);
				BitmapImage imageSrc = new BitmapImage();
				imageSrc.BeginInit();
				imageSrc.UriSource = new Uri(path);
				// OnLoad makes the whole image load when the image is initialized, rather than on
				// demand.
				imageSrc.CacheOption = BitmapCacheOption.OnLoad;
				imageSrc.EndInit();
				QRImage.Source = imageSrc;
				QRExitLabel.Content = "Click the QR code to exit.";
			}
			catch (Exception) {
				QRExitLabel.Content = "Could not load the QR code.";
			}
		}

		public void UpdateQRText(State newState)
		{
			// Five spaces pad each side of the text.
			QRLabel.Content = "     " + newState["text"] + "     ";
		}

		public void UpdateNetworkPrintData(State newState)
		{
			var printStatus = (string)newState["current_print_status"];

			if (printStatus == "present") {
				NetworkPrintStatus.Content = String.Format("{0}\n{1}", newState["current_print"], newState["current_print_material"]);
				// ConvertFromString takes color names or hex strings such as "#FF0000"; an
				// unrecognised string throws FormatException.
				PrintColorCircle.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString((string)newState["current_print_color"]));
			}
			else if (printStatus == "none") {
				NetworkPrintStatus.Content = "---\n---";
				PrintColorCircle.Background = new SolidColorBrush(Colors.Black);
			}
			else if (printStatus == "loading") {
				NetworkPrintStatus.Content = "loading...\nloading...";
				PrintColorCircle.Background = new SolidColorBrush(Colors.Black);
			}
		}

		/// <summary>
		/// Reducers and updaters must be registered before Redux.Start, which dispatches INITIALIZE
		/// to fill the state.
		/// </summary>
		public MainWindow()
		{	
			InitializeComponent();
			
			// These keys are the slice names that AddUpdater and Redux.S["..."] lookups use
			// elsewhere in this class.
			Redux.CombineReducers(new Dictionary<string, Reducer>() {
				{ "screens", new Reducer(ScreensReducer) },
				{ "printer", new Reducer(PrinterReducer) },
				{ "network", new Reducer(NetworkReducer) },
				{ "qr", new Reducer(QRReducer) },
			});

			// Each Updater pairs a callback with the state field names it is registered for.
			Redux.AddUpdater("screens", new Updater(ScreensUpdater, "screen"));
			Redux.AddUpdater("printer", new Updater(UpdateScreenWhenPrinterConnects, "connected"));
			Redux.AddUpdater("printer", new Updater(UpdateTemperatureLabels, "extruder_temperature", "bed_temperature"));
			Redux.AddUpdater("printer", new Updater(PrintingButtons, "status"));
			Redux.AddUpdater("printer", new Updater(PrinterStatusLabelUpdate, "status", "connected"));
			Redux.AddUpdater("printer", new Updater(UpdateProgress, "progress"));
			Redux.AddUpdater("qr", new Updater(UpdateQRURL, "content"));
			Redux.AddUpdater("qr", new Updater(UpdateQRText, "text"));
			Redux.AddUpdater("network", new Updater(UpdateNetworkPrintData, "current_print_status"));

			Redux.Start();

			NetworkPrinter.Initialize();
		}

		void Window_Loaded(object sender, RoutedEventArgs e)
		{
			printer = new Printer();
			printer.Connect(Config.PROGRAM_ID);

			var pingTimer = new DispatcherTimer();
			pingTimer.Tick += PingServer;
			// Pings the server every 30 seconds.
			pingTimer.Interval = new TimeSpan(0, 0, 30);
			pingTimer.Start();

			var queryTimer = new DispatcherTimer();
			queryTimer.Tick += QueryServer;
			// Fires every 5 seconds, but QueryServer only queries when no print is present or
			// loading, so the queue is polled only while idle.
			queryTimer.Interval = new TimeSpan(0, 0, 5);
			queryTimer.Start();

			// Queries once right away instead of waiting for the first 5-second tick.
			NetworkPrinter.QueryNextPrint();
		}

		void QueryServer(object sender, EventArgs e)
		{
			if ((string)Redux.S["network"]["current_print_status"] == "none")
				NetworkPrinter.QueryNextPrint();
		}

		void PingServer(object sender, EventArgs e)
		{
			NetworkPrinter.Ping(false);
		}

		void Image_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			GoToMainScreen();
		}

		void Window_Closing(object sender, CancelEventArgs e)
		{
			// printer is null here if Window_Loaded never ran.
			printer.Disconnect();
		}

		/// <summary>
		/// Reads the live Printer status. Idle starts the G-code file at Config.PROGRAM_ID +
		/// GCODE_PATH, Paused resumes, and any other status does nothing.
		/// </summary>
		void PlayButton_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (printer.Status == PrinterStatus.Idle) {
				printer.Print(new FilePrintable(Config.PROGRAM_ID + NetworkPrinter.GCODE_PATH));
			}
			else if (printer.Status == PrinterStatus.Paused) {
				printer.Resume();
			}
		}

		void PauseButton_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (printer.Status == PrinterStatus.Printing) {
				printer.Pause();
			}
		}

		void StopButton_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if (printer.Status == PrinterStatus.Paused) {
				printer.Stop();
			}
		}

		void Image_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// G28 homes the printer's axes.
			printer.SimpleMovement(new string[]{ "G28" });
		}

		/// <summary>
		/// G1 moves the named axis by 10 units at feed rate 10000. The handlers below differ only
		/// in axis and sign.
		/// </summary>
		void XP(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			printer.RelativeMovement("G1 X10 F10000");
		}

		void XM(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			printer.RelativeMovement("G1 X-10 F10000");
		}

		void YP(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			printer.RelativeMovement("G1 Y10 F10000");
		}

		void YM(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			printer.RelativeMovement("G1 Y-10 F10000");
		}

		void ZP(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			printer.RelativeMovement("G1 Z10 F10000");
		}

		void ZM(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			printer.RelativeMovement("G1 Z-10 F10000");
		}

		void SetProgress(float percent)
		{
			// The bar is 5 units wide per percent, so 100 gives 500. For example, 42.5 gives a
			// width of 212.5 and the label "42.5%".
			PercentageBar.Width = percent * 5f;
			PercentageLabel.Content = percent + "%";
		}

		void QRImage_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			ExitQR();
		}

		void Button_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// Acts only on a left-button double click. It finishes a network print only when one
			// is present and the stored printer status is Idle, then clears progress.
			if(e.ClickCount == 2 && e.ChangedButton == System.Windows.Input.MouseButton.Left)
			{
				var networkStatus = (string)Redux.S["network"]["current_print_status"] == "present";
				var printerIdle = (PrinterStatus)Redux.S["printer"]["status"] == PrinterStatus.Idle;
				if (networkStatus && printerIdle) {
					NetworkPrinter.FinishPrint();
					Redux.Dispatch(new Action("RESET_PROGRESS", null));
				}
			}
		}

		void HotButton_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// M104 sets the extruder target to 210° and M140 sets the bed target to 60°.
			printer.SimpleMovement(new string[]{ "M104 S210", "M140 S60" });
		}

		void CoolButton_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			// S0 targets switch both heaters off.
			printer.SimpleMovement(new string[]{ "M104 S0", "M140 S0" });
		}
	}
}

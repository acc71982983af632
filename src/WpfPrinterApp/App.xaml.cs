using System.Windows;

namespace WpfPrinterApp
{
    /// <summary>Interaction logic for App.xaml</summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            // First argument is the program ID
            if (e.Args.Length != 0)
            {
                Config.PROGRAM_ID = e.Args[0];
            }

            base.OnStartup(e);
        }
    }
}

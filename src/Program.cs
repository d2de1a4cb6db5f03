using System;
using System.Windows.Forms;
using log4net;
using log4net.Config;
using System.IO;

namespace ServicesCtl
{
    static class Program
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(Program));

        [STAThread]
        static void Main()
        {
            // Load log4net config file.
            XmlConfigurator.Configure(new FileInfo(@"log4net.config.xml"));

            // Log application start in any case
            log.Info("Application started");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // The controller is kept alive by the menu and icon event hooks, not by a variable.
            new Controller();

            // Runs without a main form; the loop only ends when the exit item calls
            // Application.Exit.
            Application.Run();

            // Log application termination in any case
            log.Info("Application finished");
        }
    }
}

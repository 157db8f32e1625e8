using System;
using System.Reflection;
using System.Windows.Forms;
using log4net;
using log4net.Config;
 
namespace Mitevan.CredentialProvisioning.JalmeMex
{
    static class Program
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod()?.DeclaringType);
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Logging is set up by the log4net section of the application configuration file.
            XmlConfigurator.Configure();
            log.Debug("Starting up the application...");
            // Both calls must run before the first window is created;
            // SetCompatibleTextRenderingDefault throws once any control exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}

using System;
using System.Reflection;
using System.Windows.Forms;
using log4net;
 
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
            log.Debug("Starting up the application...");
            // Both calls must run before the first window is created;
            // SetCompatibleTextRenderingDefault throws once any control exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}

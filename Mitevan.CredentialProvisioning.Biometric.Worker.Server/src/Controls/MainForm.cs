using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Mitevan.CredentialProvisioning.Biometric.Worker.Server.Controls
{
    public partial class MainForm : Form
    {
        #region DLL Calls

        /// <summary>
        /// Free the Console
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern int FreeConsole();

        #endregion

        #region Constructor / Destructor

        /// <summary>
        /// Constructor
        /// </summary>
        public MainForm()
        {          
            InitializeComponent();
        }

        #endregion
        #region NotifyIcon Events

        /// <summary>
        /// Handles the Load event of the MainForm control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void MainForm_Load(object sender, System.EventArgs e)
        {           
            // The designer opens this window minimized and out of the taskbar; the tray icon's
            // Quit item is its only command.
            Hide();            
        }

        /// <summary>
        /// Close the application
        /// </summary>
        /// <param name="sender">Handle of the calling Object</param>
        /// <param name="e">Event arguments</param>
        private void quitToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Close runs the form's disposal, which takes the tray icon with it; Application.Exit
            // then ends the message loop that keeps the worker process alive.
            Close();
            Application.Exit();
        }


        #endregion

        #region Form events

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                // Disposing the tray icon removes it from the notification area. Under Mono the icon
                // is not registered with components, and left to its finalizer it ends the process
                // with an error or hangs it.
                notifyIcon.Dispose();
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}

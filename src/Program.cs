/*
 * Runs the installer's main window on an STA thread, and shows any exception that escapes the
 * message loop in a message box instead of letting it crash.
 */
using System;
using System.Windows.Forms;

namespace simpleCustomerInstall
{
    internal static class Program
    {
        //	The main entry point for the application.
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                // Blocks until the window closes.
                Application.Run(new InstallerMainWindow());
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
    }
}

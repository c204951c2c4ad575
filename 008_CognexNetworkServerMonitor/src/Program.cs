/*
 * Entry point. It exits with code -1 if another process with the same name is already running;
 * otherwise it runs the tray form's message loop. Any exception escaping startup is shown in a
 * message box.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Cognex.NetworkServer.Monitor
{
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            try
            {
                if (Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length > 1)
                {
                    System.Environment.ExitCode = -1;
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new SystemTrayView());
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }
    }
}

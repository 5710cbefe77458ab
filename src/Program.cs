using System;
using System.Windows.Forms;

namespace ClassicChargeControllerProgrammer
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ClassicProgrammerForm());
            // Forces the process to end after the window closes. This also stops any WMI watcher
            // or worker thread that is still running.
            Environment.Exit(0);
        }
    }
}

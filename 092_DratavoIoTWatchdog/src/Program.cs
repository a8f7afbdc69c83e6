using System;
using System.Windows.Forms;

namespace Dratavo.IoT.Watchdog
{
    public static class Program
    {
        /// <summary>
        ///  The main entry point for the application.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            // This must be called before any window is created, so it precedes constructing Form1.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}

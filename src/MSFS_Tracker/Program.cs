/*
 * Starts the app by running the main window's message loop until the window closes.
 */
using System;
using System.Windows.Forms;

namespace MSFS_Tracker
{
    internal static class Program
    {
        [STAThread]
        internal static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}

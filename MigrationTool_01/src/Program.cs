/*
 * Enables visual styles and runs MainForm as the application's main window.
 */
using System;
using System.Windows.Forms;

namespace MigrationTool_01
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}

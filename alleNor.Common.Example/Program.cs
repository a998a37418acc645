/*
 * Calls ErrorDialog.BindUncatchedExceptions, sets visual styles and text rendering, then runs
 * ExampleForm as the main window until it closes.
 */
using System;
using System.Windows.Forms;
using alleNor.Common.Forms;

namespace alleNor.Common.Example
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            ErrorDialog.BindUncatchedExceptions();
            Application.EnableVisualStyles();
            // Must run before any window is created, so it comes before Application.Run.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ExampleForm());
        }
    }
}

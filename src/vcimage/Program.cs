/*
 * Starts the program: enables visual styles, turns compatible text rendering off and runs Form1
 * as the main window until it is closed.
 */
using System;
using System.Windows.Forms;

namespace vcimage
{
    static class Program
    {
        [STAThread]
        static int Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
            return 0;
        }
    }
}

using System;
using System.Windows.Forms;

namespace BRIVIREN.UsbAnalyzer
{
    static class           Program
    {
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
        static void            Main()
        {
            // Both calls must come before the first window is created.
            // SetCompatibleTextRenderingDefault throws after that point.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault( false );
            Application.Run( new MainForm() );
        }
    }
}

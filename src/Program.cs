using System;
using System.Windows.Forms;

namespace LB_Addins_Updater_Application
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
            Form1 Dloader = new Form1();
            Application.Run(Dloader);
        }
    }
}

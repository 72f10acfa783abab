using System;
using System.Windows.Forms;

namespace OneTierClientApp
{
    public static class Program
    {
        /// <summary>
        /// Starts the desktop program: the engine in its standalone desktop mode, and the first
        /// dashboard window for the file named on the command line, if any. The main form stays
        /// hidden; the program ends when its last window closes, and then releases what it holds.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            ControllerManagerProxy controllerManager = new ControllerManagerProxy(null, EnumControllerManagerMode.Enum_CONTROLLER_MODE_WS_DESKTOP);
            MainAppForm mainForm = new MainAppForm(false, args.Length > 0 ? args[0] : "", controllerManager, false);
            Application.Run();
            mainForm.Dispose();
            return 0;
        }
    }
}

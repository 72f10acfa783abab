using System;
using System.Windows;
using Workstation.Desktop.View.Services;
using Workstation.View.Interfaces;

namespace Workstation
{
    /// <summary>
    /// The Workstation desktop program: shows the main window that the desktop view factory makes.
    /// </summary>
    public class App : Application
    {
        [STAThread]
        public static int Main()
        {
            return new App().Run(new DesktopViewFactory().CreateView<IMainWindow>());
        }
    }
}

/*
 * Main window code-behind: after loading its markup it sets a default window size, and it handles
 * a routed command by triggering the refresh button.
 */
using System.Windows;
using System.Windows.Diagnostics;
using System.Windows.Input;
using System.Windows.Interop;
using Workstation.Utils;
using Workstation.View.Interfaces;
using Workstation.View.Widgets;

namespace Workstation.View
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : WorkStationWindowBase, IMainWindow
    {

        public MainWindow()
        {
            InitializeComponent();
            SetDefaultWindowSize();
        }

        /// <summary>
        /// The command runs only when CanExecute(null) is true, so a missing command does nothing.
        /// Raising ClickEvent by itself only calls Click handlers and does not run the Command, so
        /// both steps are needed.
        /// </summary>
        private void RefreshForKeyboardInput(object sender, ExecutedRoutedEventArgs e)
        {
            if(RefreshButton.Command?.CanExecute(null) == true)
            {
                RefreshButton.Command.Execute(null);
                RefreshButton.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            }
        }
    }
}

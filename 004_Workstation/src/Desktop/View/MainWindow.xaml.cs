using System.Windows.Controls;
using System.Windows.Input;
using Workstation.Desktop.View.Services;
using Workstation.View;
using Workstation.View.Interfaces;
using Workstation.ViewModel;

namespace Workstation.Desktop.View
{
    public partial class MainWindow : WorkStationWindowBase, IMainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
            // Called after InitializeComponent, so the base sizing runs on a window whose XAML is
            // already loaded.
            SetDefaultWindowSize();
        }

        /// <summary>
        /// Handler for the keyboard refresh command. It does the same work as pressing the refresh
        /// button.
        /// </summary>
        private void RefreshForKeyboardInput(object sender, ExecutedRoutedEventArgs e)
        {
            if(RefreshButton.Command?.CanExecute(null) == true)
            {
                RefreshButton.Command.Execute(null);

                // Runs the command directly, then raises a Click event so that Click handlers and
                // any triggers in XAML also fire. Execute does not raise Click by itself. Nothing
                // happens when there is no command or CanExecute is false.
                this.RefreshButton.RaiseEvent(new System.Windows.RoutedEventArgs(Button.ClickEvent));
            }
        }
    }
}

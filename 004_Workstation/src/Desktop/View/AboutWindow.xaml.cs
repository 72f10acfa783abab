/*
 * Code-behind for the about window; the constructor only loads the content defined in XAML through
 * InitializeComponent.
 */
using System.Windows;
using Workstation.View;
using Workstation.View.Interfaces;
using Workstation.ViewModel;

namespace Workstation.Desktop.View
{
    public partial class AboutWindow : WorkStationWindowBase, IAboutWindow
    {
        public AboutWindow()
        {
            InitializeComponent();
        }
    }
}

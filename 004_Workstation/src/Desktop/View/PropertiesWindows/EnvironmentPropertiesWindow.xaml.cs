/*
 * Code-behind for the environment properties window; beyond loading its XAML content in the
 * constructor, it adds nothing to what the base window and interface give it.
 */
using System.Windows;
using Workstation.View;
using Workstation.View.Interfaces;
using Workstation.ViewModel;

namespace Workstation.Desktop.View.PropertiesWindows
{
    public partial class EnvironmentPropertiesWindow : WorkStationWindowBase, IEnvironmentPropertiesWindow
    {
        public EnvironmentPropertiesWindow()
        {
            InitializeComponent();
        }
    }
}

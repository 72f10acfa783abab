/*
 * Code-behind for the object properties window; the constructor loads the XAML content first and
 * only then calls SetWindowHeight on the built window.
 */
using System.Windows;
using Workstation.View;
using Workstation.View.Interfaces;
using Workstation.ViewModel;

namespace Workstation.Desktop.View.PropertiesWindows
{
    public partial class ObjectPropertiesWindow : WorkStationWindowBase, IObjectPropertiesWindow
    {
        public ObjectPropertiesWindow()
        {
            InitializeComponent();
            this.SetWindowHeight();
        }
    }
}

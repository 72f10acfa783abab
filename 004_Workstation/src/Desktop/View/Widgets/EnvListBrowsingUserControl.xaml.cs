/*
 * Code-behind for another user control that does nothing beyond loading its XAML.
 */
using System.Windows.Controls;

namespace Workstation.Desktop.View.Widgets
{
    public partial class EnvListBrowsingUserControl : UserControl
    {
        public EnvListBrowsingUserControl()
        {
            this.InitializeComponent();
        }
    }
}

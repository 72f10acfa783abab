/*
 * The constructor's InitializeComponent call is all this code-behind does; layout and bindings
 * live in the XAML.
 */
using System.Windows.Controls;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for UserManagementUserControl.xaml
    /// </summary>
    public partial class UserManagementUserControl : UserControl
    {
        public UserManagementUserControl()
        {
            InitializeComponent();
        }
    }
}

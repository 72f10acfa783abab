/*
 * Code-behind for a navigation widget; it adds no logic beyond loading its XAML content in the
 * constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for NavigationUserControl.xaml
    /// </summary>
    public partial class NavigationUserControl : UserControl
    {
        #region Construction

        public NavigationUserControl () { InitializeComponent (); }

        #endregion Construction
    }
}

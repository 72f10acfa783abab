/*
 * The constructor only calls InitializeComponent, so everything the control shows and does comes
 * from its XAML.
 */
using System.Windows.Controls;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for ObjectListBrowsingUserControl.xaml
    /// </summary>
    public partial class ObjectListBrowsingUserControl : UserControl
    {
        public ObjectListBrowsingUserControl()
        {
            InitializeComponent();
        }
    }
}

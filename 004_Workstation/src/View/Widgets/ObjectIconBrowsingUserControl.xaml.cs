/*
 * Plain code-behind: the constructor calls InitializeComponent to build the control from its XAML,
 * with no further logic.
 */
using System.Windows.Controls;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for ObjectIconBrowsingUserControl.xaml
    /// </summary>
    public partial class ObjectIconBrowsingUserControl : UserControl
    {
        public ObjectIconBrowsingUserControl()
        {
            InitializeComponent();
        }
    }
}

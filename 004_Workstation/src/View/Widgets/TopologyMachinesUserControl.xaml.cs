/*
 * The only code here is the constructor calling InitializeComponent, which builds the control from
 * its XAML.
 */
using System.Windows.Controls;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for TopologyMachinesUserControl.xaml
    /// </summary>
    public partial class TopologyMachinesUserControl : UserControl
    {
        public TopologyMachinesUserControl()
        {
            InitializeComponent();
        }
    }
}

/*
 * Code-behind with no logic of its own: the constructor just loads the control's XAML through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for TopologyServicesUserControl.xaml
    /// </summary>
    public partial class TopologyServicesUserControl : UserControl
    {
        public TopologyServicesUserControl()
        {
            InitializeComponent();
        }
    }
}

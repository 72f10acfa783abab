using System.Windows.Controls;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for TopologyUserControl.xaml
    /// </summary>
    public partial class TopologyUserControl : UserControl
    {
        /// <summary>
        /// Only loads its XAML; content comes from the data context.
        /// </summary>
        public TopologyUserControl()
        {
            InitializeComponent();
        }
    }
}

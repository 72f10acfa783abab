using System.Windows;
using System.Windows.Controls;

namespace Workstation.View.Widgets
{

    /// <summary>
    /// Interaction logic for EnvironmentSelectorUserControl.xaml
    /// </summary>
    public partial class EnvironmentSelectorUserControl : UserControl
    {
        /// <summary>
        /// Only loads its XAML.
        /// </summary>
        public EnvironmentSelectorUserControl()
        {
            InitializeComponent();
        }

    }
}

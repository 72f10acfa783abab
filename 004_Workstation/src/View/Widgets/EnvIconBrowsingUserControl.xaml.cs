using System.Windows.Controls;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for EnvIconBrowsingUserControl.xaml
    /// </summary>
    public partial class EnvIconBrowsingUserControl : UserControl
    {
        /// <summary>
        /// Only loads its XAML.
        /// </summary>
        public EnvIconBrowsingUserControl()
        {
            InitializeComponent();
        }
    }
}

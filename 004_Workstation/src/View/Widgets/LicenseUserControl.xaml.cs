using System.Windows.Controls;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for LicenseUserControl.xaml
    /// </summary>
    public partial class LicenseUserControl : UserControl
    {
        /// <summary>
        /// Only loads its XAML; licence data comes from the data context.
        /// </summary>
        public LicenseUserControl()
        {
            InitializeComponent();
        }
    }
}

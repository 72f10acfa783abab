/*
 * Plain code-behind: the constructor only loads the control's markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for CertificatesUserControl.xaml
    /// </summary>
    public partial class CertificatesUserControl : UserControl
    {
        public CertificatesUserControl()
        {
            InitializeComponent();
        }
    }
}

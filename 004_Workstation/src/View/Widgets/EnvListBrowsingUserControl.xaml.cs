/*
 * Code-behind whose only work is the constructor's InitializeComponent call, which loads the
 * paired XAML markup.
 */
using System.Windows.Controls;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for EnvListBrowsingUserControl.xaml
    /// </summary>
    public partial class EnvListBrowsingUserControl : UserControl
    {
        public EnvListBrowsingUserControl()
        {
            InitializeComponent();
        }
    }
}

/*
 * Bare code-behind for a user control: its constructor only calls InitializeComponent to load
 * markup-defined content.
 */
using System.Windows.Controls;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for CardViewBrowsingUserControl.xaml
    /// </summary>
    public partial class CardViewBrowsingUserControl : UserControl
    {
        public CardViewBrowsingUserControl()
        {
            InitializeComponent();
        }
    }
}

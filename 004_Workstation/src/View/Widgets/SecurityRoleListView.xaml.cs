namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for SecurityRoleListView.xaml
    /// </summary>
    public partial class SecurityRoleListView
    {
        /// <summary>
        /// No base type is named here; the XAML half of this partial class supplies it.
        /// </summary>
        public SecurityRoleListView()
        {
            InitializeComponent();
        }
    }
}

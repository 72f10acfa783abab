/*
 * Code-behind for a user control whose markup defines PermissionListView. It adds two bool
 * dependency properties for bindings, and a ScrollViewer property that finds the scroll viewer
 * inside that list view the first time it is read.
 */
using System.Windows;
using System.Windows.Controls;
using Workstation.View.Extensions;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for ACLManagementUserControl.xaml
    /// </summary>
    public partial class ACLManagementUserControl : UserControl
    {
        /// <summary>
        /// Holds the scroll viewer once it has been found.
        /// </summary>
        private ScrollViewer _scrollviewer;

        public ACLManagementUserControl()
        {
            InitializeComponent();
        }

        public ScrollViewer ScrollViewer
        {
            get
            {
                // Searches PermissionListView's visual tree on first read. A failed search, for
                // example before the template is applied, stores null, so the next read searches
                // again.
                return _scrollviewer ?? (_scrollviewer = PermissionListView.GetDescendant<ScrollViewer>());
            }
        }

        /// <summary>
        /// Both bool properties default to false, and no code in this class reads them. Bindings
        /// set the registered property directly and bypass the CLR wrapper, so logic placed in a
        /// setter would not run for them.
        /// </summary>
        public static readonly DependencyProperty IsSingleVisibleProperty = DependencyProperty.Register(
                                                                                            "IsSingleVisible",
                                                                                            typeof(bool),
                                                                                            typeof(ACLManagementUserControl),
                                                                                            new PropertyMetadata(false));

        public bool IsSingleVisible
        {
            get { return (bool)GetValue(IsSingleVisibleProperty); }
            set { SetValue(IsSingleVisibleProperty, value); }
        }

        public static readonly DependencyProperty VerticalScrollableProperty = DependencyProperty.Register(
                                                                                            "VerticalScrollable",
                                                                                            typeof(bool),
                                                                                            typeof(ACLManagementUserControl),
                                                                                            new PropertyMetadata(false));

        public bool VerticalScrollable
        {
            get { return (bool)GetValue(VerticalScrollableProperty); }
            set { SetValue(VerticalScrollableProperty, value); }
        }
    }
}

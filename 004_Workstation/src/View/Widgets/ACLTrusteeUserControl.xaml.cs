/*
 * Code-behind for a user control whose markup defines TrusteeListView. It exposes dependency
 * properties for bindings: flags for scrolling, trustee removal, filter editing, headers and
 * read-only mode, plus two commands for changing and removing filters. Its only logic is a
 * ScrollViewer property that finds the scroll viewer inside the list view the first time it is
 * read.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Workstation.View.Extensions;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for ACLTrusteeUserControl.xaml
    /// </summary>
    public partial class ACLTrusteeUserControl : UserControl
    {
        /// <summary>
        /// Holds the list view's scroll viewer after the first successful lookup.
        /// </summary>
        private ScrollViewer _scrollviewer;

        public ACLTrusteeUserControl()
        {
            InitializeComponent();
        }

        public ScrollViewer ScrollViewer
        {
            get
            {
                // Searches TrusteeListView's descendants on first read. If nothing is found, null
                // is stored, so each later read searches again until the template supplies a
                // scroll viewer.
                return _scrollviewer ?? (_scrollviewer = this.TrusteeListView.GetDescendant<ScrollViewer>());
            }
        }

        /// <summary>
        /// Defaults to false. Bindings and XAML reach this value by its registered name and skip
        /// the wrapper below, so side effects belong in property metadata, not in the setter.
        /// </summary>
        public static readonly DependencyProperty VerticalScrollableProperty =  DependencyProperty.Register(
                                                                                                                "VerticalScrollable", 
                                                                                                                typeof(bool), 
                                                                                                                typeof(ACLTrusteeUserControl),
                                                                                                                new PropertyMetadata(false)); 
        public bool VerticalScrollable
        {
            get { return (bool)GetValue(VerticalScrollableProperty); }
            set { SetValue(VerticalScrollableProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so removing a trustee is off unless a parent sets or binds this to
        /// true.
        /// </summary>
        public static readonly DependencyProperty CanRemoveTrusteeProperty = DependencyProperty.Register("CanRemoveTrustee",
                                                                                                typeof(bool),
                                                                                                typeof(ACLTrusteeUserControl),
                                                                                                new PropertyMetadata(false));

        public bool CanRemoveTrustee
        {
            get { return (bool)GetValue(CanRemoveTrusteeProperty); }
            set { SetValue(CanRemoveTrusteeProperty, value); }
        }

        /// <summary>
        /// Defaults to false, so filter editing stays off until a parent enables it.
        /// </summary>
        public static readonly DependencyProperty CanModifyFilterProperty = DependencyProperty.Register("CanModifyFilter",
                                                                                                typeof(bool),
                                                                                                typeof(ACLTrusteeUserControl),
                                                                                                new PropertyMetadata(false));

        public bool CanModifyFilter
        {
            get { return (bool)GetValue(CanModifyFilterProperty); }
            set { SetValue(CanModifyFilterProperty, value); }
        }

        /// <summary>
        /// Defaults to null. No command is attached until a parent view binds one, and this class
        /// never invokes it itself.
        /// </summary>
        public static readonly DependencyProperty ModifyFilterCommandProperty = DependencyProperty.Register("ModifyFilterCommand",
                                                                                                typeof(ICommand),
                                                                                                typeof(ACLTrusteeUserControl),
                                                                                                new PropertyMetadata(null));

        public ICommand ModifyFilterCommand
        {
            get { return (ICommand)GetValue(ModifyFilterCommandProperty); }
            set { SetValue(ModifyFilterCommandProperty, value); }
        }

        /// <summary>
        /// Also defaults to null and is not run by this class.
        /// </summary>
        public static readonly DependencyProperty RemoveFilterCommandProperty = DependencyProperty.Register("RemoveFilterCommand",
                                                                                                typeof(ICommand),
                                                                                                typeof(ACLTrusteeUserControl),
                                                                                                new PropertyMetadata(null));

        public ICommand RemoveFilterCommand
        {
            get { return (ICommand)GetValue(RemoveFilterCommandProperty); }
            set { SetValue(RemoveFilterCommandProperty, value); }
        }

        /// <summary>
        /// The only flag here whose default is true, so headers show unless a parent turns them
        /// off.
        /// </summary>
        public static readonly DependencyProperty ShowHeadersProperty = DependencyProperty.Register(
                                                                                  "ShowHeaders",
                                                                                  typeof(bool),
                                                                                  typeof(ACLTrusteeUserControl),
                                                                                  new PropertyMetadata(true)); //show headers by default

        public bool ShowHeaders
        {
            get { return (bool)GetValue(ShowHeadersProperty); }
            set { SetValue(ShowHeadersProperty, value); }
        }

        /// <summary>
        /// Defaults to false; nothing in this class reads it.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
                                                                          "IsReadOnly",
                                                                          typeof(bool),
                                                                          typeof(ACLTrusteeUserControl),
                                                                          new PropertyMetadata(false));

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
    }
}

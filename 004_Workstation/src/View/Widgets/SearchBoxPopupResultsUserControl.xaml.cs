/*
 * Declares six dependency properties so a hosting view can bind into this control's XAML: search
 * text, keywords, a single selected user or group, a collection of selected ones, the search
 * button's visibility and the empty-results message. The control holds no logic of its own. Each
 * CLR property just forwards to GetValue or SetValue, and all data flows through bindings.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Workstation.Model.DTO.UserManagement;
using Workstation.Utils;


namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for SearchBoxPopupResultsUserControl.xaml
    /// </summary>
    public partial class SearchBoxPopupResultsUserControl : UserControl
    {
        /// <summary>
        /// Defaults to false, so any XAML bound to it reads false until the host sets it.
        /// </summary>
        public static readonly DependencyProperty IsSearchButtonVisibleProperty = DependencyProperty.Register(nameof(IsSearchButtonVisible), typeof(bool), typeof(SearchBoxPopupResultsUserControl), new PropertyMetadata(false));
        public static readonly DependencyProperty SearchBoxTextProperty = DependencyProperty.Register(nameof(SearchBoxText), typeof(string), typeof(SearchBoxPopupResultsUserControl), new PropertyMetadata(null));
        /// <summary>
        /// Typed as the IUserOrUserGroupDTO interface, so any implementing user or group object can
        /// be assigned; the default is null.
        /// </summary>
        public static readonly DependencyProperty SelectedObjectGroupProperty = DependencyProperty.Register(nameof(SelectedObjectGroup), typeof(IUserOrUserGroupDTO), typeof(SearchBoxPopupResultsUserControl), new PropertyMetadata(null));
        /// <summary>
        /// The default is null rather than an empty collection, so anything reading it must cope
        /// with no collection until the host supplies one.
        /// </summary>
        public static readonly DependencyProperty SelectedObjectGroupsProperty = DependencyProperty.Register(nameof(SelectedObjectGroups), typeof(ObservableCollection<IUserOrUserGroupDTO>), typeof(SearchBoxPopupResultsUserControl), new PropertyMetadata(null));
        public static readonly DependencyProperty SearchKeyWordsProperty = DependencyProperty.Register(nameof(SearchKeyWords), typeof(string), typeof(SearchBoxPopupResultsUserControl), new PropertyMetadata(null));
        /// <summary>
        /// Unlike the other five, this property has a non-null default, Constants.NoUsersFoundText,
        /// and reads that text until the host overrides it; it uses UIPropertyMetadata where the
        /// rest use PropertyMetadata.
        /// </summary>
        public static readonly DependencyProperty EmptyResultsTextProperty = DependencyProperty.Register(nameof(EmptyResultsText), typeof(string), typeof(SearchBoxPopupResultsUserControl), new UIPropertyMetadata(Constants.NoUsersFoundText));

        public bool IsSearchButtonVisible
        {
            get => (bool)GetValue(IsSearchButtonVisibleProperty);
            set => SetValue(IsSearchButtonVisibleProperty, value);
        }

        public string SearchBoxText
        {
            get => (string)GetValue(SearchBoxTextProperty);
            set => SetValue(SearchBoxTextProperty, value);
        }

        public IUserOrUserGroupDTO SelectedObjectGroup
        {
            get => (IUserOrUserGroupDTO)GetValue(SelectedObjectGroupProperty);
            set => SetValue(SelectedObjectGroupProperty, value);
        }

        public ObservableCollection<IUserOrUserGroupDTO> SelectedObjectGroups
        {
            get => (ObservableCollection<IUserOrUserGroupDTO>)GetValue(SelectedObjectGroupsProperty);
            set => SetValue(SelectedObjectGroupsProperty, value);
        }

        public string SearchKeyWords
        {
            get => (string)GetValue(SearchKeyWordsProperty);
            set => SetValue(SearchKeyWordsProperty, value);
        }

        public string EmptyResultsText
        {
            get => (string)GetValue(EmptyResultsTextProperty);
            set => SetValue(EmptyResultsTextProperty, value);
        }
        public SearchBoxPopupResultsUserControl()
        {
            InitializeComponent();
        }
    }
}

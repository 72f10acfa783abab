/*
 * Code-behind for a search box widget that declares four bindable properties and loads its XAML;
 * the class itself holds no logic that reads or acts on them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Workstation.View.Widgets
{
    public partial class SearchBoxUserControl : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// A bool rather than a Visibility value, false by default.
        /// </summary>
        public static readonly DependencyProperty SearchButtonVisibilityProperty =
            DependencyProperty.Register("SearchButtonVisibility", typeof (bool), typeof (SearchBoxUserControl),
                                        new PropertyMetadata(false));

        public bool SearchButtonVisibility
        {
            get { return (bool)GetValue(SearchButtonVisibilityProperty); }
            set { SetValue(SearchButtonVisibilityProperty, value); }
        }

        /// <summary>
        /// Defaults to null, as do SearchCommand and SearchKeyWords below; this class never reads
        /// or writes these values.
        /// </summary>
        public static readonly DependencyProperty SearchBoxTextProperty =
            DependencyProperty.Register("SearchBoxText", typeof (string), typeof (SearchBoxUserControl),
                                        new PropertyMetadata(null));

        public string SearchBoxText
        {
            get { return (string)GetValue(SearchBoxTextProperty); }
            set { SetValue(SearchBoxTextProperty, value); }
        }

        /// <summary>
        /// Command slot for a search action; it stays null unless a value is set or bound.
        /// </summary>
        public static readonly DependencyProperty SearchCommandProperty =
            DependencyProperty.Register("SearchCommand", typeof(ICommand), typeof(SearchBoxUserControl),
                                        new PropertyMetadata(null));

        public ICommand SearchCommand
        {
            get { return (ICommand)GetValue(SearchCommandProperty); }
            set { SetValue(SearchCommandProperty, value); }
        }

        /// <summary>
        /// A second string kept apart from SearchBoxText; this class does not copy between the two.
        /// </summary>
        public static readonly DependencyProperty SearchKeyWordsProperty =
            DependencyProperty.Register("SearchKeyWords", typeof (string), typeof (SearchBoxUserControl),
                                        new PropertyMetadata(null));

        public string SearchKeyWords
        {
            get { return (string)GetValue(SearchKeyWordsProperty); }
            set { SetValue(SearchKeyWordsProperty, value); }
        }

        #endregion Dependency Properties

        #region Construction

        public SearchBoxUserControl()
        {
            InitializeComponent();
        }

        #endregion Construction
    }
}

/*
 * Code-behind for an object-browsing widget whose only addition to its XAML is a bindable
 * ViewStyle property.
 */
using System.Windows;
using System.Windows.Controls;
using Workstation.ViewModel.Enums;

namespace Workstation.View.Widgets
{
	/// <summary>
	/// Interaction logic for ObjectsBrowsingUserControl.xaml
	/// </summary>
	public partial class ObjectsBrowsingUserControl : UserControl
	{
        /// <summary>
        /// Defaults to AsIcons when nothing sets or binds it; the wrapper property below only reads
        /// and writes this value.
        /// </summary>
        public static readonly DependencyProperty ViewStyleProperty = DependencyProperty.Register(
            "ViewStyle",
            typeof(ViewStyle),
            typeof(ObjectsBrowsingUserControl),
            new PropertyMetadata(ViewStyle.AsIcons));

        public ViewStyle ViewStyle
        {
            get { return (ViewStyle)GetValue(ViewStyleProperty); }
            set { SetValue(ViewStyleProperty, value); }
        }

		#region Construction

		public ObjectsBrowsingUserControl () { InitializeComponent (); }

		#endregion Construction
	}
}

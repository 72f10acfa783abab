/*
 * Code-behind for a view-style widget; its constructor only loads the XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace Workstation.View.Widgets
{
	/// <summary>
	/// Interaction logic for ViewStyleUserControl.xaml
	/// </summary>
	public partial class ViewStyleUserControl : UserControl
	{
		#region Construction

		public ViewStyleUserControl () { InitializeComponent (); }

		#endregion Construction
	}
}

/*
 * Code-behind for a menu widget: when a submenu opens, the handler runs the sending MenuItem's
 * command, using the item's data context as the parameter.
 */
using System.Windows;
using System.Windows.Controls;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for MenuUserControl.xaml
    /// </summary>
    public partial class MenuUserControl : UserControl
    {
        #region Construction

		public MenuUserControl () { InitializeComponent (); }

        #endregion Construction

        #region Event Handlers

        private void SubmenuOpenedHandler(object sender, RoutedEventArgs e)
        {
            // SubmenuOpened bubbles, so marking it handled keeps parent items from running their
            // own commands for the same opening.
            e.Handled = true;
            var menuItem = sender as MenuItem;

            var command = menuItem.Command;
            var parameter = menuItem.DataContext;

            if ((command != null) && (command.CanExecute(parameter)))
            {
                command.Execute(parameter);
            }
        }

        #endregion Event Handlers
    }
}

/*
 * Code-behind for a smart-folders widget that exposes three brush properties, for the selected
 * background, the selected foreground and the disabled color. It also anchors button context
 * menus: when the handler runs for a button, that button's context menu is attached to it and set
 * to open below it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for SmartFoldersUserControl.xaml
    /// </summary>
    public partial class SmartFoldersUserControl : UserControl
    {
        #region Dependency Properties

        /// <summary>
        /// Default brushes are white, black and dark gray. Each default is a single brush instance,
        /// shared by every control that does not set the property.
        /// </summary>
        public static readonly DependencyProperty SelectedBackgroundProperty =
          DependencyProperty.Register("SelectedBackground", typeof(Brush), typeof(SmartFoldersUserControl),
          new PropertyMetadata(new SolidColorBrush(Colors.White)));
        public Brush SelectedBackground
        {
            get { return (Brush)GetValue(SelectedBackgroundProperty); }
            set { SetValue(SelectedBackgroundProperty, value); }
        }

        public static readonly DependencyProperty SelectedForegroundProperty =
          DependencyProperty.Register("SelectedForeground", typeof(Brush), typeof(SmartFoldersUserControl),
          new PropertyMetadata(new SolidColorBrush(Colors.Black)));
        public Brush SelectedForeground
        {
            get { return (Brush)GetValue(SelectedForegroundProperty); }
            set { SetValue(SelectedForegroundProperty, value); }
        }

        public static readonly DependencyProperty DisabledColorProperty =
          DependencyProperty.Register("DisabledColor", typeof(Brush), typeof(SmartFoldersUserControl),
          new PropertyMetadata(new SolidColorBrush(Colors.DarkGray)));
        public Brush DisabledColor
        {
            get { return (Brush)GetValue(DisabledColorProperty); }
            set { SetValue(DisabledColorProperty, value); }
        }

        #endregion Dependency Properties

        #region Construction

        public SmartFoldersUserControl()
        {
            InitializeComponent();
        }

        #endregion Construction

        #region Event Handlers

        /// <summary>
        /// Sets the button as the menu's placement target and places the menu at the button's
        /// bottom edge. Senders that are not buttons, and buttons without a context menu, are
        /// ignored.
        /// </summary>
        private void SetContextMenuTarget(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null && button.ContextMenu != null)
            {
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            }
        }

        #endregion Event Handlers
    }
}

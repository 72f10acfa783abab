/*
 * Code-behind for a user control that exposes three brush dependency properties, for the selected
 * background, the selected foreground and the disabled color, so a host can restyle it. It also
 * has a handler that anchors a button's context menu beneath that button.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Workstation.Desktop.View.Widgets
{
    public partial class SmartFoldersUserControl : UserControl
    {
        /// <summary>
        /// The brush in the metadata is a single object, shared as the default by every instance of
        /// this control that does not set the property; no new brush is made for each control.
        /// </summary>
        public static readonly DependencyProperty SelectedBackgroundProperty =
        DependencyProperty.Register("SelectedBackground", typeof(Brush), typeof(SmartFoldersUserControl), 
                                     new PropertyMetadata(new SolidColorBrush(Colors.White)));

        public Brush SelectedBackground
        {
            get { return (Brush)GetValue(SelectedBackgroundProperty); }
            set { SetValue(SelectedBackgroundProperty, value);}
        }

        public static readonly DependencyProperty SelectedForegroundProperty =
        DependencyProperty.Register("SelectedForeground", typeof(Brush), typeof(SmartFoldersUserControl), 
                                    new PropertyMetadata(new SolidColorBrush(Colors.Black)));

        public Brush SelectedForeground
        {
            get { return (Brush)GetValue(SelectedForegroundProperty); }
            set { SetValue(SelectedForegroundProperty, value);}
        }

        public static readonly DependencyProperty DisabledColorProperty =
        DependencyProperty.Register("DisabledColor", typeof(Brush), typeof(SmartFoldersUserControl), 
                                    new PropertyMetadata(new SolidColorBrush(Colors.DarkGray)));

        public Brush DisabledColor
        {
            get { return (Brush)GetValue(DisabledColorProperty); }
            set { SetValue(DisabledColorProperty, value);}
        }

        public SmartFoldersUserControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Does nothing when the sender is not a Button or the button has no context menu.
        /// Otherwise it makes the button the menu's placement target and sets Bottom placement, so
        /// the menu is positioned relative to that button and opens below it.
        /// </summary>
        private void SetContextMenuTarget(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            
            if(button?.ContextMenu != null)
            {
                button.ContextMenu.PlacementTarget = button;
                button.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            }
        }
    }
}

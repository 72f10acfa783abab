/*
 * Code-behind for a user control that exposes a ViewStyle dependency property, which a host can
 * set or bind from outside.
 */
using System.Windows;
using System.Windows.Controls;
using Workstation.ViewModel.Enums;

namespace Workstation.Desktop.View.Widgets
{
    public partial class ObjectsBrowsingUserControl : UserControl
    {
        /// <summary>
        /// Registered under the name "ViewStyle"; when nothing sets or binds the property, reading
        /// it returns ViewStyle.AsIcons.
        /// </summary>
        public static readonly DependencyProperty ViewStyleProperty =
        DependencyProperty.Register("ViewStyle", typeof(ViewStyle), typeof(ObjectsBrowsingUserControl), new PropertyMetadata(ViewStyle.AsIcons));

        public ViewStyle ViewStyle
        {
            get { return (ViewStyle)GetValue(ViewStyleProperty); }
            set { SetValue(ViewStyleProperty, value);}
        }

        public ObjectsBrowsingUserControl()
        {
            this.InitializeComponent();
        }
    }
}

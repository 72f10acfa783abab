/*
 * Exposes two bindable dependency properties, a general item sequence and a typed role collection,
 * so a parent view can feed data into the control's XAML bindings. Both default to null until a
 * binding or setter supplies a value, and the CLR wrappers only forward to GetValue and SetValue,
 * so bindings that write through the property system skip them.
 */
using GalaSoft.MvvmLight.Command;
using System.Collections;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Workstation.ViewModel.Classes;

namespace Workstation.View.Widgets
{
    /// <summary>
    /// Interaction logic for ProjectsRolesUserControl.xaml
    /// </summary>
    public partial class ProjectsRolesUserControl : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(ProjectsRolesUserControl), new PropertyMetadata(null));
        /// <summary>
        /// Registered with the concrete ObservableCollection type, so assigning any other
        /// collection type fails the property system's type check.
        /// </summary>
        public static readonly DependencyProperty RolesProperty = DependencyProperty.Register(
            nameof(Roles), typeof(ObservableCollection<WidgetCollectionDataItem<Model.DTO.UserManagement.SecurityRoleAccessDTO>>), typeof(ProjectsRolesUserControl), new PropertyMetadata(null));

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }
        public ObservableCollection<WidgetCollectionDataItem<Model.DTO.UserManagement.SecurityRoleAccessDTO>> Roles
        {
            get => (ObservableCollection<WidgetCollectionDataItem<Model.DTO.UserManagement.SecurityRoleAccessDTO>>)GetValue(RolesProperty);
            set => SetValue(RolesProperty, value);
        }

        public ProjectsRolesUserControl()
        {
            InitializeComponent();
        }
    }
}

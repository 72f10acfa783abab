using System.Windows;
using Workstation_Integration;

namespace Workstation.View.AttachedProperties
{
    /// <summary>
    /// The editor a window hosts, attached to the window (set through IEditorWindow.SetValue).
    /// </summary>
    public static class DesktopEditorAttached
    {
        public static readonly DependencyProperty DesktopEditorProperty = DependencyProperty.RegisterAttached("DesktopEditor",
            typeof(IDossierEditor), typeof(DesktopEditorAttached), new PropertyMetadata(null));

        public static IDossierEditor GetDesktopEditor(DependencyObject element)
        {
            return (IDossierEditor)element.GetValue(DesktopEditorProperty);
        }
    }
}

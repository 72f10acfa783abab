using System.Windows;

namespace Workstation.View.Interfaces
{
    /// <summary>
    /// The views a factory creates, each asked for by its interface.
    /// </summary>
    public interface IViewFactory
    {
        WorkStationWindowBase CreateView<T>();
    }

    public interface IMainWindow { }

    public interface IAboutWindow { }

    public interface IObjectPropertiesWindow { }

    public interface IProjectPropertiesWindow { }

    public interface IEnvironmentPropertiesWindow { }

    /// <summary>
    /// A window that hosts an editor form; its properties are reached as a DependencyObject's.
    /// </summary>
    public interface IEditorWindow
    {
        object GetValue(DependencyProperty dp);
        void SetValue(DependencyProperty dp, object value);
    }
}

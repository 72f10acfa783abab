/*
 * Maps view interface types to the desktop's own window classes and builds a new window on each
 * request. CreateView looks up the requested type in a per-instance table. A match runs that
 * entry's constructor delegate, and a miss passes the same request to a WorkstationViewFactory
 * that the constructor creates for this factory.
 */
using System;
using System.Collections.Generic;
using Workstation.Desktop.View.PropertiesWindows;
using Workstation.View;
using Workstation.View.Interfaces;
using Workstation.View.Services;

namespace Workstation.Desktop.View.Services
{
    public class DesktopViewFactory : IViewFactory
    {
        private IViewFactory _defaultFactory;

        /// <summary>
        /// Keys are interface types and values are delegates, so CreateView&lt;IMainWindow&gt;()
        /// builds a fresh MainWindow on every call rather than returning a cached one.
        /// </summary>
        private readonly Dictionary<Type, Func<WorkStationWindowBase>> _registeredViews =
            new Dictionary<Type, Func<WorkStationWindowBase>>
            {
                { typeof (IAboutWindow), ()=> new AboutWindow()},
                { typeof (IMainWindow), ()=> new MainWindow()},
                { typeof (IObjectPropertiesWindow), ()=> new ObjectPropertiesWindow()},
                { typeof (IProjectPropertiesWindow), ()=> new ProjectPropertiesWindow()},
                { typeof (IEnvironmentPropertiesWindow), ()=> new EnvironmentPropertiesWindow()},
            };

        public DesktopViewFactory()
        {
            _defaultFactory = new WorkstationViewFactory();
        }

        public WorkStationWindowBase CreateView<T>()
        {
            var dataType = typeof(T);

            if (_registeredViews.ContainsKey(dataType))
            {
                return _registeredViews[dataType]();
            }

            return _defaultFactory.CreateView<T>();
        }
    }
}

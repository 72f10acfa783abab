/*
 * Maps view interfaces to constructors and builds a fresh window on every call: IMainWindow gives
 * a MainWindow, IEditorWindow a WrappedOnetierWindowBase.
 */
using System;
using System.Collections.Generic;
using Workstation.View.Interfaces;

namespace Workstation.View.Services
{
    /// <summary>
    /// Builds the windows that every Workstation client shares; a new one on each call.
    /// </summary>
    public class WorkstationViewFactory : IViewFactory
    {
        private readonly Dictionary<Type, Func<WorkStationWindowBase>> _registeredViews =
            new Dictionary<Type, Func<WorkStationWindowBase>>
            {
                { typeof (IMainWindow), ()=> new MainWindow()},
                { typeof (IEditorWindow), ()=> new WrappedOnetierWindowBase()},
            };

        public WorkStationWindowBase CreateView<T>()
        {
            Func<WorkStationWindowBase> create;
            if (_registeredViews.TryGetValue(typeof(T), out create))
            {
                return create();
            }
            // The lookup is by exact type, not inheritance, so any other T, a concrete window type
            // included, throws naming that type.
            throw new NotSupportedException("No view is registered for " + typeof(T).Name);
        }
    }
}

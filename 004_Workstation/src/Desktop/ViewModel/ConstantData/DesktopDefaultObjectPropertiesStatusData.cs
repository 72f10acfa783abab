/*
 * Provides the predicate that decides which workstation objects the desktop can show properties
 * for.
 */
using System;
using Workstation.Model.Domain;
using Workstation.Model.Enums;
using Workstation.ViewModel.Interfaces;

namespace Workstation.Desktop.ViewModel.ConstantData
{
    public class DesktopDefaultObjectPropertiesStatusData : IDefaultObjectPropertiesStatusData
    {
        public Predicate<IWorkstationObject> CanBeDisplayedPredicate
        {
            get
            {
                // A new lambda is built on each read of the property. It returns true only when
                // the object's type is Dossier, so a Grid or a Chart, for example, gives false.
                return element =>
                {
                    var objectType = element.WorkstationObjectType;

                    switch (objectType)
                    {
                        case ClientObjectType.Dossier:
                            return true;
                    }
                    return false;
                };
            }
        }
    }
}

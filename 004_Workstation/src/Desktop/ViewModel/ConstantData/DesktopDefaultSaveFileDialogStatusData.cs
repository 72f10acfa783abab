/*
 * Provides the predicate that filters which workstation objects the desktop save file dialog may
 * display.
 */
using System;
using Workstation.Model.Domain;
using Workstation.Model.Enums;
using Workstation.ViewModel.Interfaces;

namespace Workstation.Desktop.ViewModel.ConstantData
{
    public class DesktopDefaultSaveFileDialogStatusData : IDefaultSaveFileDialogStatusData
    {
        public  Predicate<IWorkstationObject> CanBeDisplayedPredicate
        {
            get
            {
                return element =>
                    {
                        // Containers pass before any type check, so a container is shown whatever
                        // its object type. Any other object passes only if its type is one of the
                        // seven listed in the switch; every other type falls through and returns
                        // false.
                        if (element is IWorkstationContainer)
                        {
                            return true;
                        }

                        var objectType = element.WorkstationObjectType;

                        switch (objectType)
                        {
                            case ClientObjectType.Grid:
                            case ClientObjectType.Chart:
                            case ClientObjectType.Cube:
                            case ClientObjectType.Dossier:
                            case ClientObjectType.LibraryShortcut:
                            case ClientObjectType.LocalFile:
                            case ClientObjectType.Dataset:
                                return true;
                        }
                        return false;
                    };
            }
        }
    }
}

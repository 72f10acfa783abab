/*
 * Checks the display predicates of the desktop save-dialog and object-properties status data by
 * feeding them hand-built workstation objects whose type is set per case.
 */
using Workstation.Desktop.ViewModel.ConstantData;
using Workstation.Model.Domain;
using Workstation.Model.Enums;
using Xunit;

namespace Workstation.Tests
{
    /// <summary>
    /// The desktop client's rules for what the shared views show; no WPF runs in them.
    /// </summary>
    public class ConstantDataTests
    {
        /// <summary>
        /// Bare object whose type can be set freely, so any type can be passed to a predicate.
        /// </summary>
        private class Item : IWorkstationObject
        {
            public ClientObjectType WorkstationObjectType { get; set; }
        }

        /// <summary>
        /// Adds the container interface, so a Chart-typed instance checks that the save dialog
        /// shows folders whatever their type.
        /// </summary>
        private class Folder : Item, IWorkstationContainer { }

        [Fact]
        public void SaveDialog_ListsFoldersOfAnyTypeAndOnlyTheSavableObjects_PropertiesOnlyForDossiers()
        {
            var save = new DesktopDefaultSaveFileDialogStatusData().CanBeDisplayedPredicate;
            Assert.True(save(new Folder { WorkstationObjectType = ClientObjectType.Chart }));
            Assert.True(save(new Item { WorkstationObjectType = ClientObjectType.Dataset }));

            var properties = new DesktopDefaultObjectPropertiesStatusData().CanBeDisplayedPredicate;
            Assert.True(properties(new Item { WorkstationObjectType = ClientObjectType.Dossier }));
            // The same Dataset item that the save dialog accepts is refused here.
            Assert.False(properties(new Item { WorkstationObjectType = ClientObjectType.Dataset }));
        }
    }
}

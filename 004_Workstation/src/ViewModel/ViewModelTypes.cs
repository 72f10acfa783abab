using System;
using System.Collections.Generic;
using Workstation.Model.Domain;
using Workstation.Model.Enums;

namespace Workstation.ViewModel.Enums
{
    public enum ViewStyle
    {
        AsIcons,
    }

    /// <summary>
    /// The tabs a properties window can show.
    /// </summary>
    public enum TabControlSelection
    {
        GeneralTab,
        PropertyTab,
        RelatedContentTab,
        SecurityTab,
    }
}

namespace Workstation.ViewModel.Enums.Plugin
{
    /// <summary>
    /// The section of a properties window a tab is grouped in.
    /// </summary>
    public enum PropertiesTabsSection
    {
        Default,
    }
}

namespace Workstation.ViewModel.Classes
{
    /// <summary>
    /// One item of a widget's collection, with the name of the group it shows in.
    /// </summary>
    public class WidgetCollectionDataItem<T>
    {
        public string GroupName { get; set; }
        public T DataItem { get; set; }
    }
}

namespace Workstation.ViewModel.PropertiesViewModels
{
    using Workstation.ViewModel.Enums;

    public interface IPropertiesTabViewModel
    {
        TabControlSelection Tab { get; }
    }

    public class PropertiesTabViewModel : IPropertiesTabViewModel
    {
        public PropertiesTabViewModel(TabControlSelection tab)
        {
            Tab = tab;
        }

        public TabControlSelection Tab { get; }
    }
}

namespace Workstation.ViewModel.Interfaces
{
    using Workstation.ViewModel.Classes;
    using Workstation.ViewModel.PropertiesViewModels;

    /// <summary>
    /// Who the client is, for the shared view models.
    /// </summary>
    public interface IApplicationData
    {
        string Name { get; }
        ClientApplicationType ApplicationType { get; }
    }

    /// <summary>
    /// Which objects show default properties.
    /// </summary>
    public interface IDefaultObjectPropertiesStatusData
    {
        Predicate<IWorkstationObject> CanBeDisplayedPredicate { get; }
    }

    /// <summary>
    /// Which objects the save dialog lists.
    /// </summary>
    public interface IDefaultSaveFileDialogStatusData
    {
        Predicate<IWorkstationObject> CanBeDisplayedPredicate { get; }
    }

    /// <summary>
    /// Where the plug-ins and their configuration are.
    /// </summary>
    public interface IPluginConfiguration
    {
        string ConfigFile { get; }
        string RootFolder { get; }
    }

    /// <summary>
    /// The tabs each kind of properties window shows, in order.
    /// </summary>
    public interface IPropertiesTabData
    {
        List<WidgetCollectionDataItem<IPropertiesTabViewModel>> EnvironmentPropertiesTabs { get; }
        List<WidgetCollectionDataItem<IPropertiesTabViewModel>> ProjectPropertiesTabs { get; }
        List<WidgetCollectionDataItem<IPropertiesTabViewModel>> ObjectPropertiesTabs { get; }
        List<WidgetCollectionDataItem<IPropertiesTabViewModel>> UserGroupPropertiesTabs { get; }
        List<WidgetCollectionDataItem<IPropertiesTabViewModel>> UserPropertiesTabs { get; }
        List<WidgetCollectionDataItem<IPropertiesTabViewModel>> SecurityRolePropertiesTabs { get; }
    }
}

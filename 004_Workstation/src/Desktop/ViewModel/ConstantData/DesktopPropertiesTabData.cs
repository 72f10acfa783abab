/*
 * Declares, for each kind of properties window, the ordered list of tabs it shows. Each entry is a
 * WidgetCollectionDataItem whose group is the Default section and whose data is a
 * PropertiesTabViewModel built for one TabControlSelection value. The lists are auto-property
 * initializers, so each DesktopPropertiesTabData instance builds its own lists and view models;
 * two instances share none of them.
 */
using System.Collections.Generic;
using Workstation.ViewModel.Classes;
using Workstation.ViewModel.Enums;
using Workstation.ViewModel.Enums.Plugin;
using Workstation.ViewModel.Interfaces;
using PropertiesViewModels = Workstation.ViewModel.PropertiesViewModels;

namespace Workstation.Desktop.ViewModel.ConstantData
{
    public class DesktopPropertiesTabData : IPropertiesTabData
    {
        /// <summary>
        /// The environment window gets a single PropertyTab entry.
        /// </summary>
        public List<WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>> EnvironmentPropertiesTabs { get; } =
            new List<WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>>
            {
                new WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>
                {
                    // GroupName holds the enum member's name as a string from ToString, not the
                    // enum value itself; every entry in this class uses the same Default section.
                    GroupName = PropertiesTabsSection.Default.ToString(),
                    DataItem = new PropertiesViewModels.PropertiesTabViewModel(TabControlSelection.PropertyTab)
                }
            };

        /// <summary>
        /// The project window has its own list and view model, separate from the environment list,
        /// although the contents match.
        /// </summary>
        public List<WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>> ProjectPropertiesTabs { get; } =
            new List<WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>>
            {
                new WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>
                {
                    GroupName = PropertiesTabsSection.Default.ToString(),
                    DataItem = new PropertiesViewModels.PropertiesTabViewModel(TabControlSelection.PropertyTab)
                }
            };

        /// <summary>
        /// The object window shows three tabs in list order: properties, related content, then
        /// security. All three are in the one Default group.
        /// </summary>
        public List<WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>> ObjectPropertiesTabs { get; } =
            new List<WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>>
            {
                new WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>
                {
                    GroupName = PropertiesTabsSection.Default.ToString(),
                    DataItem = new PropertiesViewModels.PropertiesTabViewModel(TabControlSelection.PropertyTab)
                },
                new WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>
                {
                    GroupName = PropertiesTabsSection.Default.ToString(),
                    DataItem = new PropertiesViewModels.PropertiesTabViewModel(TabControlSelection.RelatedContentTab)
                },
                new WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>
                {
                    GroupName = PropertiesTabsSection.Default.ToString(),
                    DataItem = new PropertiesViewModels.PropertiesTabViewModel(TabControlSelection.SecurityTab)
                }

            };

        /// <summary>
        /// The user group and user windows below repeat the single PropertyTab layout, each with
        /// its own separate instances.
        /// </summary>
        public List<WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>> UserGroupPropertiesTabs { get; } =
            new List<WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>>
            {
                new WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>
                {
                    GroupName = PropertiesTabsSection.Default.ToString(),
                    DataItem = new PropertiesViewModels.PropertiesTabViewModel(TabControlSelection.PropertyTab)
                }
            };

        public List<WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>> UserPropertiesTabs { get; } =
            new List<WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>>
            {
                new WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>
                {
                    GroupName = PropertiesTabsSection.Default.ToString(),
                    DataItem = new PropertiesViewModels.PropertiesTabViewModel(TabControlSelection.PropertyTab)
                }
            };

        /// <summary>
        /// Unlike every other list here, the security role window's only tab uses GeneralTab
        /// instead of PropertyTab.
        /// </summary>
        public List<WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>> SecurityRolePropertiesTabs { get; } =
            new List<WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>>
            {
                new WidgetCollectionDataItem<PropertiesViewModels.IPropertiesTabViewModel>
                {
                    GroupName = PropertiesTabsSection.Default.ToString(),
                    DataItem = new PropertiesViewModels.PropertiesTabViewModel(TabControlSelection.GeneralTab)
                }
            };
    }
}

/*
 * Supplies fixed plugin settings: the configuration file name and the root folder name, both
 * returned as constant strings.
 */
using Workstation.ViewModel.Interfaces;

namespace Workstation.Desktop.ViewModel.ConstantData
{
    public class DesktopPluginConfig : IPluginConfiguration
    {
        public string ConfigFile
        {
            get { return "desktop.json"; }
        }

        public string RootFolder
        {
            get { return "Plugins"; }
        }
    }
}

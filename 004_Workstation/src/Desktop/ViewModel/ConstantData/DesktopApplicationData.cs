/*
 * Supplies a fixed application identity: a display name and the desktop client application type,
 * both returned as constants on every read.
 */
using Workstation.Model.Enums;
using Workstation.ViewModel.Interfaces;

namespace Workstation.Desktop.ViewModel.ConstantData
{
    public class DesktopApplicationData : IApplicationData
    {
        public string Name
        {
            get { return "CallaVia Desktop"; }
        }

        public ClientApplicationType ApplicationType
        {
            get { return ClientApplicationType.DSSApplicationDesktop; }
        }
    }
}

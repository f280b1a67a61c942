// Stand-in for the host tool's parts: the CAN settings objects, the interface selection wizard
// page and the UI type editors. Only the members the platform uses.
using System.Collections.Generic;
using System.Drawing.Design;
using System.Linq;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformObjects.Controls.InterfaceSelectionDialog.Interfaces;

namespace torneTec.PlatformObjects.Controls.InterfaceSelectionDialog.Interfaces
{
    public interface IInterfaceSelection
    {
        IList<string> AvailableChannels { get; }
        string CurrentSelection { get; }
    }
}

namespace torneTec.PlatformObjects.Controls.InterfaceSelectionWizardPage
{
    public class InterfaceSelectionWizardPage
    {
        public InterfaceSelectionWizardPage(IInterfaceSelection interfaceSelection)
        {
            InterfaceSelection = interfaceSelection;
        }

        public IInterfaceSelection InterfaceSelection { get; }
    }
}

namespace torneTec.PlatformObjects.UITypeEditors
{
    public class InterfaceSelectionUITypeEditor : UITypeEditor { }

    public class DSCANSettingsBitTimingParametersTypeEditor : UITypeEditor { }
}

namespace torneTec.PlatformObjects.CAN
{
    public class PmCANSettings : IPmCANSettings
    {
        public PmCANSettings(DeviceExtensionBase platform)
        {
        }
    }

    public class PmCANbasedDAQSettings : IPmCANbasedDAQSettings
    {
        public PmCANbasedDAQSettings(DeviceExtensionBase platform)
        {
        }
    }

    public class PmCANInterfaceSearchAttributes
    {
    }

    public class PmCANInterfaceSelection : IPmCANInterfaceSelection, IInterfaceSelection
    {
        private readonly DeviceExtensionBase platform;

        public PmCANInterfaceSelection(DeviceExtensionBase platform)
        {
            this.platform = platform;
        }

        public PmCANInterfaceSearchAttributes InterfaceSearchAttributes { get; } = new PmCANInterfaceSearchAttributes();

        public IList<string> AvailableChannels { get; private set; } = new List<string>();

        public string CurrentSelection { get; private set; }

        /// <summary>
        /// Takes the channels the device finds now; a null selection keeps the current one while
        /// it is still available, else the first channel is selected.
        /// </summary>
        public void UpdateAvailableChannelsAndCurrentSelection(string selection)
        {
            AvailableChannels = platform.Device?.Channels.ToList() ?? new List<string>();
            selection = selection ?? CurrentSelection;
            CurrentSelection = AvailableChannels.Contains(selection) ? selection : AvailableChannels.FirstOrDefault();
        }
    }
}

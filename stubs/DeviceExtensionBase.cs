// Stand-in for the host tool's parts: the platform framework's base classes, the device the host
// drives a platform through, its licence check and the general settings bases.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using torneTec.Common.BasicVarDesc;
using torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib;
using torneTec.Common.VariableFramework.RasterService.Interfaces.Provider;
using torneTec.Common.VariableFramework.VariableDescriptionModel;
using torneTec.ControlDesk.Devices.DaqProcessor;
using torneTec.ControlDesk.Devices.Raster;
using torneTec.InterfaceDefinitions.CDNGPlatformManagement;
using torneTec.MessageHandlerWrapper.Interfaces;
using torneTec.PlatformManagement.Automation;

namespace torneTec.PlatformObjects.ControlDeskPlatform
{
    public static class ControlDeskPlatform
    {
        /// <summary>
        /// The host's licence check. No licence can be had here, so every feature is refused.
        /// </summary>
        public static bool IsFeatureEnabled(string feature)
        {
            return false;
        }
    }
}

namespace torneTec.PlatformObjects
{
    /// <summary>
    /// The device of one platform: it holds the states and calls the platform's device callbacks.
    /// </summary>
    public class ExtensionDevice : IDaqProcessorCreator
    {
        private readonly DeviceExtensionBase platform;

        public ExtensionDevice(DeviceExtensionBase platform, Guid deviceGuid, int subModuleNumber)
        {
            this.platform = platform;
            DeviceGuid = deviceGuid;
            SubModuleNumber = subModuleNumber;
        }

        public Guid DeviceGuid { get; }

        public int SubModuleNumber { get; }

        /// <summary>The interface channels the device finds.</summary>
        public List<string> Channels { get; } = new List<string>();

        public ConnectionState ConnectionState { get; private set; }

        public PlugState PlugState { get; private set; }

        public MeasurementState MeasurementState { get; private set; }

        public PlatformCalibrationState CalibrationState { get; private set; }

        public PlatformProposedCalibrationState ProposedCalibrationState { get; private set; }

        public IMessageHandlerWrapper MessageHandlerWrapper { get; private set; }

        public IVariableDescriptionProvider VariableDescriptionProvider { get; private set; }

        public int DaqProcessorsCreated { get; private set; }

        public void CreateDaqProcessor(IntPtr messageHandlerWrapper, IntPtr variableDescriptionProvider)
        {
            MessageHandlerWrapper = (IMessageHandlerWrapper)GCHandle.FromIntPtr(messageHandlerWrapper).Target;
            VariableDescriptionProvider = (IVariableDescriptionProvider)GCHandle.FromIntPtr(variableDescriptionProvider).Target;
            DaqProcessorsCreated++;
        }

        private IConnectionDeviceEvents ConnectionEvents => (IConnectionDeviceEvents)platform;

        private IMeasurementDeviceEvents MeasurementEvents => (IMeasurementDeviceEvents)platform;

        private ICalibrationDeviceEvents CalibrationEvents => (ICalibrationDeviceEvents)platform;

        private bool Connected => ConnectionState == ConnectionState.Connected;

        public bool CanStartMeasurement =>
            Connected && MeasurementState == MeasurementState.Stopped && platform.IsLicenseValidForMeasurement;

        public bool CanStopMeasurement => MeasurementState == MeasurementState.Running;

        public bool CanStartOnlineCalibration =>
            Connected && CalibrationState == PlatformCalibrationState.Offline && platform.IsLicenseValidForOnlineTransition;

        public bool CanStopOnlineCalibration => CalibrationState == PlatformCalibrationState.Online;

        public void Connect()
        {
            if (Connected)
            {
                return;
            }
            ConnectionState = ConnectionState.Connected;
            PlugState = PlugState.Plugged;
            ConnectionEvents.OnPlatformPlugged();
            ConnectionEvents.OnPlatformConnected();
        }

        public void Disconnect()
        {
            if (!Connected)
            {
                return;
            }
            StopMeasurement();
            StopOnlineCalibration();
            ConnectionState = ConnectionState.Disconnected;
            PlugState = PlugState.Unplugged;
            ConnectionEvents.OnPlatformDisconnected();
            ConnectionEvents.OnPlatformUnplugged();
        }

        public void StartMeasurement()
        {
            MeasurementEvents.OnPlatformMeasurementStarting();
            if (!CanStartMeasurement)
            {
                MeasurementEvents.OnPlatformMeasurementStartingFailed();
                return;
            }
            MeasurementState = MeasurementState.Running;
            MeasurementEvents.OnPlatformMeasurementStarted();
        }

        public void StopMeasurement()
        {
            if (CanStopMeasurement)
            {
                MeasurementState = MeasurementState.Stopped;
                MeasurementEvents.OnPlatformMeasurementStopped();
            }
        }

        public void StartOnlineCalibration()
        {
            CalibrationEvents.OnPlatformOnlineCalibrationStarting();
            if (!CanStartOnlineCalibration)
            {
                CalibrationEvents.OnPlatformOnlineCalibrationStartingFailed();
                return;
            }
            CalibrationState = PlatformCalibrationState.Online;
            ProposedCalibrationState = PlatformProposedCalibrationState.Online;
            CalibrationEvents.OnPlatformOnlineCalibrationStarted();
        }

        public void StopOnlineCalibration()
        {
            if (CanStopOnlineCalibration)
            {
                CalibrationState = PlatformCalibrationState.Offline;
                ProposedCalibrationState = PlatformProposedCalibrationState.Offline;
                CalibrationEvents.OnPlatformOnlineCalibrationStopped();
            }
        }
    }

    /// <summary>
    /// The base of a platform: the host creates it, makes its device and drives it through it.
    /// </summary>
    public abstract class DeviceExtensionBase : IDisposable
    {
        private readonly List<IVDVariableDescription> variableDescriptions = new List<IVDVariableDescription>();

        protected DeviceExtensionBase()
        {
            Name = GetType().Name;
        }

        [Browsable(false)]
        public ExtensionDevice Device { get; private set; }

        [Browsable(false)]
        public bool Disposed { get; private set; }

        [Browsable(false)]
        public string Name { get; set; }

        [Browsable(false)]
        public string DisplayName => Name;

        [Browsable(false)]
        public string PoDisplayName => DisplayName;

        [Browsable(false)]
        public string UniqueName => Name;

        /// <summary>The automation type library numbers the platform types as platform management does.</summary>
        [Browsable(false)]
        public PlatformType Type => (PlatformType)ProvidedPlatformType;

        [Browsable(false)]
        public bool IsAssignable => Device != null;

        [Browsable(false)]
        public ConnectionState ConnectionState => Device?.ConnectionState ?? ConnectionState.Disconnected;

        [Browsable(false)]
        public MeasurementState MeasurementState => Device?.MeasurementState ?? MeasurementState.Stopped;

        [Browsable(false)]
        public PlatformCalibrationState CalibrationState => Device?.CalibrationState ?? PlatformCalibrationState.Offline;

        [Browsable(false)]
        public PlatformProposedCalibrationState ProposedCalibrationState =>
            Device?.ProposedCalibrationState ?? PlatformProposedCalibrationState.Offline;

        [Browsable(false)]
        public PlugState PlugState => Device?.PlugState ?? PlugState.Unplugged;

        /// <summary>The host's own wizard pages for this platform.</summary>
        [Browsable(false)]
        public List<object> WizardPages { get; } = new List<object>();

        /// <summary>Whether the host shows the experiment as changed.</summary>
        [Browsable(false)]
        public bool IsDirty { get; private set; }

        /// <summary>The properties the host's grid was told to show anew.</summary>
        [Browsable(false)]
        public List<string> UpdatedProperties { get; } = new List<string>();

        [Browsable(false)]
        public object VariableDescriptions => variableDescriptions;

        [Browsable(false)]
        public object ActiveVariableDescription { get; private set; }

        [Browsable(false)]
        public virtual string TypeInternal => Type.ToString();

        [Browsable(false)]
        public virtual string ActiveVariableDescriptionInternal =>
            Path.GetFileName((ActiveVariableDescription as IVDVariableDescription)?.FileName) ?? string.Empty;

        [Browsable(false)]
        public abstract PfmPlatformType ProvidedPlatformType { get; }

        [Browsable(false)]
        public abstract bool IsLicenseValidForMeasurement { get; }

        [Browsable(false)]
        public abstract bool IsLicenseValidForOnlineTransition { get; }

        protected abstract Guid GetDeviceGuid();

        protected abstract int GetSubModuleNumber();

        /// <summary>
        /// Makes the platform's device; a platform is created once, so a second call is refused.
        /// </summary>
        public virtual bool Create(object featureManager, object configuration)
        {
            if (Device != null)
            {
                return false;
            }
            Device = new ExtensionDevice(this, GetDeviceGuid(), GetSubModuleNumber());
            return true;
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            Disposed = true;
        }

        public virtual object[] ProvideWizardPages(WizardPurpose purpose, int commandID)
        {
            return WizardPages.ToArray();
        }

        public virtual bool HasInformation(ExtensionInformation information)
        {
            return false;
        }

        public virtual object GetInformation(ExtensionInformation information)
        {
            return null;
        }

        public abstract int OnSingleDevicePropertyChanged(string devicePropertyName);

        public abstract int OnMultipleDevicePropertiesChanged(ref string[] devicePropertyNames);

        public abstract bool SupportVariableDescription(IVariableDescriptionContainer variableDescriptionContainer);

        protected abstract IEnumerable<IRasterProvider> GetRasterProvider(IVDVariableDescription legacyVariableDescription);

        /// <summary>
        /// Makes the description the active one and gives the raster providers the platform has for it.
        /// </summary>
        public IEnumerable<IRasterProvider> ActivateVariableDescription(IVDVariableDescription description)
        {
            if (!variableDescriptions.Contains(description))
            {
                variableDescriptions.Add(description);
            }
            ActiveVariableDescription = description;
            return GetRasterProvider(description);
        }

        public bool CanStartMeasurement() => Device.CanStartMeasurement;

        public bool CanStopMeasurement() => Device.CanStopMeasurement;

        public bool CanStartOnlineCalibration() => Device.CanStartOnlineCalibration;

        public bool CanStopOnlineCalibration() => Device.CanStopOnlineCalibration;

        public void Connect() => Device.Connect();

        public void Disconnect() => Device.Disconnect();

        public void StartMeasurement() => Device.StartMeasurement();

        public void StopMeasurement() => Device.StopMeasurement();

        public void StartOnlineCalibration() => Device.StartOnlineCalibration();

        public void StopOnlineCalibration() => Device.StopOnlineCalibration();

        protected int FireEvent(EventHandler<EventArgs> handler)
        {
            handler?.Invoke(this, EventArgs.Empty);
            return 0;
        }

        protected void NotifyPlatformDirty(List<string> changedItems, string text)
        {
            IsDirty = true;
        }

        protected void Update(object obj, string propertyName)
        {
            UpdatedProperties.Add(propertyName);
        }
    }
}

namespace torneTec.PlatformObjects.Common
{
    public class BusPlatformGeneralSettings
    {
        public bool DisplayStatusInformation { get; set; }

        public bool EnablePlatform { get; set; } = true;

        public bool EnableResynchronizePlatform { get; set; }

        public bool PreferSettingsFromVariableDescription { get; set; }

        public bool ReadSettingsFromVariableDescription { get; set; }
    }
}

namespace torneTec.PlatformObjects.Common.Inheritance
{
    /// <summary>
    /// Whether the platform takes its settings, and its IP address, from a parent platform.
    /// </summary>
    public class PmInheritanceSettings : IPmInheritanceSettings
    {
        public bool InheritanceEnabled { get; set; }

        public bool IPAddressEnabled { get; set; }
    }

    public abstract class InheritanceDeviceExtensionBase : DeviceExtensionBase
    {
        [Browsable(false)]
        public PmInheritanceSettings InheritanceSettings { get; } = new PmInheritanceSettings();

        [Browsable(false)]
        public abstract string IPAddressPropertyName { get; }

        public override bool HasInformation(ExtensionInformation information)
        {
            return information == ExtensionInformation.ExtensionSupportsInheritance || base.HasInformation(information);
        }

        public override object GetInformation(ExtensionInformation information)
        {
            return information == ExtensionInformation.ExtensionSupportsInheritance ? true : base.GetInformation(information);
        }
    }

    public class InheritanceGeneralSettingsBaseMonitoringDevice : BusPlatformGeneralSettings
    {
        public InheritanceGeneralSettingsBaseMonitoringDevice(DeviceExtensionBase platform)
        {
        }

        public bool ModelIsExecutedInRealTime { get; set; }
    }
}

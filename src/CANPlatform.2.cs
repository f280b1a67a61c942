/*
 * Exposes a CAN monitoring device extension to COM automation and to a property grid, and relays
 * device callbacks as .NET events. Each explicit IPmCANMonitoringPlatform member first asks the
 * STAInvoker whether it is off the invoker's thread; if so, it binds a delegate to itself by
 * metadata name and runs that delegate through the invoker, otherwise it forwards to the matching
 * public member inside an AutomationFlag scope. The constructor builds the four settings objects
 * and a message handler wrapper. Create then passes that wrapper and a variable description
 * provider to the device's DAQ processor through GC handles. GetRasterProvider later repoints that
 * same provider at each new variable description, while the property-change callbacks and On*
 * methods carry notifications inward.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Runtime.InteropServices;
using torneTec.ControlDesk.BusDecoder.VariableFrameworkBusModel;
using torneTec.ControlDesk.BusDecoder.VariableFrameworkBusModel.Raster;
using torneTec.ControlDesk.Devices.DaqProcessor;
using torneTec.ControlDesk.Devices.Raster;
using torneTec.ControlDesk.ReentrancyLib.Sync;
using torneTec.ControlDesk.VariablesManagement.GenericFSDataAccess.Classes;
using torneTec.ControlDesk.VariablesManagement.LegacyVarDescWrapper;
using torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib;
using torneTec.InterfaceDefinitions.CDNGPlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.MessageHandlerWrapper;
using torneTec.MessageHandlerWrapper.Interfaces;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformObjects.CAN;
using torneTec.PlatformObjects.Common.Inheritance;
using torneTec.PlatformObjects.Controls.InterfaceSelectionDialog.Interfaces;
using torneTec.PlatformObjects.Controls.InterfaceSelectionWizardPage;
using torneTec.PlatformObjects.ControlDeskPlatform;
using torneTec.PlatformObjects.UITypeEditors;
using torneTec.Visualization;
using torneTec.Visualization.PropertyGrid;
using Capabilities = torneTec.PlatformManagement.Automation.Capabilities;
using static torneTec.Common.Automation.STAInvoker;
using torneTec.Common.Automation;

namespace torneTec.PlatformObjects
{
    /// <summary>
    /// COM-visible with a fixed class GUID and IPmCANMonitoringPlatform as default interface, so
    /// late-bound COM clients reach the explicit members in the first region; renaming or
    /// reordering that interface changes what those clients see.
    /// </summary>
    [ComVisible(true)]
    [ComDefaultInterface(typeof(IPmCANMonitoringPlatform))]
    [Guid("B02F2B4A-B30C-4049-BBC8-E6040EF72ABD")]
    [Configure(false)]
    public class CANPlatform : InheritanceDeviceExtensionBase, IPmCANMonitoringPlatform, IPlatformCalibration,
        IPlatformMeasurement, IConnectionEvents, ICalibrationEvents, IMeasurementEvents, IConnectionDeviceEvents,
        ICalibrationDeviceEvents, IMeasurementDeviceEvents
    {
        /// <summary>
        /// Mark the experiment as dirty, to indicate to the user, that the experiment has been reconfigured because of the CAN/LIN striping
        /// </summary>
        private const string CmdMarkExperimentAsDirty = "Command_MarkExperimentAsDirty";

        /// <summary>
        /// Identifies the device property that contains the inherited ip addressed to search attributes.
        /// </summary>
        private const string DevPropSearchAttributesIpAddressesInherited =
            "CANInterface_SearchAttributes_IpAddresses_Inherited";

        /// <summary>
        /// Message owner type of a device.
        /// </summary>
        private const int MessageOwnerTypeDevice = 6;

        /// <summary>
        /// Sub module number of the CAN platform.
        /// </summary>
        private const int SubModuleCan = 60;

        /// <summary>
        /// Created once in the constructor with a back-reference to this platform, returned by the
        /// public and automation getters, and set to null only in Dispose(true).
        /// </summary>
        private PmCANSettings canSettings = null;
        private PmCANInterfaceSelection canInterfaceSelection = null;
        private PmCANbasedDAQSettings canBasedDAQSettings = null;
        private PmCANMonitoringGeneralSettings generalSettings = null;

        /// <summary>
        /// Built in the constructor from the device owner type and the CAN sub-module number, and
        /// handed to the DAQ processor in Create.
        /// </summary>
        private IMessageHandlerWrapper messageHandlerWrapper;

        #region IPmCANMonitoringPlatform Members


        /// <summary>
        /// Every getter in this region follows one pattern: off the invoker's thread, marshal a
        /// call to this very member; otherwise forward to the public member of the same name.
        /// </summary>
        object IPmCANMonitoringPlatform.ActiveVariableDescription
        {
            get
            {
                // use correct thread
                if (m_STAInvoker.InvokeRequired)
                {
                    // The string must equal the explicit member's metadata name, namespace
                    // included; CreateDelegate throws ArgumentException at run time if the
                    // interface or namespace is renamed and this literal is not updated.
                    var call =
                        (STACallWrapper<object>)
                        Delegate.CreateDelegate(typeof(STACallWrapper<object>), this,
                                                "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_ActiveVariableDescription");
                    // The delegate targets this explicit getter, so the marshalled call comes back
                    // through the same member on the invoker's thread and then takes the direct
                    // branch below.
                    return m_STAInvoker.Call(call);
                }
                else
                {
                    // The AutomationFlag scope is disposed when the forwarded call returns or
                    // throws, so it spans exactly the inner call.
                    using (new AutomationFlag())
                    {
                        return ActiveVariableDescription;
                    }
                }
            }
        }

        /// <summary>
        /// PmCANSettings is returned through its IPmCANSettings interface; after Dispose(true) this
        /// yields null.
        /// </summary>
        IPmCANSettings IPmCANMonitoringPlatform.CANSettings
        {
            get
            {
                // use correct thread
                if (m_STAInvoker.InvokeRequired)
                {
                    var call =
                        (STACallWrapper<IPmCANSettings>)
                        Delegate.CreateDelegate(typeof(STACallWrapper<IPmCANSettings>), this,
                                                "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_CANSettings");
                    return m_STAInvoker.Call(call);
                }
                else
                {
                    using (new AutomationFlag())
                    {
                        return CANSettings;
                    }
                }
            }
        }

        PlatformCalibrationState IPmCANMonitoringPlatform.CalibrationState
        {
            get
            {
                // use correct thread
                if (m_STAInvoker.InvokeRequired)
                {
                    var call =
                        (STACallWrapper<PlatformCalibrationState>)
                        Delegate.CreateDelegate(typeof(STACallWrapper<PlatformCalibrationState>), this,
                                                "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_CalibrationState");
                    return m_STAInvoker.Call(call);
                }
                else
                {
                    using (new AutomationFlag())
                    {
                        return CalibrationState;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike its neighbours this getter has no thread comment, but it follows the same
        /// marshal-or-forward pattern.
        /// </summary>
        Capabilities IPmCANMonitoringPlatform.Capabilities
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    var call =
                        (STACallWrapper<Capabilities>)
                        Delegate.CreateDelegate(typeof (STACallWrapper<Capabilities>), this,
                                                "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_Capabilities");
                    return m_STAInvoker.Call(call);
                }
                else
                {
                    using (new AutomationFlag())
                    {
                        // Forwards to the public Capabilities, which reports only
                        // CanStartOnlineCalibration whatever the current state.
                        return Capabilities;
                    }
                }
            }
        }

        ConnectionState IPmCANMonitoringPlatform.ConnectionState
        {
            get
            {
                // use correct thread
                if (m_STAInvoker.InvokeRequired)
                {
                    var call =
                        (STACallWrapper<ConnectionState>)
                        Delegate.CreateDelegate(typeof (STACallWrapper<ConnectionState>), this,
                                                "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_ConnectionState");
                    return m_STAInvoker.Call(call);
                }
                else
                {
                    using (new AutomationFlag())
                    {
                        return ConnectionState;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the CAN-based DAQ settings object created in the constructor, typed as its
        /// automation interface.
        /// </summary>
        IPmCANbasedDAQSettings IPmCANMonitoringPlatform.DAQSettings
        {
            get
            {
                // use correct thread
                if (m_STAInvoker.InvokeRequired)
                {
                    var call =
                        (STACallWrapper<IPmCANbasedDAQSettings>)
                        Delegate.CreateDelegate(typeof (STACallWrapper<IPmCANbasedDAQSettings>), this,
                                                "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_DAQSettings");
                    return m_STAInvoker.Call(call);
                }
                else
                {
                    using (new AutomationFlag())
                    {
                        return DAQSettings;
                    }
                }
            }
        }

        string IPmCANMonitoringPlatform.DisplayName
        {
            get
            {
                // use correct thread
                if (m_STAInvoker.InvokeRequired)
                {
                    var call =
                        (STACallWrapper<string>)
                        Delegate.CreateDelegate(typeof (STACallWrapper<string>), this,
                                                "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_DisplayName");
                    return m_STAInvoker.Call(call);
                }
                else
                {
                    using (new AutomationFlag())
                    {
                        return DisplayName;
                    }
                }
            }
        }

        IPmCANMonitoringGeneralSettings IPmCANMonitoringPlatform.GeneralSettings
        {
            get
            {
                // use correct thread
                if (m_STAInvoker.InvokeRequired)
                {
                    var call =
                        (STACallWrapper<IPmCANMonitoringGeneralSettings>)
                        Delegate.CreateDelegate(typeof (STACallWrapper<IPmCANMonitoringGeneralSettings>), this,
                                                "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_GeneralSettings");
                    return m_STAInvoker.Call(call);
                }
                else
                {
                    using (new AutomationFlag())
                    {
                        return GeneralSettings;
                    }
                }
            }
        }

        IPmInheritanceSettings IPmCANMonitoringPlatform.InheritanceSettings
        {
            get
            {
                // use correct thread
                if (m_STAInvoker.InvokeRequired)
                {
                    var call =
                        (STACallWrapper<IPmInheritanceSettings>)
                        Delegate.CreateDelegate(typeof (STACallWrapper<IPmInheritanceSettings>), this,
                                                "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_InheritanceSettings");
                    return m_STAInvoker.Call(call);
                }
                else
                {
                    using (new AutomationFlag())
                    {
                        return InheritanceSettings;
                    }
                }
            }
        }

        /// <summary>
        /// Reading this through automation also refreshes the channel list, because the public
        /// getter calls UpdateAvailableChannelsAndCurrentSelection before returning.
        /// </summary>
        IPmCANInterfaceSelection IPmCANMonitoringPlatform.InterfaceSelection
        {
            get
            {
                // use correct thread
                if (m_STAInvoker.InvokeRequired)
                {
                    var call =
                        (STACallWrapper<IPmCANInterfaceSelection>)
                        Delegate.CreateDelegate(typeof (STACallWrapper<IPmCANInterfaceSelection>), this,
                                                "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_InterfaceSelection");
                    return m_STAInvoker.Call(call);
                }
                else
                {
                    using (new AutomationFlag())
                    {
                        // The refresh inside InterfaceSelection runs here on the invoker's thread,
                        // inside the AutomationFlag scope.
                        return InterfaceSelection;
                    }
                }
            }
        }

        /// <summary>
        /// IsAssignable, PlugState, Name and the other state getters are not declared here; their
        /// values come from the base class through these forwards.
        /// </summary>
        bool IPmCANMonitoringPlatform.IsAssignable
        {
            get
            {
                // use correct thread
                if (m_STAInvoker.InvokeRequired)
                {
                    var call =
                        (STACallWrapper<bool>)
                        Delegate.CreateDelegate(typeof (STACallWrapper<bool>), this,
                                                "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_IsAssignable");
                    return m_STAInvoker.Call(call);
                }
                else
                {
                    using (new AutomationFlag())
                    {
                        return IsAssignable;
                    }
                }
            }
        }

        MeasurementState IPmCANMonitoringPlatform.MeasurementState
        {
            get
            {
                // use correct thread
                if (m_STAInvoker.InvokeRequired)
                {
                    var call =
                        (STACallWrapper<MeasurementState>)
                        Delegate.CreateDelegate(typeof (STACallWrapper<MeasurementState>), this,
                                                "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_MeasurementState");
                    return m_STAInvoker.Call(call);
                }
                else
                {
                    using (new AutomationFlag())
                    {
                        return MeasurementState;
                    }
                }
            }
        }

        string IPmCANMonitoringPlatform.Name
        {
            get
            {
                // use correct thread
                if (m_STAInvoker.InvokeRequired)
                {
                    var call =
                        (STACallWrapper<string>)
                        Delegate.CreateDelegate(typeof (STACallWrapper<string>), this,
                                                "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_Name");
                    return m_STAInvoker.Call(call);
                }
                else
                {
                    using (new AutomationFlag())
                    {
                        return Name;
                    }
                }
            }
        }

        PlugState IPmCANMonitoringPlatform.PlugState
        {
            get
            {
                // use correct thread
                if (m_STAInvoker.InvokeRequired)
                {
                    var call =
                        (STACallWrapper<PlugState>)
                        Delegate.CreateDelegate(typeof (STACallWrapper<PlugState>), this,
                                                "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_PlugState");
                    return m_STAInvoker.Call(call);
                }
                else
                {
                    using (new AutomationFlag())
                    {
                        return PlugState;
                    }
                }
            }
        }

        PlatformProposedCalibrationState IPmCANMonitoringPlatform.ProposedCalibrationState
        {
            get
            {
                // use correct thread
                if (m_STAInvoker.InvokeRequired)
                {
                    var call =
                        (STACallWrapper<PlatformProposedCalibrationState>)
                        Delegate.CreateDelegate(typeof (STACallWrapper<PlatformProposedCalibrationState>), this,
                                                "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_ProposedCalibrationState");
                    return m_STAInvoker.Call(call);
                }
                else
                {
                    using (new AutomationFlag())
                    {
                        return ProposedCalibrationState;
                    }
                }
            }
        }

        PlatformType IPmCANMonitoringPlatform.Type
        {
            get
            {
                // use correct thread
                if (m_STAInvoker.InvokeRequired)
                {
                    var call =
                        (STACallWrapper<PlatformType>)
                        Delegate.CreateDelegate(typeof (STACallWrapper<PlatformType>), this,
                                                "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_Type");
                    return m_STAInvoker.Call(call);
                }
                else
                {
                    using (new AutomationFlag())
                    {
                        return Type;
                    }
                }
            }
        }

        string IPmCANMonitoringPlatform.UniqueName
        {
            get
            {
                // use correct thread
                if (m_STAInvoker.InvokeRequired)
                {
                    var call =
                        (STACallWrapper<string>)
                        Delegate.CreateDelegate(typeof (STACallWrapper<string>), this,
                                                "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_UniqueName");
                    return m_STAInvoker.Call(call);
                }
                else
                {
                    using (new AutomationFlag())
                    {
                        return UniqueName;
                    }
                }
            }
        }

        object IPmCANMonitoringPlatform.VariableDescriptions
        {
            get
            {
                // use correct thread
                if (m_STAInvoker.InvokeRequired)
                {
                    var call =
                        (STACallWrapper<object>)
                        Delegate.CreateDelegate(typeof (STACallWrapper<object>), this,
                                                "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_VariableDescriptions");
                    return m_STAInvoker.Call(call);
                }
                else
                {
                    using (new AutomationFlag())
                    {
                        return VariableDescriptions;
                    }
                }
            }
        }

        /// <summary>
        /// The query methods use the same typed wrapper as the getters and return the forwarded
        /// bool unchanged.
        /// </summary>
        bool IPmCANMonitoringPlatform.CanStartMeasurement()
        {
            // use correct thread
            if (m_STAInvoker.InvokeRequired)
            {
                var call =
                    (STACallWrapper<bool>)
                    Delegate.CreateDelegate(typeof (STACallWrapper<bool>), this,
                                            "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.CanStartMeasurement");
                return m_STAInvoker.Call(call);
            }
            else
            {
                using (new AutomationFlag())
                {
                    return CanStartMeasurement();
                }
            }
        }

        bool IPmCANMonitoringPlatform.CanStartOnlineCalibration()
        {
            // use correct thread
            if (m_STAInvoker.InvokeRequired)
            {
                var call =
                    (STACallWrapper<bool>)
                    Delegate.CreateDelegate(typeof (STACallWrapper<bool>), this,
                                            "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.CanStartOnlineCalibration");
                return m_STAInvoker.Call(call);
            }
            else
            {
                using (new AutomationFlag())
                {
                    return CanStartOnlineCalibration();
                }
            }
        }

        bool IPmCANMonitoringPlatform.CanStopMeasurement()
        {
            // use correct thread
            if (m_STAInvoker.InvokeRequired)
            {
                var call =
                    (STACallWrapper<bool>)
                    Delegate.CreateDelegate(typeof (STACallWrapper<bool>), this,
                                            "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.CanStopMeasurement");
                return m_STAInvoker.Call(call);
            }
            else
            {
                using (new AutomationFlag())
                {
                    return CanStopMeasurement();
                }
            }
        }

        bool IPmCANMonitoringPlatform.CanStopOnlineCalibration()
        {
            // use correct thread
            if (m_STAInvoker.InvokeRequired)
            {
                var call =
                    (STACallWrapper<bool>)
                    Delegate.CreateDelegate(typeof (STACallWrapper<bool>), this,
                                            "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.CanStopOnlineCalibration");
                return m_STAInvoker.Call(call);
            }
            else
            {
                using (new AutomationFlag())
                {
                    return CanStopOnlineCalibration();
                }
            }
        }

        /// <summary>
        /// Void actions use STACallWrapperVoid and, unlike the getters and queries, run the
        /// marshalled call under the tool-automation lock.
        /// </summary>
        void IPmCANMonitoringPlatform.Connect()
        {
            // use correct thread
            if (m_STAInvoker.InvokeRequired)
            {
                var call =
                    (STACallWrapperVoid)
                    Delegate.CreateDelegate(typeof (STACallWrapperVoid), this,
                                            "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.Connect");
                // The lock is taken on the calling thread and held until the invoker returns, so
                // one automation action cannot interleave with another that uses the same lock.
                StaInvokerDecoration(() => m_STAInvoker.Call(call));
            }
            else
            {
                using (new AutomationFlag())
                {
                    // On the invoker's thread no lock is taken here; only the marshalled branch is
                    // wrapped by StaInvokerDecoration.
                    Connect();
                }
            }
        }

        void IPmCANMonitoringPlatform.Disconnect()
        {
            // use correct thread
            if (m_STAInvoker.InvokeRequired)
            {
                var call =
                    (STACallWrapperVoid)
                    Delegate.CreateDelegate(typeof (STACallWrapperVoid), this,
                                            "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.Disconnect");

                StaInvokerDecoration(() => m_STAInvoker.Call(call));

            }
            else
            {
                using (new AutomationFlag())
                {
                    Disconnect();
                }
            }
        }

        /// <summary>
        /// StartMeasurement, StopMeasurement and the calibration actions repeat the Connect
        /// pattern, each binding to its own explicit member name.
        /// </summary>
        void IPmCANMonitoringPlatform.StartMeasurement()
        {
            // use correct thread
            if (m_STAInvoker.InvokeRequired)
            {
                var call =
                    (STACallWrapperVoid)
                    Delegate.CreateDelegate(typeof (STACallWrapperVoid), this,
                                            "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.StartMeasurement");

                StaInvokerDecoration(() => m_STAInvoker.Call(call));
            }
            else
            {
                using (new AutomationFlag())
                {
                    StartMeasurement();
                }
            }
        }

        void IPmCANMonitoringPlatform.StartOnlineCalibration()
        {
            // use correct thread
            if (m_STAInvoker.InvokeRequired)
            {
                var call =
                    (STACallWrapperVoid)
                    Delegate.CreateDelegate(typeof (STACallWrapperVoid), this,
                                            "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.StartOnlineCalibration");

                StaInvokerDecoration(() => m_STAInvoker.Call(call));
            }
            else
            {
                using (new AutomationFlag())
                {
                    StartOnlineCalibration();
                }
            }
        }

        void IPmCANMonitoringPlatform.StopMeasurement()
        {
            // use correct thread
            if (m_STAInvoker.InvokeRequired)
            {
                var call =
                    (STACallWrapperVoid)
                    Delegate.CreateDelegate(typeof (STACallWrapperVoid), this,
                                            "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.StopMeasurement");
                StaInvokerDecoration(() => m_STAInvoker.Call(call));
            }
            else
            {
                using (new AutomationFlag())
                {
                    StopMeasurement();
                }
            }
        }

        void IPmCANMonitoringPlatform.StopOnlineCalibration()
        {
            // use correct thread
            if (m_STAInvoker.InvokeRequired)
            {
                var call =
                    (STACallWrapperVoid)
                    Delegate.CreateDelegate(typeof (STACallWrapperVoid), this,
                                            "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.StopOnlineCalibration");
                StaInvokerDecoration(() => m_STAInvoker.Call(call));
            }
            else
            {
                using (new AutomationFlag())
                {
                    StopOnlineCalibration();
                }
            }
        }

        #endregion

        /// <summary>
        /// Going online is allowed only when the platform's feature check accepts this feature key;
        /// the key string must match the feature name the check knows.
        /// </summary>
        public override bool IsLicenseValidForOnlineTransition
        {
            get { return ControlDeskPlatform.ControlDeskPlatform.IsFeatureEnabled("PlatformManagement.BusDeviceStartOnline"); }
        }

        /// <summary>
        /// Same check as the online transition, but with the measurement feature key.
        /// </summary>
        public override bool IsLicenseValidForMeasurement
        {
            get { return ControlDeskPlatform.ControlDeskPlatform.IsFeatureEnabled("PlatformManagement.BusDeviceStartMeasurement"); }
        }

        /// <summary>
        /// Runs the given action while holding the tool automation lock.
        /// </summary>
        private void StaInvokerDecoration(Action action)
        {
            // The using block disposes the lock after the action returns or throws, so an
            // exception from the marshalled call does not leave the lock held.
            using (ReentrancyLock.GetToolautomationLock())
            {
                action();
            }
        }

        /// <summary>
        /// One invoker per platform instance, shared by every explicit automation member.
        /// </summary>
        private STAInvoker m_STAInvoker = new STAInvoker();

        /// <summary>
        /// Converts the legacy variable description passed to GetRasterProvider into its modern
        /// form; SupportVariableDescription builds its own facade instead of using this one.
        /// </summary>
        private readonly LegacyVarDescFacade legacyVarDescFacade = new LegacyVarDescFacade();
        /// <summary>
        /// Created once per instance, passed to the DAQ processor in Create, and mutated in
        /// GetRasterProvider, so whatever keeps this object sees the last assigned description and
        /// raster provider.
        /// </summary>
        private readonly IVariableDescriptionProvider provider = VariableDescriptionProviderFactory.CreateVariableDescriptionProvider();

        public CANPlatform()
        {
            // Field initializers have already set these four fields to null, so the block runs on
            // every construction and each settings object gets this platform as owner.
            if (canSettings == null)
            {
                canSettings = new PmCANSettings(this);
                canInterfaceSelection = new PmCANInterfaceSelection(this);
                canBasedDAQSettings = new PmCANbasedDAQSettings(this);
                generalSettings = new PmCANMonitoringGeneralSettings(this);
            }
            var factory = new MessageHandlerWrapperFactory();
            // The display name is passed as a delegate rather than a string, so the wrapper reads
            // PoDisplayName whenever it calls it instead of a value captured at construction.
            messageHandlerWrapper = factory.Create(MessageOwnerTypeDevice, SubModuleCan, ()=> PoDisplayName);
        }

        /// <summary>
        /// The DAQ processor is created only after the base creation succeeds; on failure the base
        /// result is returned without touching the device.
        /// </summary>
        public override bool Create(object featureManager, object configuration)
        {
            var result = base.Create(featureManager, configuration);

            if (result == true)
            {
                // Passes the instance fields, the same message handler wrapper and provider that
                // GetRasterProvider later updates.
                CreateDaqProcessor(messageHandlerWrapper, provider);
            }

            return result;
        }

        /// <summary>
        /// Override of base class Dispose() method.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Returns early once disposed, so a second Dispose call does not reach the base again.
            if (Disposed)
            {
                return;
            }


            // Managed references are dropped only on an explicit dispose; the finalizer path
            // leaves them to the garbage collector. Afterwards the settings getters return null.
            if (disposing)
            {
                canSettings = null;
                canInterfaceSelection = null;
                canBasedDAQSettings = null;
                generalSettings = null;
                messageHandlerWrapper = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// GCHandle.Alloc pins neither object but keeps each alive and yields an IntPtr that the
        /// device side can turn back into the object with GCHandle.FromIntPtr.
        /// </summary>
        private void CreateDaqProcessor(IMessageHandlerWrapper messageHandlerWrapper, IVariableDescriptionProvider variableDescriptionProvider)
        {
            var messageHandlerWrapperHandle = GCHandle.Alloc(messageHandlerWrapper);
            var variableDescriptionProviderHandle = GCHandle.Alloc(variableDescriptionProvider);

            try
            {
                // If the device does not implement IDaqProcessorCreator, no DAQ processor is
                // created, but the handles are still freed below.
                var creator = this.Device as IDaqProcessorCreator;

                if (creator != null)
                {
                    creator.CreateDaqProcessor(GCHandle.ToIntPtr(messageHandlerWrapperHandle), GCHandle.ToIntPtr(variableDescriptionProviderHandle));
                }
            }
            finally
            {
                // Both handles are freed right after the call, so the pointers are only valid
                // while CreateDaqProcessor runs; the callee must resolve them before returning
                // rather than keep the raw pointers.
                messageHandlerWrapperHandle.Free();
                variableDescriptionProviderHandle.Free();
            }
        }

        /// <summary>
        /// Returns the Guid of the CAN platform extension device.
        /// </summary>
        protected override Guid GetDeviceGuid()
        {
            return new Guid("D21EC9F4-FDD6-45D6-B49D-A33AFAAE8112");
        }

        /// <summary>
        /// Returns the Platform Type of the device extension.
        /// </summary>
        [Browsable(false)]
        public override PfmPlatformType ProvidedPlatformType
        {
            get { return PfmPlatformType.CANDevices; }
        }

        /// <summary>
        /// Get the capabilities interface for DotNET API.
        /// </summary>
        [Browsable(false)]
        public Capabilities Capabilities
        {
            get
            {
                // A fixed flag, so automation clients are told online calibration can be started
                // regardless of connection or license state.
                return Capabilities.CanStartOnlineCalibration;
            }
        }

        /// <summary>
        /// Returns the module number.
        /// </summary>
        protected override int GetSubModuleNumber()
        {
            // The same sub-module constant given to the message handler wrapper in the
            // constructor.
            return SubModuleCan;
        }

        /// <summary>
        /// Configures and Returns wizard pages.
        /// </summary>
        /// <param name="purpose">Reason why the wizard pages are requested.</param>
        /// <param name="commandID">Identifies the command the child node is activated by.</param>
        /// <returns>Platform wizard pages.</returns>
        public override object[] ProvideWizardPages(WizardPurpose purpose, int commandID)
        {
            object[] wizardPages = null;

            // Only the add-device wizard gets the extra interface selection page; every other
            // purpose returns the base pages unchanged.
            if (purpose == WizardPurpose.AddDevice)
            {
                object[] baseWizardPages = base.ProvideWizardPages(purpose, commandID);
                // One slot larger than the base pages so the interface page can go first; for
                // example 3 base pages give a 4-element array with the interface page at index 0
                // and the base pages at 1 to 3.
                wizardPages = new object[baseWizardPages.Length + 1];
                wizardPages[0] = new InterfaceSelectionWizardPage(canInterfaceSelection);
                baseWizardPages.CopyTo(wizardPages, 1);
            }
            else
            {
                wizardPages = base.ProvideWizardPages(purpose, commandID);
            }

            return wizardPages;
        }

        /// <summary>
        /// Provides the name of the property that contains the ip addresses of the platform.
        /// </summary>
        [Browsable(false)]
        public override string IPAddressPropertyName
        {
            // Points the base at the inherited search-attribute IP address property.
            get { return DevPropSearchAttributesIpAddressesInherited; }
        }

        #region Browsable properties from base inheritance

        /// <summary>
        /// Overridden only to attach Browsable(true); the value is the base value unchanged.
        /// </summary>
        [Browsable(true)]
        public override string TypeInternal
        {
            get
            {
                return base.TypeInternal;
            }
        }

        /// <summary>
        /// Same as TypeInternal: made browsable here, value taken from the base.
        /// </summary>
        [Browsable(true)]
        public override string ActiveVariableDescriptionInternal
        {
            get
            {
                return base.ActiveVariableDescriptionInternal;
            }
        }

        #endregion


        #region Public properties

        /// <summary>
        /// Gets interface selection object.
        /// </summary>
        [Browsable(false)]
        public PmCANInterfaceSelection InterfaceSelection
        {
            get
            {
                // Every read refreshes available channels and the current selection first, so
                // repeated reads repeat that work; InterfaceSelectionForPropertyGrid returns the
                // same object without refreshing.
                canInterfaceSelection.UpdateAvailableChannelsAndCurrentSelection(null);
                return canInterfaceSelection;
            }
        }

        [Browsable(false)]
        public bool InterfaceSearchAttributesEnabled
        {
            get
            {
                // True only while disconnected and when IP address inheritance is not in effect.
                // For example: disconnected, inheritance on, IPAddressEnabled true gives false;
                // disconnected with inheritance off gives true; connected always gives false.
                return (ConnectionState == ConnectionState.Disconnected) &&
                       ((InheritanceSettings.InheritanceEnabled == false) ||
                        (InheritanceSettings.InheritanceEnabled && !InheritanceSettings.IPAddressEnabled));
            }
        }

        /// <summary>
        /// Its DependencyInvokeBinding ties this property to InterfaceSearchAttributesEnabled being
        /// true, and the getter hands out the search attributes held by the interface selection
        /// object.
        /// </summary>
        [LocalizableCategory("Category_CANInterfaceSelection_DisplayString",
                            "torneTec.PlatformObjects.CAN.Resources.CanResources",
                            "torneTec.PlatformBase", 29010)]
        [LocalizableDisplayName("Property_CANInterfaceSelection_SearchAttributes_DisplayString",
                                "torneTec.PlatformObjects.CAN.Resources.CanResources",
                                "torneTec.PlatformBase")]
        [LocalizableDescription("Property_CANInterfaceSelection_SearchAttributes_Description",
                                "torneTec.PlatformObjects.CAN.Resources.CanResources",
                                "torneTec.PlatformBase")]
        [DependencyInvokeBinding("InterfaceSearchAttributesEnabled", true)]
        [ExpandableStyle(ExpandableStyle.Flat)]
        [HelpID(50491874)]
        public PmCANInterfaceSearchAttributes InterfaceSearchAttributes
        {
            get { return canInterfaceSelection.InterfaceSearchAttributes; }
        }

        /// <summary>
        /// Bound to ConnectionState being Disconnected, and returns the selection object without
        /// the refresh that InterfaceSelection performs.
        /// </summary>
        [LocalizableCategory("Category_CANInterfaceSelection_DisplayString",
                             "torneTec.PlatformObjects.CAN.Resources.CanResources",
                             "torneTec.PlatformBase", 29000)]
        [LocalizableDisplayName("Property_CANInterfaceSelection_DisplayString",
                                "torneTec.PlatformObjects.CAN.Resources.CanResources",
                                "torneTec.PlatformBase")]
        [LocalizableDescription("Property_CANInterfaceSelection_Description",
                                "torneTec.PlatformObjects.CAN.Resources.CanResources",
                                "torneTec.PlatformBase")]
        [HelpID(50356226)]
        [Editor(typeof(InterfaceSelectionUITypeEditor), typeof(UITypeEditor))]
        [DependencyInvokeBinding("ConnectionState", ConnectionState.Disconnected)]
        public PmCANInterfaceSelection InterfaceSelectionForPropertyGrid
        {
            get { return canInterfaceSelection; }
        }

        /// <summary>
        /// Gets a object containing all CAN bus settings.
        /// </summary>

        [LocalizableCategory("Category_CANSettings_DisplayString",
            "torneTec.PlatformObjects.CAN.Resources.CanResources",
            "torneTec.PlatformBase", 28000)]
        [LocalizableDisplayName("Property_CANSettings_DisplayString",
                                "torneTec.PlatformObjects.CAN.Resources.CanResources",
                                "torneTec.PlatformBase")]
        [LocalizableDescription("Property_CANSettings_Description",
                                "torneTec.PlatformObjects.CAN.Resources.CanResources",
                                "torneTec.PlatformBase")]
        [Editor(typeof(DSCANSettingsBitTimingParametersTypeEditor), typeof(UITypeEditor))]
        [DependencyInvokeBinding("ConnectionState", ConnectionState.Disconnected)]
        [HelpID(50491408)]
        public PmCANSettings CANSettings
        {
            get { return canSettings; }
        }

        [LocalizableCategory("IDS_CATEGORY_DAQSETTINGS", "torneTec.PlatformObjects.CAN.Resources.CanBasedDaqResources", "torneTec.PlatformBase", 27000)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        [HelpID(50491409)]
        public PmCANbasedDAQSettings DAQSettings
        {
            get { return canBasedDAQSettings; }
        }

        /// <summary>
        /// Exposed as an interface type, though the field holds a PmCANMonitoringGeneralSettings
        /// created in the constructor.
        /// </summary>
        [LocalizableCategory("IDS_CATEGORY_GENERAL_SETTINGS", "torneTec.PlatformObjects.Common.Resources.CommonResources", "torneTec.PlatformBase", -10000)]
        [HelpID(1323)]
        [ExpandableStyle(ExpandableStyle.Tree)]
        [TypeConverter(typeof(ExpandableObjectConverter))]
        public IPmCANMonitoringGeneralSettings GeneralSettings
        {
            get { return generalSettings; }
        }

        #endregion

        #region Methods

        public void UpdateXGridProperty(string interfacePropertyName)
        {
            // Asks the base to refresh the named property on this object.
            base.Update(this, interfacePropertyName);
        }

        public string DevicePropertyNameToInterfacePropertyName(string devicePropertyName)
        {
            return (string.Empty);
        }

        public override int OnSingleDevicePropertyChanged(string devicePropertyName)
        {
            // Mark the platform as dirty, to indicate to the user, that the platform configuration had been reconfigured because of the CAN/LIN striping
            if (CmdMarkExperimentAsDirty == devicePropertyName)
            {
                // The marker command is matched by exact, case-sensitive string equality; it
                // raises a dirty notification with an empty list and an empty string instead of a
                // property update.
                NotifyPlatformDirty(new List<string>(), string.Empty);
            }
            else
            {
                // Any other name goes through the name mapping, and only a non-empty mapped name
                // reaches UpdateXGridProperty.
                var iPropName = DevicePropertyNameToInterfacePropertyName(devicePropertyName);

                if (string.Empty != iPropName)
                {
                    UpdateXGridProperty(iPropName);
                }
            }

            // Reports 0 whichever branch ran.
            return 0;
        }

        /// <summary>
        /// The array is read in order and not modified; unlike the single-property callback, the
        /// dirty-marker command is not special-cased here and goes through the name mapping like
        /// any other name.
        /// </summary>
        public override int OnMultipleDevicePropertiesChanged(ref string[] devicePropertyNames)
        {
            foreach (string name in devicePropertyNames)
            {
                var iPropName = DevicePropertyNameToInterfacePropertyName(name);

                if (string.Empty != iPropName)
                {
                    UpdateXGridProperty(iPropName);
                }
            }

            return 0;
        }

        #endregion

        #region IConnectionEvents Members

        /// <summary>
        /// The event members in these regions are raised through FireEvent in the On* methods
        /// below, whose int result is returned to the caller.
        /// </summary>
        public event EventHandler<EventArgs> PlatformConnected;

        public event EventHandler<EventArgs> PlatformDisconnected;

        public event EventHandler<EventArgs> PlatformPlugged;

        public event EventHandler<EventArgs> PlatformUnplugged;

        #endregion

        #region IMeasurementEvents Members

        public event EventHandler<EventArgs> PlatformMeasurementDataLost;

        public event EventHandler<EventArgs> PlatformMeasurementStarted;

        public event EventHandler<EventArgs> PlatformMeasurementStarting;

        public event EventHandler<EventArgs> PlatformMeasurementStartingFailed;

        public event EventHandler<EventArgs> PlatformMeasurementStopped;

        /// <summary>
        /// The only event here with its own handler type;
        /// OnPlatformMeasurementBufferOverflowDetected raises it with a timestamp instead of going
        /// through FireEvent.
        /// </summary>
        public event MeasurementEventHandler PlatformMeasurementDataLossDetected;

        #endregion

        /// <summary>
        /// Fires the CANPlatform connected event.
        /// </summary>
        /// <returns>0 if success</returns>
        public int OnPlatformConnected()
        {
            // Returns whatever FireEvent reports, which the summary documents as 0 on success.
            return FireEvent(PlatformConnected);
        }

        /// <summary>
        /// Fires the CANPlatform disconnected event.
        /// </summary>
        /// <returns>0 if success</returns>
        public int OnPlatformDisconnected()
        {
            return FireEvent(PlatformDisconnected);
        }

        public int OnPlatformPlugged()
        {
            return FireEvent(PlatformPlugged);
        }

        public int OnPlatformUnplugged()
        {
            return FireEvent(PlatformUnplugged);
        }

        public int OnPlatformMeasurementDataLost()
        {
            return FireEvent(PlatformMeasurementDataLost);
        }

        /// <summary>
        /// Fires the CANPlatform measurement started event.
        /// </summary>
        /// <returns>0 if success</returns>
        public int OnPlatformMeasurementStarted()
        {
            return FireEvent(PlatformMeasurementStarted);
        }

        /// <summary>
        /// Fires the CANPlatform measurement starting event.
        /// </summary>
        /// <returns>0 if success</returns>
        public int OnPlatformMeasurementStarting()
        {
            return FireEvent(PlatformMeasurementStarting);
        }

        public int OnPlatformMeasurementStartingFailed()
        {
            return FireEvent(PlatformMeasurementStartingFailed);
        }

        /// <summary>
        /// Fires the CANPlatform measurement stopped event.
        /// </summary>
        /// <returns>0 if success</returns>
        public int OnPlatformMeasurementStopped()
        {
            return FireEvent(PlatformMeasurementStopped);
        }

        /// <summary>
        /// Fires the measurement buffer overflow event.
        /// </summary>
        /// <returns>0 if success</returns>
        public int OnPlatformMeasurementBufferOverflowDetected(double timestamp)
        {
            // With no subscribers nothing is raised and 0 is still returned.
            if (null != PlatformMeasurementDataLossDetected)
            {
                var delegates = PlatformMeasurementDataLossDetected.GetInvocationList();

                // Subscribers are called one by one in invocation order, each with its own
                // MeasurementEventArgs carrying the same timestamp; an exception from one stops
                // the loop and propagates to the caller.
                foreach (MeasurementEventHandler d in delegates)
                {
                    d(this, new MeasurementEventArgs(timestamp));
                }
            }

            // 0 is returned whenever the loop completes, however many subscribers ran.
            return 0;
        }

        #region IPlatformCalibration Members

        /// <summary>
        /// Raised by the calibration On* methods below, following the same FireEvent path as the
        /// connection and measurement events.
        /// </summary>
        public event EventHandler<EventArgs> PlatformOnlineCalibrationStarted;

        public event EventHandler<EventArgs> PlatformOnlineCalibrationStarting;

        public event EventHandler<EventArgs> PlatformOnlineCalibrationStartingFailed;

        public event EventHandler<EventArgs> PlatformOnlineCalibrationStopped;

        /// <summary>
        /// Fires the CANPlatform calibration started event.
        /// </summary>
        /// <returns>0 if success</returns>
        public int OnPlatformOnlineCalibrationStarted()
        {
            return FireEvent(PlatformOnlineCalibrationStarted);
        }

        /// <summary>
        /// Fires the CANPlatform calibration starting event.
        /// </summary>
        /// <returns>0 if success</returns>
        public int OnPlatformOnlineCalibrationStarting()
        {
            return FireEvent(PlatformOnlineCalibrationStarting);
        }

        /// <summary>
        /// Fires the CANPlatform calibration starting failed event.
        /// </summary>
        /// <returns>0 if success</returns>
        public int OnPlatformOnlineCalibrationStartingFailed()
        {
            return FireEvent(PlatformOnlineCalibrationStartingFailed);
        }

        /// <summary>
        /// Fires the CANPlatform calibration stopped event.
        /// </summary>
        /// <returns>0 if success</returns>
        public int OnPlatformOnlineCalibrationStopped()
        {
            return FireEvent(PlatformOnlineCalibrationStopped);
        }

        #endregion

        /// <summary>
        /// Checks which platform information is supported
        /// </summary>
        public override bool HasInformation(ExtensionInformation information)
        {
            bool ret = false;

            // AUTOSAR support is answered here for this platform; every other information kind is
            // left to the base.
            if (information == ExtensionInformation.ExtensionSupportsAutosar)
            {
                ret = true;
            }
            else
            {
                ret = base.HasInformation(information);
            }

            return ret;
        }

        /// <summary>
        /// Returns CAN platform information
        /// </summary>
        public override object GetInformation(ExtensionInformation information)
        {
            object ret = null;

            // Must agree with HasInformation: the same key that reports support here returns a
            // boxed true.
            if (information == ExtensionInformation.ExtensionSupportsAutosar)
            {
                ret = true;
            }
            else
            {
                ret = base.GetInformation(information);
            }

            return ret;
        }

        protected override IEnumerable<torneTec.Common.VariableFramework.RasterService.Interfaces.Provider.IRasterProvider>
            GetRasterProvider(torneTec.Common.BasicVarDesc.IVDVariableDescription legacyVariableDescription)
        {
            // The modern description derived here drives both returned providers and is also
            // stored on the shared provider.
            var vd = legacyVarDescFacade.GetModernForLegacy(legacyVariableDescription);
            var rasterProvider = VariableDescriptionProviderFactory.CreateRasterProvider(vd);

            // Overwrites what the previous call stored, so the provider handed to the DAQ
            // processor always reflects the most recent description passed in.
            provider.VariableDescription = vd;
            provider.RasterProvider = rasterProvider;

            // Two providers in fixed order: the one built for this description first, then an
            // on-change provider over the same description's container.
            return new[] { rasterProvider, new torneTec.Common.VariableFramework.RasterService.Provider.OnChange.OnChangeRasterProvider(vd.Container) };
        }

        public override bool SupportVariableDescription(torneTec.Common.VariableFramework.VariableDescriptionModel.IVariableDescriptionContainer variableDescriptionContainer)
        {
            // A fresh facade wraps the container in a legacy description used only for the two
            // checks below.
            var legacy = (new LegacyVarDescFacade()).AddVariableDescription(variableDescriptionContainer);
            var busDecoder = new FSDataAccess();
            // Both checks must pass; && skips the bus-type check when the importer check already
            // returns false.
            return busDecoder.Can.ImporterSupportsFibexAndAutosar(legacy) && busDecoder.Can.ClusterIsOfCorrectBusType(legacy);
        }
    }
}

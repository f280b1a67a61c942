/*
 * Exposes six boolean settings of a CAN monitoring platform to COM automation clients, through an
 * interface implemented explicitly. Every accessor first asks its STA invoker whether the call
 * must change threads. If so, it binds a delegate to that same accessor by name and lets the
 * invoker run it, which re-enters the accessor. Otherwise it opens an automation flag scope and
 * reads or writes the inherited setting. Setters also check an app-domain slot that can veto
 * configuration changes with a message before writing.
 */
using System;
using System.Runtime.InteropServices;
using System.Resources;
using torneTec.Common.Automation;
using Automation = torneTec.PlatformManagement.Automation;

namespace torneTec.PlatformObjects
{
    /// <summary>
    /// The fixed Guid is the identity COM clients bind to, so changing it breaks already registered
    /// clients. ComDefaultInterface makes IPmCANMonitoringGeneralSettings the interface those
    /// clients get by default.
    /// </summary>
    [ComVisible(true)]
    [Guid("7F0AC89F-028C-4DB5-84A0-E18F115571F9")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Compatibility",
                                                     "CA1010:CollectionsShouldImplementGenericInterface",
                                                     Justification = "This class needs the implemented interfaces in its current version to be compatible.")]
    [ComDefaultInterface(typeof(Automation.IPmCANMonitoringGeneralSettings))]
    public class PmCANMonitoringGeneralSettings : Common.Inheritance.InheritanceGeneralSettingsBaseMonitoringDevice, Automation.IPmCANMonitoringGeneralSettings
    {
        #region member variables
        /// <summary>
        /// Each instance owns its own invoker, and every accessor below consults it before doing
        /// any work. Call runs the given delegate and hands back its result.
        /// </summary>
        private STAInvoker m_STAInvoker = new STAInvoker();
        #endregion

        #region implementation of interfaces
        /// <summary>
        /// Because the implementation is explicit, these members are reachable only through the
        /// automation interface, not through a plain reference to this class.
        /// </summary>
        bool Automation.IPmCANMonitoringGeneralSettings.DisplayStatusInformation
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    // The string must match the full name of this explicit getter exactly.
                    // CreateDelegate throws ArgumentException when no method of that name exists,
                    // so renaming the interface or namespace fails at runtime, not at build time.
                    var method = (STAInvoker.STACallWrapper<System.Boolean>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<System.Boolean>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringGeneralSettings.get_DisplayStatusInformation");
                    // The delegate points back at this same getter, so once the invoker runs it,
                    // the direct branch below does the actual read and its value is returned here.
                    return m_STAInvoker.Call<System.Boolean>(method);
                }
                // The using block limits the automation flag to this one read and disposes it even
                // if the read throws.
                using (new AutomationFlag(true))
                {
                    // The read goes through the BusPlatformGeneralSettings view of this object,
                    // which holds the stored setting.
                    return ((Common.BusPlatformGeneralSettings)this).DisplayStatusInformation;
                }
            }
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    // The void wrapper carries the new value as its argument, so the re-entered
                    // setter receives the same value.
                    var method = (STAInvoker.STACallWrapperVoid<System.Boolean>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<System.Boolean>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringGeneralSettings.set_DisplayStatusInformation");
                    m_STAInvoker.Call(method, value);
                    // Returning here stops the write from running a second time on the current
                    // thread after the invoker has already performed it.
                    return;
                }
                using (new AutomationFlag(true))
                {
                    // The slot is honoured only when it holds an object[] of exactly two elements:
                    // a Boolean flag and a String message. A missing slot, a different length or a
                    // non-Boolean first element all skip the check and let the write proceed.
                    object[] configurationAllowed = AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") as object[];
                    // Only an explicit false blocks the write. For example, {true, "x"} writes
                    // normally, while {false, "x"} goes on to the message check.
                    if (configurationAllowed != null && configurationAllowed.Length == 2 && configurationAllowed[0] is Boolean && (Boolean)configurationAllowed[0] == false)
                    {
                        String errorResource = configurationAllowed[1] as String;
                        // A veto with no message lets the write through. For example, {false,
                        // null} or {false, 5} leaves errorResource null and the value is still
                        // stored.
                        if (errorResource != null)
                        {
                            // The stored message becomes the exception text, and the setting keeps
                            // its previous value because the assignment below is skipped.
                            throw new System.InvalidOperationException(errorResource);
                        }
                    }
                    ((Common.BusPlatformGeneralSettings)this).DisplayStatusInformation = value;
                }
            }
        }

        /// <summary>
        /// Uses the same marshal, flag-scope and veto sequence as DisplayStatusInformation, applied
        /// to the EnablePlatform setting of the BusPlatformGeneralSettings view.
        /// </summary>
        bool Automation.IPmCANMonitoringGeneralSettings.EnablePlatform
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    // The name string has to name this getter, not DisplayStatusInformation's. If
                    // it names another accessor, the invoker would silently run that accessor
                    // instead.
                    var method = (STAInvoker.STACallWrapper<System.Boolean>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<System.Boolean>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringGeneralSettings.get_EnablePlatform");
                    return m_STAInvoker.Call<System.Boolean>(method);
                }
                using (new AutomationFlag(true))
                {
                    return ((Common.BusPlatformGeneralSettings)this).EnablePlatform;
                }
            }
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    var method = (STAInvoker.STACallWrapperVoid<System.Boolean>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<System.Boolean>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringGeneralSettings.set_EnablePlatform");
                    m_STAInvoker.Call(method, value);
                    return;
                }
                using (new AutomationFlag(true))
                {
                    object[] configurationAllowed = AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") as object[];
                    if (configurationAllowed != null && configurationAllowed.Length == 2 && configurationAllowed[0] is Boolean && (Boolean)configurationAllowed[0] == false)
                    {
                        String errorResource = configurationAllowed[1] as String;
                        if (errorResource != null)
                        {
                            throw new System.InvalidOperationException(errorResource);
                        }
                    }
                    ((Common.BusPlatformGeneralSettings)this).EnablePlatform = value;
                }
            }
        }

        /// <summary>
        /// Uses the same marshal, flag-scope and veto sequence, applied to
        /// EnableResynchronizePlatform.
        /// </summary>
        bool Automation.IPmCANMonitoringGeneralSettings.EnableResynchronizePlatform
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    var method = (STAInvoker.STACallWrapper<System.Boolean>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<System.Boolean>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringGeneralSettings.get_EnableResynchronizePlatform");
                    return m_STAInvoker.Call<System.Boolean>(method);
                }
                using (new AutomationFlag(true))
                {
                    return ((Common.BusPlatformGeneralSettings)this).EnableResynchronizePlatform;
                }
            }
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    var method = (STAInvoker.STACallWrapperVoid<System.Boolean>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<System.Boolean>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringGeneralSettings.set_EnableResynchronizePlatform");
                    m_STAInvoker.Call(method, value);
                    return;
                }
                using (new AutomationFlag(true))
                {
                    object[] configurationAllowed = AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") as object[];
                    if (configurationAllowed != null && configurationAllowed.Length == 2 && configurationAllowed[0] is Boolean && (Boolean)configurationAllowed[0] == false)
                    {
                        String errorResource = configurationAllowed[1] as String;
                        if (errorResource != null)
                        {
                            throw new System.InvalidOperationException(errorResource);
                        }
                    }
                    ((Common.BusPlatformGeneralSettings)this).EnableResynchronizePlatform = value;
                }
            }
        }

        /// <summary>
        /// Unlike the other five settings, this one is read and written through the
        /// ModelIsExecutedInRealTime member reached from this class directly, without a cast to
        /// BusPlatformGeneralSettings.
        /// </summary>
        bool Automation.IPmCANMonitoringGeneralSettings.ModelIsExecutedInRealTime
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    var method = (STAInvoker.STACallWrapper<System.Boolean>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<System.Boolean>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringGeneralSettings.get_ModelIsExecutedInRealTime");
                    return m_STAInvoker.Call<System.Boolean>(method);
                }
                using (new AutomationFlag(true))
                {
                    // This unqualified name resolves to the class-level member, not to this
                    // explicit interface property, so the getter does not call itself.
                    return ModelIsExecutedInRealTime;
                }
            }
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    var method = (STAInvoker.STACallWrapperVoid<System.Boolean>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<System.Boolean>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringGeneralSettings.set_ModelIsExecutedInRealTime");
                    m_STAInvoker.Call(method, value);
                    return;
                }
                using (new AutomationFlag(true))
                {
                    object[] configurationAllowed = AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") as object[];
                    if (configurationAllowed != null && configurationAllowed.Length == 2 && configurationAllowed[0] is Boolean && (Boolean)configurationAllowed[0] == false)
                    {
                        String errorResource = configurationAllowed[1] as String;
                        if (errorResource != null)
                        {
                            throw new System.InvalidOperationException(errorResource);
                        }
                    }
                    // A veto thrown above leaves the real-time flag unchanged, just as it does for
                    // the other settings.
                    this.ModelIsExecutedInRealTime = value;
                }
            }
        }

        /// <summary>
        /// Uses the same marshal, flag-scope and veto sequence, applied to
        /// PreferSettingsFromVariableDescription.
        /// </summary>
        bool Automation.IPmCANMonitoringGeneralSettings.PreferSettingsFromVariableDescription
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    var method = (STAInvoker.STACallWrapper<System.Boolean>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<System.Boolean>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringGeneralSettings.get_PreferSettingsFromVariableDescription");
                    return m_STAInvoker.Call<System.Boolean>(method);
                }
                using (new AutomationFlag(true))
                {
                    return ((Common.BusPlatformGeneralSettings)this).PreferSettingsFromVariableDescription;
                }
            }
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    var method = (STAInvoker.STACallWrapperVoid<System.Boolean>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<System.Boolean>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringGeneralSettings.set_PreferSettingsFromVariableDescription");
                    m_STAInvoker.Call(method, value);
                    return;
                }
                using (new AutomationFlag(true))
                {
                    object[] configurationAllowed = AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") as object[];
                    if (configurationAllowed != null && configurationAllowed.Length == 2 && configurationAllowed[0] is Boolean && (Boolean)configurationAllowed[0] == false)
                    {
                        String errorResource = configurationAllowed[1] as String;
                        if (errorResource != null)
                        {
                            throw new System.InvalidOperationException(errorResource);
                        }
                    }
                    ((Common.BusPlatformGeneralSettings)this).PreferSettingsFromVariableDescription = value;
                }
            }
        }

        /// <summary>
        /// Uses the same marshal, flag-scope and veto sequence, applied to
        /// ReadSettingsFromVariableDescription.
        /// </summary>
        bool Automation.IPmCANMonitoringGeneralSettings.ReadSettingsFromVariableDescription
        {
            get
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    var method = (STAInvoker.STACallWrapper<System.Boolean>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<System.Boolean>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringGeneralSettings.get_ReadSettingsFromVariableDescription");
                    return m_STAInvoker.Call<System.Boolean>(method);
                }
                using (new AutomationFlag(true))
                {
                    return ((Common.BusPlatformGeneralSettings)this).ReadSettingsFromVariableDescription;
                }
            }
            set
            {
                if (m_STAInvoker.InvokeRequired)
                {
                    var method = (STAInvoker.STACallWrapperVoid<System.Boolean>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapperVoid<System.Boolean>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringGeneralSettings.set_ReadSettingsFromVariableDescription");
                    m_STAInvoker.Call(method, value);
                    return;
                }
                using (new AutomationFlag(true))
                {
                    object[] configurationAllowed = AppDomain.CurrentDomain.GetData("torneTec.PlatformManagement.Automation.ConfigurationAllowed") as object[];
                    if (configurationAllowed != null && configurationAllowed.Length == 2 && configurationAllowed[0] is Boolean && (Boolean)configurationAllowed[0] == false)
                    {
                        String errorResource = configurationAllowed[1] as String;
                        if (errorResource != null)
                        {
                            throw new System.InvalidOperationException(errorResource);
                        }
                    }
                    ((Common.BusPlatformGeneralSettings)this).ReadSettingsFromVariableDescription = value;
                }
            }
        }
        #endregion

        /// <summary>
        /// The base constructor receives the platform first, and only then is the CANPlatform
        /// reference stored. Passing any DeviceExtensionBase that is not a CANPlatform makes the
        /// cast below throw InvalidCastException after the base has already been initialised.
        /// </summary>
        public PmCANMonitoringGeneralSettings(DeviceExtensionBase platform)
            : base(platform)
        {
            // The this qualifier is needed because the parameter has the same name as the field. A
            // null argument casts to null without an exception.
            this.platform = (PlatformObjects.CANPlatform)platform;
        }

        #region data
        /// <summary>
        /// Holds the constructor's argument typed as CANPlatform. The null initializer is replaced
        /// as soon as the constructor body runs.
        /// </summary>
        private CANPlatform platform = null;
        #endregion
    }
}

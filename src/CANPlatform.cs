/*
 * Exposes a CAN bus monitoring platform to the host tool, to COM automation clients and to the
 * property grid by extending DeviceExtensionBase with three settings objects. The constructor
 * creates these objects, and the grid properties, the wizard pages and the automation getters all
 * share them. Each explicit IPmCANMonitoringPlatform member checks m_STAInvoker.InvokeRequired: if
 * it is set, the member wraps itself in a delegate and hands it to m_STAInvoker.Call; otherwise it
 * holds an AutomationFlag while calling the matching public member. Native device callbacks come
 * in through the On... methods, which raise the matching .NET events via base.FireEvent and return
 * its status. The property-change callbacks either mark the platform dirty or map device property
 * names to grid properties.
 */
using System;
using System.ComponentModel;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformObjects.CAN;
using torneTec.Visualization;
using System.Collections.Generic;
using torneTec.PlatformObjects.UITypeEditors;
using torneTec.Visualization.PropertyGrid;
using torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib;
using torneTec.InterfaceDefinitions.PlatformManagement;
using System.Runtime.InteropServices;
using torneTec.Common.Automation;

namespace torneTec.PlatformObjects
{   
   // CANplatform
   [ComVisible(true), ClassInterface(ClassInterfaceType.AutoDispatch), ComDefaultInterface(typeof(IPmCANMonitoringPlatform))]    
   public class CANPlatform : DeviceExtensionBase, IPmCANMonitoringPlatform, IPlatformCalibration, IPlatformMeasurement,
                              IConnectionEvents, ICalibrationEvents, IMeasurementEvents,
                              IConnectionDeviceEvents, ICalibrationDeviceEvents, IMeasurementDeviceEvents
   { 
      /// <summary>
      /// One invoker per platform instance, shared by every explicit IPmCANMonitoringPlatform
      /// member below; its InvokeRequired flag decides whether a call is wrapped and passed to Call
      /// or run directly.
      /// </summary>
      private STAInvoker m_STAInvoker = new STAInvoker();

      /// <summary>
      /// Creates the CAN settings, the CAN interface selection and the CAN based DAQ settings
      /// </summary>
      public CANPlatform() : base()
      {
         // The three fields have no initializers, so this guard is true on a fresh instance unless
         // the base constructor already assigned m_CANSettings; only m_CANSettings is tested, so
         // all three objects are created together or not at all.
         if (null == m_CANSettings)
         {
            // Each settings object receives this platform instance in its constructor;
            // InterfaceSelection, CANSettings, DAQSettings, the automation getters and
            // ProvideWizardPages all return or use these same instances.
            m_CANSettings = new PmCANSettings(this);
            m_CANInterfaceSelection = new PmCANInterfaceSelection(this);
            m_CANbasedDAQSettings = new PmCANbasedDAQSettings(this);
         }
      }      
      
      /// <summary>
      /// provides the torneTec Capi Device Guid to GUID Interface through XDev XAPI DeviceExtensionBase:GetDeviceGuid
      /// </summary>
      /// <returns></returns>
      protected override Guid GetDeviceGuid()
      {
         // The GUID is parsed from a fixed string on every call, so each caller gets an equal
         // value; changing the string changes what every caller of GetDeviceGuid sees.
         Guid guid = new Guid("D21EC9F4-FDD6-45D6-B49D-A33AFAAE8112");
         return guid;
      }

      
      /// <summary>
      /// provides the platform type to GUID Interface through XDev XAPI DeviceExtensionBase
      /// </summary>
      /// <returns></returns>
      [Browsable(false)]    // avoid formal visualization of the overridden, inexpressive PlatformType variable
      public override PlatformType ProvidedPlatformType
      {
         get
         {
            // Constant result: this platform reports the BusMonitoring type whatever its
            // connection state or settings.
            return torneTec.PlatformManagement.Automation.PlatformType.BusMonitoring;
         }
      }

      /// <summary>
      /// minimum interface implementation of DeviceExtensionBase to avoid compilation errors
      /// only used by ASM incremental build for XIL
      /// </summary>
      /// <returns></returns>
      protected override int GetSubModuleNumber()
      {
         // A constant; no field or setting of this instance affects it.
         return 60;
      }

      /// <summary>
      /// Gets the given CAN interface selection
      /// </summary>
      /// <returns>PmCANInterfaceSelection</returns>
      private PmCANInterfaceSelection GetCANInterfaceSelection()
      {
         // Refreshes the available channels and the current selection on the shared selection
         // object before returning it. Every read of InterfaceSelection or
         // InterfaceSelectionForPropertyGrid, including automation reads, therefore pays for this
         // refresh, and each read returns the same instance.
         m_CANInterfaceSelection.UpdateAvailableChannelsAndCurrentSelection();
         return m_CANInterfaceSelection;
      }

      /// <summary>
      /// This overridden method provides a wizard pages item array to the platform providers's ReleaseWizard Method. If the ProvidePlatformWizard method is called with "onlyOneTime" equal to "false" this method will be called for each and every time a wizard is released for this platform. The provided ProvidedPlatformWizardItem including the content and information about where to integrate this wizard items in the model tree view get in that case registered at this platform instance. At once the OnModelObjectCreation method is called, the items stored in this list will be provided to the created model tree view item for this platform instance. Beside the platform specific items the items for BiacCalibrationData.dll will be added in the ModelObject.ProvideWizardPages method, too. If the ProvidePlatformWizard method is called within the OnModelObjectCreation overriden method and with "onlyOneTime" equal to "true" this method will be called only once.
      /// </summary>
      /// <param name="Purpose">WizardPurpose {NewObjectWizard, ConnectionPropertiesExtender, RegisterCANDataBaseFile}</param>
      /// <param name="commandID">passed commandID </param>
      /// <returns></returns>
      public override object[] ProvideWizardPages(WizardPurpose Purpose, int commandID)
      {
         // The base pages are fetched first so the new array can hold them plus the two CAN pages;
         // the base call must return an array, since a null result would throw at Length. Example:
         // with three base items the result has five entries, the interface page at index 0, the
         // bus timing page at 1, and base items 0 to 2 at indexes 2 to 4; with no base items it
         // holds just the two CAN pages.
         object[] existingPlatformWizardItems = base.ProvideWizardPages(Purpose, commandID);
         object[] platformWizardItems = new object[existingPlatformWizardItems.Length + 2];   // +2 new CAN specific wizard pages

         // The interface page is built on m_CANInterfaceSelection directly, without the channel
         // refresh done by GetCANInterfaceSelection, and new page objects are created on each
         // call.
         DSCANInterfaceSelectionWizardPage outCANInterfaceSelectionWizardPage = new DSCANInterfaceSelectionWizardPage(m_CANInterfaceSelection);
         // fetch btr0 and btr1 values
         BTRPropertiesData btrData = new BTRPropertiesData(m_CANSettings, (int)m_CANSettings.BTR0, (int)m_CANSettings.BTR1);
         // The bus timing page works on a BTRPropertiesData value holding the settings object
         // together with its current BTR0 and BTR1 register values cast to int.
         DSCANSettingsBTRWizardPage outCANSettingsBTRWizardPage = new DSCANSettingsBTRWizardPage(btrData);

         // Fixed positions: the CAN pages come before any base pages, interface selection first
         // and bus timing second.
         platformWizardItems[0] = outCANInterfaceSelectionWizardPage;
         platformWizardItems[1] = outCANSettingsBTRWizardPage;

         // Index i of the result takes base item i-2, so the base items keep their order behind
         // the CAN pages.
         for (int i = 2; i < platformWizardItems.Length; i++) // the first two items are the new CAN specific wizard pages
         {
            platformWizardItems[i] = existingPlatformWizardItems[i-2];
         }

         return platformWizardItems;
      }

      /// <summary>
      /// internal categorized property for XGrid
      /// </summary>
      /// <returns>string</returns>
      [Browsable(true)]
      public override string TypeInternal
      {
         get
         {
            // Returns the base value unchanged; the only effect of this override is its
            // Browsable(true) attribute, which makes the property grid list it.
            return base.TypeInternal;
         }
      }

      /// <summary>
      /// internal categorized property for XGrid
      /// </summary>
      /// <returns>string</returns>
      [Browsable(true)]
      public override string ActiveVariableDescriptionInternal
      {
         get
         {
            // Same as TypeInternal: the base value passes through and only the grid visibility
            // changes.
            return base.ActiveVariableDescriptionInternal;
         }
      }

      /// <summary>
      /// Read-only. Gets the CAN Interface selection. This method is equivalent to the InterfaceSelectionForPropertyGrid member.
      /// </summary>
      /// <returns>PmCANInterfaceSelection Object</returns>
      [Browsable(false)]
      public PmCANInterfaceSelection InterfaceSelection
      {
         get
         {
            // Browsable(false) keeps this property out of the grid, where
            // InterfaceSelectionForPropertyGrid shows the same object; both go through
            // GetCANInterfaceSelection, so both refresh the channel list.
            return GetCANInterfaceSelection();
         }
      }

      /// <summary>
      /// The UI integration of the platform.
      /// </summary>
      /// <returns>PmCANInterfaceSelection Object</returns>
      [LocalizableDescription("Property_CANInterfaceSelection_Description",
                              "torneTec.PlatformObjects.CAN.Resources.CanResources",
                              "torneTec.PlatformBase"),
       LocalizableCategory("Category_CANInterfaceSelection_DisplayString",
                           "torneTec.PlatformObjects.CAN.Resources.CanResources",
                           "torneTec.PlatformBase",
                           29000),
       HelpID(50356226),
       Editor(typeof(DSCANInterfaceSelectionTypeEditor), typeof(System.Drawing.Design.UITypeEditor)),
       DependencyInvokeBinding("ConnectionState", ConnectionState.Offline),
       LocalizableDisplayName("Property_CANInterfaceSelection_DisplayString",
                              "torneTec.PlatformObjects.CAN.Resources.CanResources",
                              "torneTec.PlatformBase")]
      public PmCANInterfaceSelection InterfaceSelectionForPropertyGrid
      {
         get
         {
            // The Editor attribute makes the property grid open DSCANInterfaceSelectionTypeEditor
            // when this value is edited; the getter still refreshes the channels first, so the
            // grid shows the current channel list.
            return GetCANInterfaceSelection();
         }
      }

       /// <summary>
       /// Read-only. Gets the CAN Settings
       /// </summary>
       /// <returns>PmCANSettings Object</returns>
      [LocalizableCategory("Category_CANSettings_DisplayString",
                           "torneTec.PlatformObjects.CAN.Resources.CanResources",
                           "torneTec.PlatformBase",
                           28000)]
       public PmCANSettings  CANSettings
       {            
           get
           {
               // Returns the field without any refresh, unlike the interface selection; the BTR
               // wizard data and the automation getter share this one instance.
               return m_CANSettings;
           }
       }

      /// <summary>
      /// Read-only. Gets the CAN based DAQ Settings
      /// </summary>
      /// <returns>PmCANbasedDAQSettings Object</returns>
      [LocalizableCategory("IDS_CATEGORY_DAQSETTINGS",
                          "torneTec.PlatformObjects.CAN.Resources.CanBasedDaqResources",
                          "torneTec.PlatformBase",
                          27000),
       TypeConverter(typeof(ExpandableObjectConverter))]
      public PmCANbasedDAQSettings DAQSettings
       {
           get
           {
              // ExpandableObjectConverter lets the grid expand this object into its own
              // properties; the getter itself just returns the shared field.
              return m_CANbasedDAQSettings;
           }
       }

       /// <summary>
       /// Assigned only in the constructor of this class; each of the three objects is handed this
       /// platform when created.
       /// </summary>
       PmCANSettings m_CANSettings;
       PmCANInterfaceSelection m_CANInterfaceSelection;
       PmCANbasedDAQSettings m_CANbasedDAQSettings;

      #region IPmCANMonitoringPlatform Members

      /// <summary>
      /// Explicit automation getter. If the invoker reports InvokeRequired, the getter is wrapped
      /// in a delegate to itself and passed to m_STAInvoker.Call, whose result is returned;
      /// otherwise it runs directly under an AutomationFlag and returns the public
      /// InterfaceSelection, which includes the channel refresh.
      /// </summary>
      IPmCANInterfaceSelection IPmCANMonitoringPlatform.InterfaceSelection
      {
         get 
         {
            STAInvoker.STACallWrapper<IPmCANInterfaceSelection> method;
            if (m_STAInvoker.InvokeRequired)
            {
               // A property getter cannot be named as a method group, so the delegate is bound by
               // the getter's full explicit-interface method name; if the interface or its
               // namespace is renamed this string must change too, or CreateDelegate throws
               // ArgumentException at run time.
               method = (STAInvoker.STACallWrapper<IPmCANInterfaceSelection>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<IPmCANInterfaceSelection>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_InterfaceSelection");
               return m_STAInvoker.Call<IPmCANInterfaceSelection>(method);
            }
            else
            {
               // The using block disposes the AutomationFlag when the getter returns or throws, so
               // the flag spans exactly the call to the public member.
               using (new AutomationFlag(true))
               {
                  // this.InterfaceSelection binds to the public class property, not to this
                  // explicit member, so the direct path does not recurse.
                  return this.InterfaceSelection;
               }
            }
         }
      }

      /// <summary>
      /// Same dispatch as the InterfaceSelection getter; the direct path returns m_CANSettings
      /// through the public property with no refresh.
      /// </summary>
      IPmCANSettings IPmCANMonitoringPlatform.CANSettings
      {
         get 
         {
            STAInvoker.STACallWrapper<IPmCANSettings> method;
            if (m_STAInvoker.InvokeRequired)
            {
               method = (STAInvoker.STACallWrapper<IPmCANSettings>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<IPmCANSettings>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_CANSettings");
               return m_STAInvoker.Call<IPmCANSettings>(method);
            }
            else
            {
               using (new AutomationFlag(true))
               {
                  return this.CANSettings;
               }
            }
         }
      }

      /// <summary>
      /// Follows the same pattern and returns the shared m_CANbasedDAQSettings object as its
      /// interface type.
      /// </summary>
      IPmCANbasedDAQSettings IPmCANMonitoringPlatform.DAQSettings
      {
         get 
         {
            STAInvoker.STACallWrapper<IPmCANbasedDAQSettings> method;
            if (m_STAInvoker.InvokeRequired)
            {
               method = (STAInvoker.STACallWrapper<IPmCANbasedDAQSettings>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<IPmCANbasedDAQSettings>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_DAQSettings");
               return m_STAInvoker.Call<IPmCANbasedDAQSettings>(method);
            }
            else
            {
               using (new AutomationFlag(true))
               {
                  return this.DAQSettings;
               }
            }
         }
      }

      #endregion

      #region IPmCANMonitoringPlatform Members (platform)

      /// <summary>
      /// The identity getters Name, DisplayName and UniqueName each forward to the inherited public
      /// member of the same name, using the same invoker check.
      /// </summary>
      string IPmCANMonitoringPlatform.Name
      {
         get 
         {
            STAInvoker.STACallWrapper<string> method;
            if (m_STAInvoker.InvokeRequired)
            {
               // Here too the name string must match the explicit getter exactly, including the
               // get_ prefix of the property's getter method.
               method = (STAInvoker.STACallWrapper<string>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<string>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_Name");
               return m_STAInvoker.Call<string>(method);
            }
            else
            {
               using (new AutomationFlag(true))
               {
                  return this.Name;
               }
            }
         }
      }

      string IPmCANMonitoringPlatform.DisplayName
      {
         get 
         {
            STAInvoker.STACallWrapper<string> method;
            if (m_STAInvoker.InvokeRequired)
            {
               method = (STAInvoker.STACallWrapper<string>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<string>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_DisplayName");
               return m_STAInvoker.Call<string>(method);
            }
            else
            {
               using (new AutomationFlag(true))
               {
                  return this.DisplayName;
               }
            }
         }
      }

      string IPmCANMonitoringPlatform.UniqueName
      {
         get 
         {
            STAInvoker.STACallWrapper<string> method;
            if (m_STAInvoker.InvokeRequired)
            {
               method = (STAInvoker.STACallWrapper<string>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<string>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_UniqueName");
               return m_STAInvoker.Call<string>(method);
            }
            else
            {
               using (new AutomationFlag(true))
               {
                  return this.UniqueName;
               }
            }
         }
      }

      /// <summary>
      /// Value-type results such as bool come back through Call&lt;bool&gt;; the direct path reads
      /// the inherited IsAssignable.
      /// </summary>
      bool IPmCANMonitoringPlatform.IsAssignable
      {
         get 
         {
            STAInvoker.STACallWrapper<bool> method;
            if (m_STAInvoker.InvokeRequired)
            {
               method = (STAInvoker.STACallWrapper<bool>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<bool>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_IsAssignable");
               return m_STAInvoker.Call<bool>(method);
            }
            else
            {
               using (new AutomationFlag(true))
               {
                  return this.IsAssignable;
               }
            }
         }
      }

      /// <summary>
      /// The state getters return the inherited ConnectionState and MeasurementState values through
      /// the same two paths.
      /// </summary>
      ConnectionState IPmCANMonitoringPlatform.ConnectionState
      {
         get 
         {
            STAInvoker.STACallWrapper<ConnectionState> method;
            if (m_STAInvoker.InvokeRequired)
            {
               method = (STAInvoker.STACallWrapper<ConnectionState>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<ConnectionState>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_ConnectionState");
               return m_STAInvoker.Call<ConnectionState>(method);
            }
            else
            {
               using (new AutomationFlag(true))
               {
                  return this.ConnectionState;
               }
            }
         }
      }

      Capabilities IPmCANMonitoringPlatform.Capabilities
      {
         get 
         {
            STAInvoker.STACallWrapper<Capabilities> method;
            if (m_STAInvoker.InvokeRequired)
            {
               method = (STAInvoker.STACallWrapper<Capabilities>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<Capabilities>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_Capabilities");
               return m_STAInvoker.Call<Capabilities>(method);
            }
            else
            {
               using (new AutomationFlag(true))
               {
                  return this.Capabilities;
               }
            }
         }
      }

      /// <summary>
      /// Reads the inherited Type member, not ProvidedPlatformType above, so it reports whatever
      /// the base class returns for Type.
      /// </summary>
      PlatformType IPmCANMonitoringPlatform.Type
      {
         get 
         {
            STAInvoker.STACallWrapper<PlatformType> method;
            if (m_STAInvoker.InvokeRequired)
            {
               method = (STAInvoker.STACallWrapper<PlatformType>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<PlatformType>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_Type");
               return m_STAInvoker.Call<PlatformType>(method);
            }
            else
            {
               using (new AutomationFlag(true))
               {
                  return this.Type;
               }
            }
         }
      }

      MeasurementState IPmCANMonitoringPlatform.MeasurementState
      {
         get 
         {
            STAInvoker.STACallWrapper<MeasurementState> method;
            if (m_STAInvoker.InvokeRequired)
            {
               method = (STAInvoker.STACallWrapper<MeasurementState>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<MeasurementState>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_MeasurementState");
               return m_STAInvoker.Call<MeasurementState>(method);
            }
            else
            {
               using (new AutomationFlag(true))
               {
                  return this.MeasurementState;
               }
            }
         }
      }

      /// <summary>
      /// Variable descriptions are passed out as object, so automation clients receive them
      /// untyped; the direct path returns the inherited VariableDescriptions.
      /// </summary>
      object IPmCANMonitoringPlatform.VariableDescriptions
      {
         get 
         {
            STAInvoker.STACallWrapper<object> method;
            if (m_STAInvoker.InvokeRequired)
            {
               method = (STAInvoker.STACallWrapper<object>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<object>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_VariableDescriptions");
               return m_STAInvoker.Call<object>(method);
            }
            else
            {
               using (new AutomationFlag(true))
               {
                  return this.VariableDescriptions;
               }
            }
         }
      }

      object IPmCANMonitoringPlatform.ActiveVariableDescription
      {
         get 
         {
            STAInvoker.STACallWrapper<object> method;
            if (m_STAInvoker.InvokeRequired)
            {
               method = (STAInvoker.STACallWrapper<object>)Delegate.CreateDelegate(typeof(STAInvoker.STACallWrapper<object>), this, "torneTec.PlatformManagement.Automation.IPmCANMonitoringPlatform.get_ActiveVariableDescription");
               return m_STAInvoker.Call<object>(method);
            }
            else
            {
               using (new AutomationFlag(true))
               {
                  return this.ActiveVariableDescription;
               }
            }
         }
      }

      bool IPmCANMonitoringPlatform.CanStartMeasurement()
      {
         STAInvoker.STACallWrapper<bool> method;
         if (m_STAInvoker.InvokeRequired)
         {
            // Methods, unlike properties, can be bound as method groups, so the delegate is
            // created directly; the cast to the interface selects this explicit implementation
            // rather than the public CanStartMeasurement.
            method = new STAInvoker.STACallWrapper<bool>(((IPmCANMonitoringPlatform)this).CanStartMeasurement);
            return m_STAInvoker.Call<bool>(method);
         }
         else
         {
            using (new AutomationFlag(true))
            {
               // The unqualified call binds to the class's public CanStartMeasurement, so the
               // direct path ends there instead of re-entering this member.
               return this.CanStartMeasurement();
            }
         }
      }

      bool IPmCANMonitoringPlatform.CanStopMeasurement()
      {
         STAInvoker.STACallWrapper<bool> method;
         if (m_STAInvoker.InvokeRequired)
         {
            method = new STAInvoker.STACallWrapper<bool>(((IPmCANMonitoringPlatform)this).CanStopMeasurement);
            return m_STAInvoker.Call<bool>(method);
         }
         else
         {
            using (new AutomationFlag(true))
            {
               return this.CanStopMeasurement();
            }
         }
      }

      void IPmCANMonitoringPlatform.StartMeasurement()
      {
         if (m_STAInvoker.InvokeRequired)
         {
            // Void members use STACallWrapperVoid and the Call overload without a result;
            // otherwise the dispatch matches the getters.
            STAInvoker.STACallWrapperVoid method = new STAInvoker.STACallWrapperVoid(((IPmCANMonitoringPlatform)this).StartMeasurement);
            m_STAInvoker.Call(method);
         }
         else
         {
            using (new AutomationFlag(true))
            {
               this.StartMeasurement();
            }
         }
      }

      void IPmCANMonitoringPlatform.StopMeasurement()
      {
         if (m_STAInvoker.InvokeRequired)
         {
            STAInvoker.STACallWrapperVoid method = new STAInvoker.STACallWrapperVoid(((IPmCANMonitoringPlatform)this).StopMeasurement);
            m_STAInvoker.Call(method);
         }
         else
         {
            using (new AutomationFlag(true))
            {
               this.StopMeasurement();
            }
         }
      }

      /// <summary>
      /// Connect and Disconnect go through the invoker the same way; the direct path holds the
      /// AutomationFlag around the inherited Connect or Disconnect call.
      /// </summary>
      void IPmCANMonitoringPlatform.Connect()
      {
         if (m_STAInvoker.InvokeRequired)
         {
            STAInvoker.STACallWrapperVoid method = new STAInvoker.STACallWrapperVoid(((IPmCANMonitoringPlatform)this).Connect);
            m_STAInvoker.Call(method);
         }
         else
         {
            using (new AutomationFlag(true))
            {
               this.Connect();
            }
         }
      }

      void IPmCANMonitoringPlatform.Disconnect()
      {
         if (m_STAInvoker.InvokeRequired)
         {
            STAInvoker.STACallWrapperVoid method = new STAInvoker.STACallWrapperVoid(((IPmCANMonitoringPlatform)this).Disconnect);
            m_STAInvoker.Call(method);
         }
         else
         {
            using (new AutomationFlag(true))
            {
               this.Disconnect();
            }
         }
      }

      #endregion

      #region IPmCANMonitoringPlatform Members (calibration)

      /// <summary>
      /// The calibration members mirror the measurement ones: the Can... queries return bool
      /// through Call&lt;bool&gt;, Start and Stop use the void wrapper, and each direct path calls
      /// the inherited public member of the same name.
      /// </summary>
      bool IPmCANMonitoringPlatform.CanStartOnlineCalibration()
      {
         STAInvoker.STACallWrapper<bool> method;
         if (m_STAInvoker.InvokeRequired)
         {
            method = new STAInvoker.STACallWrapper<bool>(((IPmCANMonitoringPlatform)this).CanStartOnlineCalibration);
            return m_STAInvoker.Call<bool>(method);
         }
         else
         {
            using (new AutomationFlag(true))
            {
               return this.CanStartOnlineCalibration();
            }
         }
      }

      bool IPmCANMonitoringPlatform.CanStopOnlineCalibration()
      {
         STAInvoker.STACallWrapper<bool> method;
         if (m_STAInvoker.InvokeRequired)
         {
            method = new STAInvoker.STACallWrapper<bool>(((IPmCANMonitoringPlatform)this).CanStopOnlineCalibration);
            return m_STAInvoker.Call<bool>(method);
         }
         else
         {
            using (new AutomationFlag(true))
            {
               return this.CanStopOnlineCalibration();
            }
         }
      }

      void IPmCANMonitoringPlatform.StartOnlineCalibration()
      {
         if (m_STAInvoker.InvokeRequired)
         {
            STAInvoker.STACallWrapperVoid method = new STAInvoker.STACallWrapperVoid(((IPmCANMonitoringPlatform)this).StartOnlineCalibration);
            m_STAInvoker.Call(method);
         }
         else
         {
            using (new AutomationFlag(true))
            {
               this.StartOnlineCalibration();
            }
         }
      }

      void IPmCANMonitoringPlatform.StopOnlineCalibration()
      {
         if (m_STAInvoker.InvokeRequired)
         {
            STAInvoker.STACallWrapperVoid method = new STAInvoker.STACallWrapperVoid(((IPmCANMonitoringPlatform)this).StopOnlineCalibration);
            m_STAInvoker.Call(method);
         }
         else
         {
            using (new AutomationFlag(true))
            {
               this.StopOnlineCalibration();
            }
         }
      }

      #endregion 
      
      /// <summary>
      /// Device property name that marks the platform dirty; the == test in
      /// OnSingleDevicePropertyChanged is an ordinal, case-sensitive string comparison, so the
      /// incoming name must match this text exactly.
      /// </summary>
      private readonly string CMD_MARK_EXPERIMENT_AS_DIRTY = "Command_MarkExperimentAsDirty";

      public void UpdateXGridProperty(string InterfacePropertyName)
      {
         // Passes this platform and the interface property name to base.Update; the change
         // callbacks call it only when the mapping yields a non-empty name.
         base.Update(this, InterfacePropertyName);
      }

      public string DevicePropertyNameToInterfacePropertyName(string DevicePropertyName)
      {
         // The empty string means no grid property to update; both callers test for it before
         // calling UpdateXGridProperty.
         string interfacePropertyName = "";
         // "never fire" not relevant proprty changes
         switch (DevicePropertyName)
         {
            // The switch has only a default branch, so every device property name, null included,
            // maps to the empty string, and the change callbacks make no grid update; a case
            // returning a grid property name is what would route that device property to
            // UpdateXGridProperty.
            default:
               interfacePropertyName = "";
               break;
         }
         return interfacePropertyName;
      }

      /// <summary>
      /// callback for DeviceOnlineProperty changed event
      /// </summary>
      /// <param name="DevicePropertyName"></param>
      /// <returns>s_ok (0)</returns>
      public override int OnSingleDevicePropertyChanged(string DevicePropertyName)
      {
         // The dirty command is checked first and bypasses the name mapping; the platform is
         // marked dirty with an empty list and an empty string as arguments.
         if (CMD_MARK_EXPERIMENT_AS_DIRTY == DevicePropertyName)
         {
            base.NotifyPlatformDirty(new List<string>(), String.Empty);
         }
         else
         {
            string interfacePropertyName = DevicePropertyNameToInterfacePropertyName(DevicePropertyName);
            if ("" != interfacePropertyName)
            {
               UpdateXGridProperty(interfacePropertyName);
            }
         }
         // Returns 0 for every input, whether or not anything was updated.
         return 0; // s_ok
      }

      /// <summary>
      /// callback for several DeviceOnlineProperty changed event
      /// applies for example when a new DeviceOnlineTemplate is selected
      /// </summary>
      /// <param name="DevicePropertyNames"></param>
      /// <returns>s_ok (0)</returns>
      public override int OnMultipleDevicePropertiesChanged(ref string[] DevicePropertyNames)
      {
         // Unlike the single-property callback, this loop does not check for the dirty command;
         // each name only goes through the mapping. The ref array is read but never reassigned,
         // and a null array would throw in foreach. Example: names "A" and "B" both map to "", so
         // nothing is updated and 0 is returned.
         foreach (string deviceOnlineProperty in DevicePropertyNames)
         {
            string interfacePropertyName = DevicePropertyNameToInterfacePropertyName(deviceOnlineProperty);
            if ("" != interfacePropertyName)
            {
               UpdateXGridProperty(interfacePropertyName);
            }
         }
         return 0; // s_ok
      }

      #region IConnectionEvents Members

      // see IConnectionEvents
      public event EventHandler<EventArgs> PlatformConnected;
      // see IConnectionEvents
      public event EventHandler<EventArgs> PlatformDisconnected;
      // see IConnectionEvents
      public event EventHandler<EventArgs> PlatformPlugged;
      // see IConnectionEvents
      public event EventHandler<EventArgs> PlatformUnplugged;

      #endregion

      #region IMeasurementEvents Members

      // see IMeasurementEvents
      public event EventHandler<EventArgs> PlatformMeasurementDataLost;
      // see IMeasurementEvents
      public event EventHandler<EventArgs> PlatformMeasurementStarted;
      // see IMeasurementEvents
      public event EventHandler<EventArgs> PlatformMeasurementStarting;
      // see IMeasurementEvents
      public event EventHandler<EventArgs> PlatformMeasurementStartingFailed;
      // see IMeasurementEvents
      public event EventHandler<EventArgs> PlatformMeasurementStopped;

      #endregion

      #region IConnectionDeviceEvents Members

      /// <summary>
      /// Callback interface for native event signalling. 
      /// called by XDev XAPI after connect event
      /// </summary>
      /// <returns></returns>
      public int OnPlatformConnected()
      {
         // Raises PlatformConnected through the base class and returns its int result to the
         // native caller as the callback status.
         return base.FireEvent(PlatformConnected);
      }
      /// <summary>
      /// Callback interface for native event signalling. 
      /// called by XDev XAPI after disconnect
      /// </summary>
      /// <returns></returns>
      public int OnPlatformDisconnected()
      {
         // Same forwarding for the disconnect notification; the status from base.FireEvent is the
         // return value.
         return base.FireEvent(PlatformDisconnected);
      }

      /// <summary>
      /// Callback interface for native event signalling. 
      /// called by XDev XAPI after plug device
      /// </summary>
      /// <returns></returns>
      public int OnPlatformPlugged()
      {
         // Forwards the plug notification to PlatformPlugged subscribers via base.FireEvent.
         return base.FireEvent(PlatformPlugged);
      }

      /// <summary>
      /// Callback interface for native event signalling. 
      /// called by XDev XAPI after unplug device
      /// </summary>
      /// <returns></returns>
      public int OnPlatformUnplugged()
      {
         // Forwards the unplug notification to PlatformUnplugged subscribers via base.FireEvent.
         return base.FireEvent(PlatformUnplugged);
      }
      #endregion

      #region IMeasurementDeviceEvents Members

      /// <summary>
      /// Callback interface for native event signalling. 
      /// called by XDev XAPI after measurement data lost event
      /// </summary>
      /// <returns></returns>
      public int OnPlatformMeasurementDataLost()
      {
         // Measurement callbacks follow the connection ones: each raises the event of matching
         // name and passes back the FireEvent status.
         return base.FireEvent(PlatformMeasurementDataLost);
      }

      /// <summary>
      /// Callback interface for native event signalling. 
      /// called by XDev XAPI after "measurement started" event
      /// </summary>
      /// <returns></returns>
      public int OnPlatformMeasurementStarted()
      {
         return base.FireEvent(PlatformMeasurementStarted);
      }

      /// <summary>
      /// Callback interface for native event signalling. 
      /// called by XDev XAPI after measurement starting event
      /// </summary>
      /// <returns></returns>
      public int OnPlatformMeasurementStarting()
      {
         // The starting notification has its own event, separate from PlatformMeasurementStarted,
         // so subscribers can tell the two phases apart.
         return base.FireEvent(PlatformMeasurementStarting);
      }

      /// <summary>
      /// Callback interface for native event signalling. 
      /// called by XDev XAPI after mmeasurement starting failed event
      /// </summary>
      /// <returns></returns>
      public int OnPlatformMeasurementStartingFailed()
      {
         // A failed start is reported through its own event rather than through
         // PlatformMeasurementStopped.
         return base.FireEvent(PlatformMeasurementStartingFailed);
      }

      /// <summary>
      /// Callback interface for native event signalling. 
      /// called by XDev XAPI after measurement stopped event
      /// </summary>
      /// <returns></returns>
      public int OnPlatformMeasurementStopped()
      {
         return base.FireEvent(PlatformMeasurementStopped);
      }

      #endregion

      #region ICalibrationEvents Members

      /// <summary>
      /// Raised only by OnPlatformOnlineCalibrationStarted below, like the other calibration
      /// events, each by its matching On... method.
      /// </summary>
      public event EventHandler<EventArgs> PlatformOnlineCalibrationStarted;

      public event EventHandler<EventArgs> PlatformOnlineCalibrationStarting;

      public event EventHandler<EventArgs> PlatformOnlineCalibrationStartingFailed;
      
      public event EventHandler<EventArgs> PlatformOnlineCalibrationStopped;
      
      /// <summary>
      /// Callback interface for native event signalling. 
      /// called by XDev XAPI after calibration started event
      /// </summary>
      /// <returns></returns>
      public int OnPlatformOnlineCalibrationStarted()
      {
         // Forwards the calibration-started notification and returns the FireEvent status to the
         // native caller.
         return base.FireEvent(PlatformOnlineCalibrationStarted);
      }

      /// <summary>
      /// Callback interface for native event signalling. 
      /// called by XDev XAPI after calibration starting event
      /// </summary>
      /// <returns></returns>
      public int OnPlatformOnlineCalibrationStarting()
      {
         // Raised for the starting phase, before the started notification handled above.
         return base.FireEvent(PlatformOnlineCalibrationStarting);
      }

      /// <summary>
      /// Callback interface for native event signalling. 
      /// called by XDev XAPI after calibrationstarting failed event
      /// </summary>
      /// <returns></returns>
      public int OnPlatformOnlineCalibrationStartingFailed()
      {
         // A failed calibration start has its own event, distinct from
         // PlatformOnlineCalibrationStopped.
         return base.FireEvent(PlatformOnlineCalibrationStartingFailed);
      }

      /// <summary>
      /// Callback interface for native event signalling. 
      /// called by XDev XAPI after calibration stopped event
      /// </summary>
      /// <returns></returns>
      public int OnPlatformOnlineCalibrationStopped()
      {
         // Last calibration callback; like the others it returns the status produced by
         // base.FireEvent.
         return base.FireEvent(PlatformOnlineCalibrationStopped);
      }

      #endregion
   }
}

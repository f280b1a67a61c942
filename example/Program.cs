/*
 * Drives one CAN platform object through a fixed sequence of host calls and prints each result to
 * the console. Main creates the platform and then takes one of three paths from the first
 * argument: "grid" opens a window with a PropertyGrid bound to the platform, any other argument is
 * read as a variable description file, and no argument runs RunJobs. RunJobs subscribes to the
 * platform's events before connecting, so that each raised event prints under the step that caused
 * it. It then uses the automation interface from a second thread and writes a general setting with
 * and without the configuration lock. Every path ends in Dispose, and the final line reports
 * Disposed and whether GeneralSettings became null.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using torneTec.Common.VariableFramework.VariableDescriptionModel;
using torneTec.ControlDesk.VariablesManagement.LegacyVarDescWrapper;
using torneTec.InterfaceDefinitions.CDNGPlatformManagement;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformObjects;

namespace CANPlatform.Example
{
    /// <summary>
    /// Does the host tool's part: creates the platform and runs each of its jobs once, printing what comes back.
    /// With a variable description file as argument it asks about that file; with "grid" it shows the platform's properties.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Key of the AppDomain data slot that RunJobs fills with { false, reason } to lock the
        /// configuration and then sets back to null.
        /// </summary>
        private const string ConfigurationAllowed = "torneTec.PlatformManagement.Automation.ConfigurationAllowed";

        /// <summary>
        /// Windows Forms and the PropertyGrid need a single-threaded apartment, so Main runs as
        /// STA; RunJobs later sets up an MTA thread on purpose to show the other case.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var platform = new torneTec.PlatformObjects.CANPlatform();
            // Create gets a new plain object as feature manager and null as configuration, and its
            // bool result is printed. RunJobs reads platform.Device afterwards, so this call has
            // to come first.
            Console.WriteLine($"Create: {platform.Create(new object(), null)}");

            // The comparison is exact and case-sensitive, so "Grid" is taken as a file path.
            if (args.Length > 0 && args[0] == "grid")
            {
                var form = new Form { Text = platform.DisplayName, Width = 500, Height = 600 };
                form.Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = platform });
                // Application.Run blocks until the window is closed, so Dispose below runs only
                // after that.
                Application.Run(form);
            }
            else if (args.Length > 0)
            {
                // Any other first argument is taken as the path of a variable description file.
                var container = new VariableDescriptionContainer(args[0]);
                Console.WriteLine($"SupportVariableDescription({args[0]}): {platform.SupportVariableDescription(container)}");
                // The facade turns the container into the description object that
                // ActivateVariableDescription accepts; each raster provider that comes back is
                // printed by its type name.
                var description = new LegacyVarDescFacade().AddVariableDescription(container);
                Console.WriteLine("Raster providers: " + string.Join(", ", platform.ActivateVariableDescription(description).Select(p => p.GetType().Name)));
                Console.WriteLine($"Device's description: {platform.Device.VariableDescriptionProvider.VariableDescription.Container.FilePath}");
            }
            else
            {
                RunJobs(platform);
            }
            // All three paths reach this line. The next line checks both the Disposed flag and
            // whether GeneralSettings is null afterwards.
            platform.Dispose();
            Console.WriteLine($"Dispose: disposed {platform.Disposed}, settings released {platform.GeneralSettings == null}");
        }

        private static void RunJobs(torneTec.PlatformObjects.CANPlatform platform)
        {
            Console.WriteLine($"Device {platform.Device.DeviceGuid}, sub-module {platform.Device.SubModuleNumber}, type {platform.ProvidedPlatformType}");
            Console.WriteLine($"Capabilities {platform.Capabilities}, IP address property {platform.IPAddressPropertyName}");
            Console.WriteLine($"AUTOSAR: has {platform.HasInformation(ExtensionInformation.ExtensionSupportsAutosar)}, "
                              + $"supports {platform.GetInformation(ExtensionInformation.ExtensionSupportsAutosar)}");

            // The host's own page is added before asking, so the two printouts show, for each
            // purpose, whether ProvideWizardPages passes host pages on.
            platform.WizardPages.Add("host page");
            Console.WriteLine("Wizard pages, AddDevice: " + string.Join(", ", platform.ProvideWizardPages(WizardPurpose.AddDevice, 1)));
            Console.WriteLine("Wizard pages, ConnectionPropertiesExtender: "
                              + string.Join(", ", platform.ProvideWizardPages(WizardPurpose.ConnectionPropertiesExtender, 1)));

            // Filtering on BrowsableAttribute.Yes keeps the properties marked Browsable(true) and
            // those with no Browsable attribute, which is the set a PropertyGrid shows.
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(platform, new Attribute[] { BrowsableAttribute.Yes }))
            {
                Console.WriteLine($"Grid: [{property.Category}] {property.DisplayName}: {property.Description}");
            }

            // The handlers are attached before Connect, so that events raised by any later step
            // print indented under that step.
            platform.PlatformPlugged += (s, e) => Console.WriteLine("  PlatformPlugged");
            platform.PlatformConnected += (s, e) => Console.WriteLine("  PlatformConnected");
            platform.PlatformDisconnected += (s, e) => Console.WriteLine("  PlatformDisconnected");
            platform.PlatformUnplugged += (s, e) => Console.WriteLine("  PlatformUnplugged");
            platform.PlatformMeasurementStartingFailed += (s, e) => Console.WriteLine("  PlatformMeasurementStartingFailed");
            platform.PlatformOnlineCalibrationStartingFailed += (s, e) => Console.WriteLine("  PlatformOnlineCalibrationStartingFailed");
            platform.PlatformMeasurementDataLossDetected += (s, e) => Console.WriteLine($"  PlatformMeasurementDataLossDetected at {e.Timestamp}");

            Console.WriteLine("Connect:");
            platform.Connect();
            Console.WriteLine($"  {platform.ConnectionState}");
            // The licence flag is printed before the start, so that a StartingFailed line below
            // can be matched to it.
            Console.WriteLine($"Start measurement (licence: {platform.IsLicenseValidForMeasurement}):");
            platform.StartMeasurement();
            Console.WriteLine($"  {platform.MeasurementState}");
            Console.WriteLine($"Start online calibration (licence: {platform.IsLicenseValidForOnlineTransition}):");
            platform.StartOnlineCalibration();
            Console.WriteLine($"  {platform.CalibrationState}");
            Console.WriteLine("Disconnect:");
            platform.Disconnect();
            Console.WriteLine($"  {platform.ConnectionState}");

            // The calls go through the IPmCANMonitoringPlatform interface from a new thread. Join
            // waits for that thread, so its output does not mix with the lines that follow.
            var thread = new Thread(() =>
            {
                IPmCANMonitoringPlatform automation = platform;
                Console.WriteLine("Automation from another thread:");
                automation.Connect();
                Console.WriteLine($"  {automation.Name} {automation.Type} {automation.ConnectionState}");
                automation.Disconnect();
                Console.WriteLine($"  then {automation.ConnectionState}");
            });
            // The thread is made MTA, unlike the STA main thread, so the automation calls arrive
            // from outside the main apartment.
            thread.SetApartmentState(ApartmentState.MTA);
            thread.Start();
            thread.Join();

            IPmCANMonitoringGeneralSettings settings = platform.GeneralSettings;
            // This first write happens with no lock set and is read back at once.
            settings.EnablePlatform = false;
            Console.WriteLine($"General setting EnablePlatform written: {settings.EnablePlatform}");
            // Sets the lock slot before the second write. The catch handles only
            // InvalidOperationException, so any other exception ends the program, and the printout
            // shows the value after the refusal.
            AppDomain.CurrentDomain.SetData(ConfigurationAllowed, new object[] { false, "the configuration is locked" });
            try
            {
                settings.EnablePlatform = true;
            }
            catch (InvalidOperationException e)
            {
                Console.WriteLine($"  under the configuration lock: refused, \"{e.Message}\", still {settings.EnablePlatform}");
            }
            // Clears the slot. Without this, the lock would stay set in the AppDomain for the rest
            // of the process, including the steps below.
            AppDomain.CurrentDomain.SetData(ConfigurationAllowed, null);

            // Reports a change of the named device property, then prints IsDirty to show whether
            // the platform marked the experiment as changed.
            platform.OnSingleDevicePropertyChanged("Command_MarkExperimentAsDirty");
            Console.WriteLine($"Device property Command_MarkExperimentAsDirty changed: dirty {platform.IsDirty}");
            Console.WriteLine("Buffer overflow:");
            // 12.5 is passed as the overflow time. If the platform raises
            // PlatformMeasurementDataLossDetected, the handler attached above prints the event's
            // Timestamp.
            platform.OnPlatformMeasurementBufferOverflowDetected(12.5);
        }
    }
}

/*
 * Tests the CAN platform through its public members: what Create hands to the device, how the
 * platform describes itself to the host, its wizard pages and property grid, when the search
 * attributes are enabled, and how device callbacks become events. Every test builds its platform
 * through CreatePlatform, which already asserts that Create succeeds. Parallel runs are switched
 * off for the whole assembly, because the automation tests change an AppDomain data slot and read
 * static lock state that every test shares.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using torneTec.InterfaceDefinitions.CDNGPlatformManagement;
using torneTec.InterfaceDefinitions.PlatformManagement;
using torneTec.PlatformManagement.Automation;
using torneTec.PlatformObjects.Controls.InterfaceSelectionWizardPage;
using torneTec.PlatformObjects.UITypeEditors;
using torneTec.Visualization;
using torneTec.Visualization.PropertyGrid;
using Xunit;
using Platform = torneTec.PlatformObjects.CANPlatform;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CANPlatform.Tests
{
    public class PlatformTests
    {
        /// <summary>
        /// Create gets a bare object and null and must return true, so any test built on this
        /// helper fails here first if Create is refused.
        /// </summary>
        internal static Platform CreatePlatform()
        {
            var platform = new Platform();
            Assert.True(platform.Create(new object(), null));
            return platform;
        }

        [Fact]
        public void CreateHandsTheDaqProcessorInputsToTheDevice()
        {
            var device = CreatePlatform().Device;

            // One successful Create makes exactly one DAQ processor, with a message wrapper of
            // owner type 6 and sub-module 60, the same number the device reports as
            // SubModuleNumber.
            Assert.Equal(1, device.DaqProcessorsCreated);
            Assert.Equal(6, device.MessageHandlerWrapper.OwnerType);
            Assert.Equal(60, device.MessageHandlerWrapper.SubModule);
            Assert.NotNull(device.VariableDescriptionProvider);
        }

        [Fact]
        public void MessagesNameTheCurrentDisplayName()
        {
            var platform = CreatePlatform();
            // The name changes after Create, so the wrapper must read the display name when a
            // message is reported, not when it was made: "CAN 2" plus ": " plus "lost frames".
            platform.Name = "CAN 2";

            Assert.Equal("CAN 2: lost frames", platform.Device.MessageHandlerWrapper.Report("lost frames"));
        }

        [Fact]
        public void ARefusedCreateHandsNothingOver()
        {
            var platform = CreatePlatform();

            // A second Create on the same platform returns false and leaves the DAQ processor
            // count at one, so the device gets no second set of inputs.
            Assert.False(platform.Create(new object(), null));
            Assert.Equal(1, platform.Device.DaqProcessorsCreated);
        }

        [Fact]
        public void DisposeReleasesTheSettingsOnce()
        {
            var platform = CreatePlatform();

            platform.Dispose();
            platform.Dispose();

            Assert.True(platform.Disposed);
            Assert.Null(platform.CANSettings);
            Assert.Null(platform.GeneralSettings);
        }

        [Fact]
        public void TellsTheHostWhatItIs()
        {
            var platform = CreatePlatform();

            Assert.Equal(new Guid("D21EC9F4-FDD6-45D6-B49D-A33AFAAE8112"), platform.Device.DeviceGuid);
            Assert.Equal(60, platform.Device.SubModuleNumber);
            Assert.Equal(PfmPlatformType.CANDevices, platform.ProvidedPlatformType);
            // Assert.Equal on the flags value means online calibration is the only capability
            // reported, not just one among several.
            Assert.Equal(Capabilities.CanStartOnlineCalibration, platform.Capabilities);
            Assert.Equal("CANInterface_SearchAttributes_IpAddresses_Inherited", platform.IPAddressPropertyName);
            Assert.True(platform.HasInformation(ExtensionInformation.ExtensionSupportsAutosar));
            Assert.Equal(true, platform.GetInformation(ExtensionInformation.ExtensionSupportsAutosar));
            // Answered by the base.
            Assert.True(platform.HasInformation(ExtensionInformation.ExtensionSupportsInheritance));
            Assert.Equal(true, platform.GetInformation(ExtensionInformation.ExtensionSupportsInheritance));
        }

        [Fact]
        public void AddDevicePutsTheInterfaceSelectionPageBeforeTheBasePages()
        {
            var platform = CreatePlatform();
            object first = new object(), second = new object();
            platform.WizardPages.AddRange(new[] { first, second });

            // For AddDevice the result is a new interface selection page bound to the very
            // InterfaceSelectionForPropertyGrid object, then the base pages in their order; for
            // ConnectionPropertiesExtender only the base pages come back.
            var pages = platform.ProvideWizardPages(WizardPurpose.AddDevice, 1);

            Assert.Equal(3, pages.Length);
            Assert.Same(platform.InterfaceSelectionForPropertyGrid, ((InterfaceSelectionWizardPage)pages[0]).InterfaceSelection);
            Assert.Equal(new[] { first, second }, pages.Skip(1));
            Assert.Equal(new[] { first, second }, platform.ProvideWizardPages(WizardPurpose.ConnectionPropertiesExtender, 1));
        }

        [Fact]
        public void ThePropertyGridShowsTheBrowsableProperties()
        {
            // Only properties marked browsable are kept, as the property grid shows them; the
            // names are sorted so the check does not hang on declaration order.
            var properties = TypeDescriptor.GetProperties(CreatePlatform(), new Attribute[] { BrowsableAttribute.Yes });

            Assert.Equal(new[] { "ActiveVariableDescriptionInternal", "CANSettings", "DAQSettings", "GeneralSettings",
                                 "InterfaceSearchAttributes", "InterfaceSelectionForPropertyGrid", "TypeInternal" },
                         properties.Cast<PropertyDescriptor>().Select(p => p.Name).OrderBy(n => n));
            var selection = properties["InterfaceSelectionForPropertyGrid"];
            Assert.Equal("CAN Interface Selection", selection.Category);
            Assert.Equal("Interface", selection.DisplayName);
            Assert.IsType<InterfaceSelectionUITypeEditor>(selection.GetEditor(typeof(UITypeEditor)));
            Assert.IsType<DSCANSettingsBitTimingParametersTypeEditor>(properties["CANSettings"].GetEditor(typeof(UITypeEditor)));
            Assert.Equal("Search Attributes", properties["InterfaceSearchAttributes"].DisplayName);
            Assert.Equal("InterfaceSearchAttributesEnabled",
                         properties["InterfaceSearchAttributes"].Attributes.OfType<DependencyInvokeBindingAttribute>().Single().PropertyName);
            Assert.Equal("DAQ Settings", properties["DAQSettings"].Category);
            Assert.Equal("General Settings", properties["GeneralSettings"].Category);
            // Categories are grouped by Order / 1000 and each group may carry only one category
            // name, so properties whose Order values give the same quotient must share a category.
            var categories = properties.Cast<PropertyDescriptor>().SelectMany(p => p.Attributes.OfType<LocalizableCategoryAttribute>());
            Assert.All(categories.GroupBy(c => c.Order / 1000), g => Assert.Single(g.Select(c => c.Category).Distinct()));
        }

        /// <summary>
        /// Rows trace the rule: disconnected with inheritance off gives enabled; inheritance on
        /// with the IP address inherited gives disabled; inheritance on without it gives enabled;
        /// connected gives disabled even with inheritance off.
        /// </summary>
        [Theory]
        [InlineData(false, false, false, true)]
        [InlineData(false, true, true, false)]
        [InlineData(false, true, false, true)]
        [InlineData(true, false, false, false)]
        public void SearchAttributesAreEnabledWhileDisconnectedAndTheIPAddressIsNotInherited(
            bool connected, bool inheritance, bool ipAddressInherited, bool enabled)
        {
            var platform = CreatePlatform();
            platform.InheritanceSettings.InheritanceEnabled = inheritance;
            platform.InheritanceSettings.IPAddressEnabled = ipAddressInherited;
            if (connected)
            {
                platform.Connect();
            }

            Assert.Equal(enabled, platform.InterfaceSearchAttributesEnabled);
        }

        [Fact]
        public void ReadingTheInterfaceSelectionRefreshesItsChannels()
        {
            var platform = CreatePlatform();
            platform.Device.Channels.Add("CAN 1");

            // Reading InterfaceSelectionForPropertyGrid does not refresh, so it still lists no
            // channel; reading InterfaceSelection does, and the one available channel becomes the
            // current selection.
            Assert.Empty(platform.InterfaceSelectionForPropertyGrid.AvailableChannels);
            Assert.Equal(new[] { "CAN 1" }, platform.InterfaceSelection.AvailableChannels);
            Assert.Equal("CAN 1", platform.InterfaceSelection.CurrentSelection);
        }

        [Fact]
        public void TheHostsLicenceRefusesMeasurementAndOnlineCalibration()
        {
            var platform = CreatePlatform();
            var raised = new List<string>();
            platform.PlatformMeasurementStartingFailed += (s, e) => raised.Add("measurement");
            platform.PlatformOnlineCalibrationStartingFailed += (s, e) => raised.Add("calibration");
            platform.Connect();

            Assert.False(platform.CanStartMeasurement());
            Assert.False(platform.CanStartOnlineCalibration());
            // Starting anyway raises the StartingFailed events, measurement before calibration as
            // called, and leaves the states at Stopped and Offline.
            platform.StartMeasurement();
            platform.StartOnlineCalibration();

            Assert.Equal(new[] { "measurement", "calibration" }, raised);
            Assert.Equal(MeasurementState.Stopped, platform.MeasurementState);
            Assert.Equal(PlatformCalibrationState.Offline, platform.CalibrationState);
        }

        [Fact]
        public void OnlyTheDirtyCommandMarksThePlatformDirty()
        {
            var platform = CreatePlatform();
            var names = new[] { "Baudrate" };
            var none = new string[0];

            // Every callback answers 0; a plain property name or an empty list of names leaves the
            // platform clean, and only the name Command_MarkExperimentAsDirty sets IsDirty.
            Assert.Equal(0, platform.OnSingleDevicePropertyChanged("Baudrate"));
            Assert.False(platform.IsDirty);
            Assert.Equal(0, platform.OnMultipleDevicePropertiesChanged(ref names));
            Assert.Equal(0, platform.OnMultipleDevicePropertiesChanged(ref none));
            Assert.False(platform.IsDirty);
            Assert.Equal(0, platform.OnSingleDevicePropertyChanged("Command_MarkExperimentAsDirty"));
            Assert.True(platform.IsDirty);
        }

        [Fact]
        public void DeviceEventsReachTheSubscribers()
        {
            var platform = CreatePlatform();
            var raised = new List<string>();
            platform.PlatformConnected += (s, e) => raised.Add("connected");
            platform.PlatformPlugged += (s, e) => raised.Add("plugged");
            platform.PlatformDisconnected += (s, e) => raised.Add("disconnected");
            platform.PlatformUnplugged += (s, e) => raised.Add("unplugged");
            platform.PlatformMeasurementStarting += (s, e) => raised.Add("measurement starting");
            platform.PlatformOnlineCalibrationStarting += (s, e) => raised.Add("calibration starting");

            // Connect raises plugged before connected, Disconnect raises disconnected before
            // unplugged, and the two start calls raise their Starting events between them, as the
            // expected list gives in order.
            platform.Connect();
            Assert.Equal(ConnectionState.Connected, platform.ConnectionState);
            platform.StartMeasurement();
            platform.StartOnlineCalibration();
            platform.Disconnect();

            Assert.Equal(new[] { "plugged", "connected", "measurement starting", "calibration starting", "disconnected", "unplugged" }, raised);
            // Callbacks with no subscriber, such as these two, still answer 0 without throwing.
            Assert.Equal(0, platform.OnPlatformMeasurementStarted());
            Assert.Equal(0, platform.OnPlatformOnlineCalibrationStopped());
        }

        [Fact]
        public void EachSubscriberGetsTheBufferOverflowTimestamp()
        {
            var platform = CreatePlatform();
            // With no subscriber yet the overflow callback still answers 0, and this 1.5 reaches
            // nobody.
            Assert.Equal(0, platform.OnPlatformMeasurementBufferOverflowDetected(1.5));
            var timestamps = new List<double>();
            platform.PlatformMeasurementDataLossDetected += (s, e) => timestamps.Add(e.Timestamp);
            platform.PlatformMeasurementDataLossDetected += (s, e) => timestamps.Add(e.Timestamp);

            // Each handler receives the timestamp, so the list holds 2.25 twice and never the 1.5
            // sent before subscribing.
            Assert.Equal(0, platform.OnPlatformMeasurementBufferOverflowDetected(2.25));

            Assert.Equal(new[] { 2.25, 2.25 }, timestamps);
        }
    }
}

/*
 * Tests which variable description files the platform supports and what activating a description
 * hands back and leaves with the device. Files come from a data folder under the test's base
 * directory, and descriptions pass through the legacy facade before activation.
 */
using System;
using System.IO;
using System.Linq;
using torneTec.Common.VariableFramework.RasterService.Provider.OnChange;
using torneTec.Common.VariableFramework.VariableDescriptionModel;
using torneTec.ControlDesk.BusDecoder.VariableFrameworkBusModel.Raster;
using torneTec.ControlDesk.VariablesManagement.LegacyVarDescWrapper;
using Xunit;

namespace CANPlatform.Tests
{
    public class VariableDescriptionTests
    {
        private static VariableDescriptionContainer Container(string file)
        {
            return new VariableDescriptionContainer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", file));
        }

        [Fact]
        public void FibexDescriptionWithCanClusterIsSupported()
        {
            Assert.True(PlatformTests.CreatePlatform().SupportVariableDescription(Container("can.xml")));
        }

        [Theory]
        [InlineData("lin.arxml")]
        [InlineData("body.dbc")]
        public void OtherBusOrFormatIsNotSupported(string file)
        {
            Assert.False(PlatformTests.CreatePlatform().SupportVariableDescription(Container(file)));
        }

        [Fact]
        public void RasterProvidersShareTheDescriptionsContainer()
        {
            var container = Container("can.xml");
            var description = new LegacyVarDescFacade().AddVariableDescription(container);

            // Activation yields two raster providers, the variable description one first and the
            // on-change one second, and both give back the very container the description was made
            // from.
            var providers = PlatformTests.CreatePlatform().ActivateVariableDescription(description).ToArray();

            Assert.Equal(2, providers.Length);
            Assert.Same(container, Assert.IsType<VariableDescriptionRasterProvider>(providers[0]).Container);
            Assert.Same(container, Assert.IsType<OnChangeRasterProvider>(providers[1]).Container);
        }

        [Fact]
        public void DeviceSeesTheDescriptionAskedForLast()
        {
            var platform = PlatformTests.CreatePlatform();
            var facade = new LegacyVarDescFacade();
            platform.ActivateVariableDescription(facade.AddVariableDescription(Container("can.xml")));
            var last = Container("lin.arxml");

            // A second activation replaces what the device holds: its provider now carries the
            // last description, and its raster provider is the first one this call returned.
            var providers = platform.ActivateVariableDescription(facade.AddVariableDescription(last)).ToArray();

            var provider = platform.Device.VariableDescriptionProvider;
            Assert.Same(last, provider.VariableDescription.Container);
            Assert.Same(providers[0], provider.RasterProvider);
        }
    }
}

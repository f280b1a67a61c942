using torneTec.PlatformObjects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CANPlatform.Tests
{
    public class PlatformTests
    {
        [Fact]
        public void CreateHandsTheDaqProcessorInputsToTheDevice()
        {
            var platform = new torneTec.PlatformObjects.CANPlatform();

            Assert.True(platform.Create(new object(), null));

            var device = platform.Device;
            Assert.Equal(1, device.DaqProcessorsCreated);
            Assert.Equal(6, device.MessageHandlerWrapper.OwnerType);
            Assert.Equal(60, device.MessageHandlerWrapper.SubModule);
            Assert.NotNull(device.VariableDescriptionProvider);
            platform.Name = "CAN 2";
            Assert.Equal("CAN 2: lost frames", device.MessageHandlerWrapper.Report("lost frames"));
        }
    }
}

// Stand-in for the host tool's parts: its platform management definitions, the device interfaces,
// the DAQ processor creator and the message handling. Only the members the platform uses.
using System;
using torneTec.MessageHandlerWrapper.Interfaces;

namespace torneTec.InterfaceDefinitions.CDNGPlatformManagement
{
    public enum PfmPlatformType { CANDevices }

    public enum WizardPurpose { AddDevice, ConnectionPropertiesExtender }

    public enum ExtensionInformation { ExtensionSupportsAutosar, ExtensionSupportsInheritance }
}

namespace torneTec.InterfaceDefinitions.PlatformManagement
{
    public class MeasurementEventArgs : EventArgs
    {
        public MeasurementEventArgs(double timestamp)
        {
            Timestamp = timestamp;
        }

        public double Timestamp { get; }
    }

    public delegate void MeasurementEventHandler(object sender, MeasurementEventArgs e);

    public interface IConnectionEvents
    {
        event EventHandler<EventArgs> PlatformConnected;
        event EventHandler<EventArgs> PlatformDisconnected;
        event EventHandler<EventArgs> PlatformPlugged;
        event EventHandler<EventArgs> PlatformUnplugged;
    }

    public interface IMeasurementEvents
    {
        event EventHandler<EventArgs> PlatformMeasurementDataLost;
        event EventHandler<EventArgs> PlatformMeasurementStarted;
        event EventHandler<EventArgs> PlatformMeasurementStarting;
        event EventHandler<EventArgs> PlatformMeasurementStartingFailed;
        event EventHandler<EventArgs> PlatformMeasurementStopped;
        event MeasurementEventHandler PlatformMeasurementDataLossDetected;
    }

    public interface ICalibrationEvents
    {
        event EventHandler<EventArgs> PlatformOnlineCalibrationStarted;
        event EventHandler<EventArgs> PlatformOnlineCalibrationStarting;
        event EventHandler<EventArgs> PlatformOnlineCalibrationStartingFailed;
        event EventHandler<EventArgs> PlatformOnlineCalibrationStopped;
    }

    public interface IPlatformMeasurement : IMeasurementEvents { }

    public interface IPlatformCalibration : ICalibrationEvents { }
}

namespace torneTec.Common.InterfaceDefinitions.DeviceInterfacesLib
{
    public interface IConnectionDeviceEvents
    {
        int OnPlatformConnected();
        int OnPlatformDisconnected();
        int OnPlatformPlugged();
        int OnPlatformUnplugged();
    }

    public interface IMeasurementDeviceEvents
    {
        int OnPlatformMeasurementDataLost();
        int OnPlatformMeasurementStarted();
        int OnPlatformMeasurementStarting();
        int OnPlatformMeasurementStartingFailed();
        int OnPlatformMeasurementStopped();
        int OnPlatformMeasurementBufferOverflowDetected(double timestamp);
    }

    public interface ICalibrationDeviceEvents
    {
        int OnPlatformOnlineCalibrationStarted();
        int OnPlatformOnlineCalibrationStarting();
        int OnPlatformOnlineCalibrationStartingFailed();
        int OnPlatformOnlineCalibrationStopped();
    }
}

namespace torneTec.ControlDesk.Devices.DaqProcessor
{
    /// <summary>
    /// Implemented by a device that builds a DAQ processor from the two GCHandle pointers it is given.
    /// </summary>
    public interface IDaqProcessorCreator
    {
        void CreateDaqProcessor(IntPtr messageHandlerWrapper, IntPtr variableDescriptionProvider);
    }
}

namespace torneTec.MessageHandlerWrapper.Interfaces
{
    public interface IMessageHandlerWrapper
    {
        int OwnerType { get; }
        int SubModule { get; }
        string Report(string message);
    }
}

namespace torneTec.MessageHandlerWrapper
{
    public class MessageHandlerWrapperFactory
    {
        public IMessageHandlerWrapper Create(int ownerType, int subModule, Func<string> displayName)
        {
            return new Wrapper(ownerType, subModule, displayName);
        }

        private class Wrapper : IMessageHandlerWrapper
        {
            private readonly Func<string> displayName;

            public Wrapper(int ownerType, int subModule, Func<string> displayName)
            {
                OwnerType = ownerType;
                SubModule = subModule;
                this.displayName = displayName;
            }

            public int OwnerType { get; }

            public int SubModule { get; }

            /// <summary>
            /// Gives the message as the host's message view shows it, under the owner's current name.
            /// </summary>
            public string Report(string message)
            {
                return displayName() + ": " + message;
            }
        }
    }
}

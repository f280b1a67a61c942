// Stand-in for the host tool's parts: its automation type library, the STA invoker, the
// automation flag and the tool automation lock. Only the members the platform uses.
using System;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace torneTec.PlatformManagement.Automation
{
    [Flags]
    public enum Capabilities
    {
        None = 0,
        CanStartOnlineCalibration = 1
    }

    public enum ConnectionState { Disconnected, Connected }

    public enum MeasurementState { Stopped, Running }

    public enum PlatformCalibrationState { Offline, Online }

    public enum PlatformProposedCalibrationState { Offline, Online }

    public enum PlugState { Unplugged, Plugged }

    public enum PlatformType { BusMonitoring }

    public interface IPmCANSettings { }

    public interface IPmCANbasedDAQSettings { }

    public interface IPmCANInterfaceSelection { }

    public interface IPmInheritanceSettings
    {
        bool InheritanceEnabled { get; }
        bool IPAddressEnabled { get; }
    }

    public interface IPmCANMonitoringGeneralSettings
    {
        bool DisplayStatusInformation { get; set; }
        bool EnablePlatform { get; set; }
        bool EnableResynchronizePlatform { get; set; }
        bool ModelIsExecutedInRealTime { get; set; }
        bool PreferSettingsFromVariableDescription { get; set; }
        bool ReadSettingsFromVariableDescription { get; set; }
    }

    public interface IPmCANMonitoringPlatform
    {
        object ActiveVariableDescription { get; }
        IPmCANSettings CANSettings { get; }
        PlatformCalibrationState CalibrationState { get; }
        Capabilities Capabilities { get; }
        ConnectionState ConnectionState { get; }
        IPmCANbasedDAQSettings DAQSettings { get; }
        string DisplayName { get; }
        IPmCANMonitoringGeneralSettings GeneralSettings { get; }
        IPmInheritanceSettings InheritanceSettings { get; }
        IPmCANInterfaceSelection InterfaceSelection { get; }
        bool IsAssignable { get; }
        MeasurementState MeasurementState { get; }
        string Name { get; }
        PlugState PlugState { get; }
        PlatformProposedCalibrationState ProposedCalibrationState { get; }
        PlatformType Type { get; }
        string UniqueName { get; }
        object VariableDescriptions { get; }
        bool CanStartMeasurement();
        bool CanStartOnlineCalibration();
        bool CanStopMeasurement();
        bool CanStopOnlineCalibration();
        void Connect();
        void Disconnect();
        void StartMeasurement();
        void StartOnlineCalibration();
        void StopMeasurement();
        void StopOnlineCalibration();
    }
}

namespace torneTec.Common.Automation
{
    /// <summary>
    /// Moves automation calls onto an STA thread, as the host moves them onto its main thread.
    /// </summary>
    public class STAInvoker
    {
        public delegate T STACallWrapper<T>();

        public delegate void STACallWrapperVoid();

        public delegate void STACallWrapperVoid<T>(T value);

        public bool InvokeRequired
        {
            get { return Thread.CurrentThread.GetApartmentState() != ApartmentState.STA; }
        }

        public T Call<T>(STACallWrapper<T> method)
        {
            T result = default(T);
            Run(() => result = method());
            return result;
        }

        public void Call(STACallWrapperVoid method)
        {
            Run(() => method());
        }

        public void Call<T>(STACallWrapperVoid<T> method, T value)
        {
            Run(() => method(value));
        }

        private static void Run(Action action)
        {
            ExceptionDispatchInfo error = null;
            var thread = new Thread(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = ExceptionDispatchInfo.Capture(e);
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            error?.Throw();
        }
    }

    /// <summary>
    /// Marks the current thread's work as an automation request while the scope is open.
    /// </summary>
    public sealed class AutomationFlag : IDisposable
    {
        [ThreadStatic]
        private static bool isSet;

        private readonly bool previous;

        public AutomationFlag() : this(true)
        {
        }

        public AutomationFlag(bool automation)
        {
            previous = isSet;
            isSet = automation;
        }

        public static bool IsSet
        {
            get { return isSet; }
        }

        public void Dispose()
        {
            isSet = previous;
        }
    }
}

namespace torneTec.ControlDesk.ReentrancyLib.Sync
{
    public static class ReentrancyLock
    {
        private static readonly SemaphoreSlim toolautomationLock = new SemaphoreSlim(1, 1);

        public static bool ToolautomationLocked
        {
            get { return toolautomationLock.CurrentCount == 0; }
        }

        public static IDisposable GetToolautomationLock()
        {
            toolautomationLock.Wait();
            return new Releaser();
        }

        private sealed class Releaser : IDisposable
        {
            private int released;

            public void Dispose()
            {
                if (Interlocked.Exchange(ref released, 1) == 0)
                {
                    toolautomationLock.Release();
                }
            }
        }
    }
}

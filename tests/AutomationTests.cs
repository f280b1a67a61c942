/*
 * Checks the platform's automation interface from an STA thread, as the host's main thread is, and
 * from another thread, each check running on a fresh thread through Run. Members must answer on
 * both kinds of thread, only calls from the other thread may hold the tool automation lock, and
 * the general settings must read, write and refuse writes as the AppDomain slot below allows.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Threading;
using torneTec.Common.Automation;
using torneTec.ControlDesk.ReentrancyLib.Sync;
using torneTec.PlatformManagement.Automation;
using Xunit;

namespace CANPlatform.Tests
{
    public class AutomationTests
    {
        /// <summary>
        /// Key of the AppDomain data slot that decides whether a settings write is refused: the
        /// tests store an array of false and a message there to refuse, or null to allow.
        /// </summary>
        private const string ConfigurationAllowed = "torneTec.PlatformManagement.Automation.ConfigurationAllowed";

        /// <summary>
        /// Runs the action on a thread of its own: an STA thread, as the host's main thread is, or another one.
        /// </summary>
        private static void Run(bool onSta, Action action)
        {
            // The worker's exception is kept here instead of escaping, since an unhandled
            // exception on a thread of its own would end the test process instead of failing the
            // test; Join makes the value visible here before it is checked.
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception e) { error = e; }
            });
            thread.SetApartmentState(onSta ? ApartmentState.STA : ApartmentState.MTA);
            thread.Start();
            thread.Join();
            if (error != null)
            {
                throw new Exception(onSta ? "On the STA thread" : "On another thread", error);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EveryPlatformMemberAnswersOnEveryThread(bool onSta)
        {
            var platform = PlatformTests.CreatePlatform();
            IPmCANMonitoringPlatform automation = platform;

            Run(onSta, () =>
            {
                // GetMethods on an interface gives only the methods it declares, property getters
                // among them, and Invoke with null arguments suits only parameterless ones, so
                // this loop calls each declared member once and fails if any throws or takes a
                // parameter.
                foreach (var member in typeof(IPmCANMonitoringPlatform).GetMethods())
                {
                    member.Invoke(automation, null);
                }
                // Connect is called again after the loop, so the checks below start connected
                // whatever order reflection gave the members in.
                automation.Connect();
                Assert.Equal(ConnectionState.Connected, automation.ConnectionState);
                Assert.Equal(PlugState.Plugged, automation.PlugState);
                Assert.False(automation.CanStartMeasurement());
                Assert.Equal("CANPlatform", automation.Name);
                Assert.Equal(PlatformType.BusMonitoring, automation.Type);
                Assert.Same(platform.CANSettings, automation.CANSettings);
                Assert.Same(platform.GeneralSettings, automation.GeneralSettings);
                Assert.Same(platform.InheritanceSettings, automation.InheritanceSettings);
                automation.Disconnect();
                Assert.Equal(ConnectionState.Disconnected, automation.ConnectionState);
            });
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void OnlyCallsFromAnotherThreadHoldTheToolAutomationLock(bool onSta, bool locked)
        {
            IPmCANMonitoringPlatform automation = PlatformTests.CreatePlatform();
            // Both stay null unless the PlatformConnected handler runs, so the asserts below also
            // fail if Connect never raises the event.
            bool? lockSeen = null, automationSeen = null;
            ((torneTec.PlatformObjects.CANPlatform)automation).PlatformConnected += (s, e) =>
            {
                lockSeen = ReentrancyLock.ToolautomationLocked;
                automationSeen = AutomationFlag.IsSet;
            };

            // Data rows: on the STA thread the lock is expected free, on the other thread held;
            // the automation flag is expected set in both, and both must be cleared once Connect
            // returns.
            Run(onSta, automation.Connect);

            Assert.Equal(locked, lockSeen);
            Assert.Equal(true, automationSeen);
            Assert.False(ReentrancyLock.ToolautomationLocked);
            Assert.False(AutomationFlag.IsSet);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void EveryGeneralSettingIsReadAndWrittenOnEveryThread(bool onSta)
        {
            var settings = PlatformTests.CreatePlatform().GeneralSettings;

            Run(onSta, () =>
            {
                // The cast requires every property of the settings interface to be a bool; each is
                // flipped, for example true to false, and read back on the same thread.
                foreach (var setting in typeof(IPmCANMonitoringGeneralSettings).GetProperties())
                {
                    var value = (bool)setting.GetValue(settings);
                    setting.SetValue(settings, !value);
                    Assert.Equal(!value, setting.GetValue(settings));
                }
            });
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheConfigurationLockRefusesAWriteWithItsMessage(bool onSta)
        {
            var settings = PlatformTests.CreatePlatform().GeneralSettings;
            AppDomain.CurrentDomain.SetData(ConfigurationAllowed, new object[] { false, "configuration is locked" });
            try
            {
                Run(onSta, () =>
                {
                    foreach (var setting in typeof(IPmCANMonitoringGeneralSettings).GetProperties())
                    {
                        var value = setting.GetValue(settings);
                        // SetValue wraps whatever the setter throws in a
                        // TargetInvocationException, so the setter's own InvalidOperationException
                        // is the inner one.
                        var error = Assert.Throws<TargetInvocationException>(() => setting.SetValue(settings, !(bool)value));
                        Assert.IsType<InvalidOperationException>(error.InnerException);
                        Assert.Equal("configuration is locked", error.InnerException.Message);
                        Assert.Equal(value, setting.GetValue(settings));
                    }
                });
            }
            finally
            {
                // The slot is shared by the whole process, so it is cleared even on failure to
                // keep later tests from meeting a locked configuration.
                AppDomain.CurrentDomain.SetData(ConfigurationAllowed, null);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void AWriteGoesThroughWithoutALockMessage(bool withData)
        {
            var settings = PlatformTests.CreatePlatform().GeneralSettings;
            // Neither case may refuse the write: an array whose message slot holds an int instead
            // of a string, and no data at all.
            AppDomain.CurrentDomain.SetData(ConfigurationAllowed, withData ? new object[] { false, 1 } : null);
            try
            {
                settings.EnablePlatform = false;

                Assert.False(settings.EnablePlatform);
            }
            finally
            {
                AppDomain.CurrentDomain.SetData(ConfigurationAllowed, null);
            }
        }
    }
}

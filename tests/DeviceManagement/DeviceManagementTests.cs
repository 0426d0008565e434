using System;
using System.Linq;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.SubsystemControl.Classes;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Xunit;

namespace TORRAFEN.Tests
{
    /// <summary>
    /// The stand-in instrument in a mode and DeviceManagement made for it, for each test and ended
    /// after it, and what the serial and the Wi-Fi tests both check.
    /// </summary>
    public abstract class DeviceManagementTests : IDisposable
    {
        private protected readonly StandInInstrument instrument;
        private protected readonly DeviceManagementHost host;

        /// <summary>
        /// Starts the instrument, then the host that makeHost makes for the instrument's address.
        /// </summary>
        private protected DeviceManagementTests(string mode, Func<string, DeviceManagementHost> makeHost)
        {
            instrument = StandInInstrument.Start(mode);
            try
            {
                host = makeHost(instrument.Address);
            }
            catch
            {
                instrument.Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            host.Dispose();
            instrument.Dispose();
        }

        /// <summary>
        /// Connects, presses HoldRun remotely and checks the line the instrument printed for it, then
        /// reads one screen by remote control and checks its size.
        /// </summary>
        protected void AssertKeyPressSentAndScreenRead(string keyLine, (int Width, int Height) screenSize)
        {
            host.Connect();

            host.Trigger(EventID.RemoteKeyPressedEvent, SelmetraKeyID.HoldRun);
            host.Next(EventID.KeyPressedReadyEvent);
            Assert.Equal(keyLine, instrument.WaitFor("KEY").Single());

            host.Trigger(EventID.StartRemoteControlEvent, 200);
            var screen = (SelmetraScreen)host.Next(EventID.UpdateRemoteScreenEvent).Parameters.GetObject(0);
            host.Trigger(EventID.StopRemoteControlEvent);
            Assert.Equal(screenSize, (screen.Image.Width, screen.Image.Height));
        }
    }
}

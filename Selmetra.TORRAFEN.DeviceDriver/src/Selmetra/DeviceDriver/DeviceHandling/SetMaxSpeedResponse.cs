/*
 * Tells the caller of a max-speed change whether the port must be reopened: Reconnect carries the
 * new port settings, NoAction carries none, and the private constructor limits instances to these
 * two forms.
 */
using Selmetra.TORRAFEN.Common;

namespace Selmetra.DeviceDriver.DeviceHandling
{
	public class SetMaxSpeedResponse
	{
		public bool ReconnectRequired { get; }
		public PortSettings ReconnectPortSettings { get; }

		public static SetMaxSpeedResponse Reconnect(PortSettings reconnectPortSettings)
		{
			return new SetMaxSpeedResponse(true, reconnectPortSettings);
		}

		public static SetMaxSpeedResponse NoAction => new SetMaxSpeedResponse(false, null);

		private SetMaxSpeedResponse(bool reconnectRequired, PortSettings reconnectPortSettings)
		{
			ReconnectRequired = reconnectRequired;
			ReconnectPortSettings = reconnectPortSettings;
		}
	}
}

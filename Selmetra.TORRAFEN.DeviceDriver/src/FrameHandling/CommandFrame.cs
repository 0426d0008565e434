/*
 * Carries one outgoing command: its ID and payload, the timeout CommandModule passes to the port's
 * send, and a stopwatch that CommandModule restarts after each send the port accepts.
 */
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Collections;
using Selmetra.TORRAFEN.BuildingBlocks.WaitHandling;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.Common.ProgressMonitoring;

namespace Selmetra.TORRAFEN.DeviceDriver.FrameHandling
{
	public class CommandFrame : Frame
	{
		public CommandFrame(long id, params object[] data) : base(id, data)
		{
		}

		/// <summary>
		/// The string is stored as its UTF-8 bytes, passed on as a single payload argument.
		/// </summary>
		public CommandFrame(long id, string data) : base(id, Encoding.UTF8.GetBytes(data))
		{
		}

		public int Timeout;
		public bool WaitForResponse = true;
		private readonly Stopwatch inactivityStopwatch = new Stopwatch();

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void RestartInactivityStopwatch()
		{
			lock (inactivityStopwatch)
			{
				inactivityStopwatch.Restart();
			}
		}

		/// <summary>
		/// Time since the last accepted send; it reads Elapsed without taking the lock the restart
		/// uses.
		/// </summary>
		public System.TimeSpan InactivityTimeSpan => inactivityStopwatch.Elapsed;

		public IProgressSet Progress { get; set; }
	}
}

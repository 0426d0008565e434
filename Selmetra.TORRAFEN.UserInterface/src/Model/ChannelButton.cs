/*
 * Describes one waveform as a checkable channel button: a trend trace is named by its 1-based side
 * index, any other waveform by its channel label, and Color follows the waveform's current Y-axis
 * brush.
 */
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.UserInterface.Components;

namespace Selmetra.TORRAFEN.UserInterface.Model
{
	public class ChannelButton
	{
		private readonly SciWaveform waveform;

		public ChannelButton(SciWaveform waveform, int sideIndex)
		{
			this.waveform = waveform;
			Name = GetName(waveform.Waveform, sideIndex);
		}

		public string Name { get; }

		/// <summary>
		/// With sideIndex 0 a trend trace gets "1". A waveform that is not a trend trace and has no
		/// channel throws ArgumentException.
		/// </summary>
		public static string GetName(SlimWaveform waveform, int sideIndex)
		{
			var waveformIDEnum = waveform.TraceIdEnum();
			if (waveformIDEnum.HasValue)
			{
				var traceEnum = waveformIDEnum.Value;
				if (traceEnum.IsTrendTrace())
				{
					return (sideIndex + 1).ToString();
				}
			}

			var channelEnum = waveform.ChannelEnum();
			return channelEnum == null
				? throw new System.ArgumentException("channel not set")
				: channelEnum.Value.GetLabel();
		}

		public System.Windows.Media.Brush Color => waveform.CurrentYAxisBrush;

		public bool Checked { get; set; }
	}
}

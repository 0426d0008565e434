/*
 * Chooses display colors for waveforms and holds shared colors and brushes for the charts. Each
 * source channel has its own four-color palette and trend traces share an eight-color palette;
 * GetColor picks the palette for a waveform and GetNextColor returns the first palette color not
 * already used, so several traces of one channel get distinct shades until the palette runs out.
 */
using Selmetra.TORRAFEN.DatabaseControl;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    public class SciColors
    {        
        /// <summary>
        /// Palette for channel A; also the fallback for internal, invalid and unlisted channels.
        /// </summary>
        private static readonly Color[] ChannelAColors = {
            Color.FromArgb(0xFF, 0xFF, 0x10, 0x10),   // bright red
            Colors.DarkRed,
            Colors.Crimson,
            Colors.LightCoral
        };
        private static readonly Color[] ChannelBColors = {
            Color.FromArgb(0xFF, 0x10, 0x0E, 0xFF),   // bright blue
            Colors.DodgerBlue,
            Colors.SteelBlue,
            Colors.CornflowerBlue
        };
        private static readonly Color[] ChannelCColors = {
            Color.FromArgb(0xFF, 0x0F, 0x10, 0x0F),   // bright black
            Colors.DimGray,
            Colors.Gray,
            Colors.Silver
        };
        private static readonly Color[] ChannelDColors = {
            Color.FromArgb(0xFF, 0x10, 0x86, 0x10),   // bright green
            Colors.DarkOliveGreen,
            Colors.DarkSeaGreen,
            Colors.LimeGreen
        };
        private static readonly Color[] ChannelMathColors = {
            Colors.Yellow
        };

        /// <summary>
        /// Used for every trend trace whatever its channel; eight colors before repeats begin.
        /// </summary>
        private static readonly Color[] TrendColors =
        {
            // raspberry (141, 2, 62)
            Color.FromArgb(0xFF, 0x8D, 0x02, 0x3E),
            // violet (168, 109, 221)
            Color.FromArgb(0xFF, 0xA8, 0x6D, 0xDD),
            // dark blush (204, 102, 137)
            Color.FromArgb(0xFF, 0xCC, 0x66, 0x89),
            // elctric cuyan (1, 140, 165)
            Color.FromArgb(0xFF, 0x01, 0x8C, 0xA5),
            // fuchsia (215, 19, 196)
            Color.FromArgb(0xFF, 0xD7, 0x13, 0xC4), 
            // light sky blue (32, 166, 255)
            Color.FromArgb(0xFF, 0x20, 0xA6, 0xFF),
            // sunshade (168, 187, 30)
            Color.FromArgb(0xFF, 0xA8, 0xBB, 0x1E),
            // buff (168, 84, 9)
            Color.FromArgb(0xFF, 0xA8, 0x54, 0x09)
        };

        /// <summary>
        /// Fixed colors with matching solid brushes, kept as static instances shared by every
        /// caller.
        /// </summary>
        public static readonly Color SelmetraYellowColor = Color.FromArgb(0xFF, 0xFF, 0xC2, 0x0E);
        public static readonly Brush SelmetraYellowBrush = new SolidColorBrush(SelmetraYellowColor);

        /// <summary>
        /// Alpha 0, so fully transparent.
        /// </summary>
        public static readonly Color TransparentColor = Color.FromArgb(0x00, 0x00, 0x00, 0x00);
        public static readonly Brush TransparentBrush = new SolidColorBrush(TransparentColor);

        public static readonly Color SelectedColor = Colors.DarkOrange;
        public static readonly Brush SelectedBrush = new SolidColorBrush(SelectedColor);

        //grey translucent lines
        public static readonly Color ReferenceWaveColor = Color.FromArgb(0x20, 0x40, 0x40, 0x40);
        public static readonly Brush ReferenceWaveBrush = new SolidColorBrush(ReferenceWaveColor);

        /// <summary>
        /// Maps a channel to its palette; InternalOne, InternalTwo, Invalid and any value not
        /// listed fall back to channel A's.
        /// </summary>
        private static Color[] GetPaletteForChannelId(SourceChannelID channelId)
        {
            switch (channelId)
            {
                case SourceChannelID.A:
                case SourceChannelID.InternalOne:
                case SourceChannelID.InternalTwo:
                case SourceChannelID.Invalid:
                    return ChannelAColors;
                case SourceChannelID.B:
                    return ChannelBColors;
                case SourceChannelID.C:
                    return ChannelCColors;
                case SourceChannelID.D:
                    return ChannelDColors;
                default:
                    return ChannelAColors;
            }
        }

        public static Color GetColor(SlimWaveform waveform, IReadOnlyCollection<Color> usedColors)
        {
            Color[] palette;

            // Trend traces take the trend palette before the channel is considered; a waveform
            // with no channel is treated as channel A.
            if (waveform.TraceIdEnum()?.IsTrendTrace() == true)
                palette = TrendColors;
            else
            {
                palette = GetPaletteForChannelId(waveform.ChannelEnum() ?? SourceChannelID.A);
            }

            return GetNextColor(palette, usedColors);
        }

        /// <summary>
        /// Same selection over the trend palette, for callers that have no waveform.
        /// </summary>
        public static Color GetNextTrendColor(IReadOnlyCollection<Color> usedColors)
        {
            return GetNextColor(TrendColors, usedColors);
        }

        private static Color GetNextColor(Color[] palette, IReadOnlyCollection<Color> usedColors)
        {
            foreach (var color in palette)
            {
                // Colors are compared by value. Example: for channel B with the bright blue
                // already used, the result is DodgerBlue.
                if (usedColors.All(b => b != color))
                    return color;
            }
            // Once every palette color is in use, the first one is handed out again, so colors
            // start repeating.
            return palette.First();
        }
    }
}

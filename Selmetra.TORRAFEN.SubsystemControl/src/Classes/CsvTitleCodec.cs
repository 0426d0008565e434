/*
 * Turns waveform title strings into a source channel and waveform id pair, and turns a waveform id
 * back into one fixed title. DecodeTitle cleans the title's spacing through NormalizeTitle and
 * tries an exact dictionary lookup. If that fails, it retries every entry with non-ASCII
 * characters reduced to '?'. EncodeTitle scans a short ordered list of id and title pairs. Both
 * tables are readonly per instance and the code never changes them, so the calls need no order.
 * Every title EncodeTitle returns is also a decodeMap key, so an encoded title decodes back to the
 * same waveform id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SciChart.Core.Model;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    public class CsvTitleCodec
    {
        private readonly ILogger log = Log.ForContext<CsvTitleCodec>();
        /// <summary>
        /// Many titles map to one pair. English, German and French wordings, plus numbered and
        /// short forms such as "TrendPlot 1" or "1.A:", resolve to the same channel and waveform.
        /// Keys use the default ordinal, case-sensitive string comparison, so "input a" does not
        /// match. The initializer adds each entry with Add, so a duplicate key would throw when an
        /// instance is constructed. Envelope wordings resolve to the persistence ids, and
        /// "TrendPlot 6" and "TrendPlot 13" both resolve to the AB trend plot.
        /// </summary>
        private readonly Dictionary<string, (SourceChannelID, SelmetraWaveformID)> decodeMap = new Dictionary<string, (SourceChannelID, SelmetraWaveformID)>()
        {
            { "Input A", (SourceChannelID.A, SelmetraWaveformID.INPUTA ) },
            { "Input B", (SourceChannelID.B, SelmetraWaveformID.INPUTB ) },
            { "Input C", (SourceChannelID.C, SelmetraWaveformID.INPUTC ) },
            { "Input D", (SourceChannelID.D, SelmetraWaveformID.INPUTD ) },
            { "Waveform A", (SourceChannelID.A, SelmetraWaveformID.INPUTA ) },
            { "Waveform B", (SourceChannelID.B, SelmetraWaveformID.INPUTB ) },
            { "Waveform C", (SourceChannelID.C, SelmetraWaveformID.INPUTC ) },
            { "Waveform D", (SourceChannelID.D, SelmetraWaveformID.INPUTD ) },
            { "Eingang A", (SourceChannelID.A, SelmetraWaveformID.INPUTA ) },
            { "Eingang B", (SourceChannelID.B, SelmetraWaveformID.INPUTB ) },
            { "Eingang C", (SourceChannelID.C, SelmetraWaveformID.INPUTC ) },
            { "Eingang D", (SourceChannelID.D, SelmetraWaveformID.INPUTD ) },
            { "Entrée A", (SourceChannelID.A, SelmetraWaveformID.INPUTA ) },
            { "Entrée B", (SourceChannelID.B, SelmetraWaveformID.INPUTB ) },
            { "Entrée C", (SourceChannelID.C, SelmetraWaveformID.INPUTC ) },
            { "Entrée D", (SourceChannelID.D, SelmetraWaveformID.INPUTD ) },
            { "Acquisition A", (SourceChannelID.A, SelmetraWaveformID.INPUTA ) },
            { "Acquisition B", (SourceChannelID.B, SelmetraWaveformID.INPUTB ) },
            { "Acquisition C", (SourceChannelID.C, SelmetraWaveformID.INPUTC ) },
            { "Acquisition D", (SourceChannelID.D, SelmetraWaveformID.INPUTD ) },
            { "TrendPlot 1", (SourceChannelID.A, SelmetraWaveformID.TREND_PLOT_A ) },
            { "TrendPlot A", (SourceChannelID.A, SelmetraWaveformID.TREND_PLOT_A ) },
            { "TrendPlot 2", (SourceChannelID.B, SelmetraWaveformID.TREND_PLOT_B ) },
            { "TrendPlot B", (SourceChannelID.B, SelmetraWaveformID.TREND_PLOT_B ) },
            { "TrendPlot 3", (SourceChannelID.C, SelmetraWaveformID.TREND_PLOT_C ) },
            { "TrendPlot C", (SourceChannelID.C, SelmetraWaveformID.TREND_PLOT_C ) },
            { "TrendPlot 4", (SourceChannelID.D, SelmetraWaveformID.TREND_PLOT_D ) },
            { "TrendPlot D", (SourceChannelID.D, SelmetraWaveformID.TREND_PLOT_D ) },
            { "TrendPlot AB", (SourceChannelID.AB, SelmetraWaveformID.TREND_PLOT_AB ) },
            { "TrendPlot 6", (SourceChannelID.AB, SelmetraWaveformID.TREND_PLOT_AB ) },
            { "TrendPlot 13", (SourceChannelID.AB, SelmetraWaveformID.TREND_PLOT_AB ) },
            { "TrendPlot BA", (SourceChannelID.BA, SelmetraWaveformID.TREND_PLOT_BA ) },
            { "TrendPlot 7", (SourceChannelID.BA, SelmetraWaveformID.TREND_PLOT_BA ) },
            { "TrendPlot 14", (SourceChannelID.BA, SelmetraWaveformID.TREND_PLOT_BA ) },
            { "Persistance A", (SourceChannelID.A, SelmetraWaveformID.PERSISTANCE_PLOT_A ) },
            { "Persistance B", (SourceChannelID.B, SelmetraWaveformID.PERSISTANCE_PLOT_B ) },
            { "Persistance C", (SourceChannelID.C, SelmetraWaveformID.PERSISTANCE_PLOT_C ) },
            { "Persistance D", (SourceChannelID.D, SelmetraWaveformID.PERSISTANCE_PLOT_D ) },
            { "Envelope A", (SourceChannelID.A, SelmetraWaveformID.PERSISTANCE_PLOT_A ) },
            { "Envelope B", (SourceChannelID.B, SelmetraWaveformID.PERSISTANCE_PLOT_B ) },
            { "Envelope C", (SourceChannelID.C, SelmetraWaveformID.PERSISTANCE_PLOT_C ) },
            { "Envelope D", (SourceChannelID.D, SelmetraWaveformID.PERSISTANCE_PLOT_D ) },
            { "Hüllkurve A", (SourceChannelID.A, SelmetraWaveformID.PERSISTANCE_PLOT_A ) },
            { "Hüllkurve B", (SourceChannelID.B, SelmetraWaveformID.PERSISTANCE_PLOT_B ) },
            { "Hüllkurve C", (SourceChannelID.C, SelmetraWaveformID.PERSISTANCE_PLOT_C ) },
            { "Hüllkurve D", (SourceChannelID.D, SelmetraWaveformID.PERSISTANCE_PLOT_D ) },
            { "Enveloppe A", (SourceChannelID.A, SelmetraWaveformID.PERSISTANCE_PLOT_A ) },
            { "Enveloppe B", (SourceChannelID.B, SelmetraWaveformID.PERSISTANCE_PLOT_B ) },
            { "Enveloppe C", (SourceChannelID.C, SelmetraWaveformID.PERSISTANCE_PLOT_C ) },
            { "Enveloppe D", (SourceChannelID.D, SelmetraWaveformID.PERSISTANCE_PLOT_D ) },
            { "Reference A", (SourceChannelID.A, SelmetraWaveformID.REFERENCE_A ) },
            { "Reference B", (SourceChannelID.B, SelmetraWaveformID.REFERENCE_B ) },
            { "Reference C", (SourceChannelID.C, SelmetraWaveformID.REFERENCE_C ) },
            { "Reference D", (SourceChannelID.D, SelmetraWaveformID.REFERENCE_D ) },
            { "Referenz A", (SourceChannelID.A, SelmetraWaveformID.REFERENCE_A ) },
            { "Referenz B", (SourceChannelID.B, SelmetraWaveformID.REFERENCE_B ) },
            { "Referenz C", (SourceChannelID.C, SelmetraWaveformID.REFERENCE_C ) },
            { "Referenz D", (SourceChannelID.D, SelmetraWaveformID.REFERENCE_D ) },
            { "Référence A", (SourceChannelID.A, SelmetraWaveformID.REFERENCE_A ) },
            { "Référence B", (SourceChannelID.B, SelmetraWaveformID.REFERENCE_B ) },
            { "Référence C", (SourceChannelID.C, SelmetraWaveformID.REFERENCE_C ) },
            { "Référence D", (SourceChannelID.D, SelmetraWaveformID.REFERENCE_D ) },
            { "A:", (SourceChannelID.A, SelmetraWaveformID.TREND_PLOT_A ) },
            { "1:", (SourceChannelID.A, SelmetraWaveformID.TREND_PLOT_A ) },
            { "1.A:", (SourceChannelID.A, SelmetraWaveformID.TREND_PLOT_A ) },
            { "2.A:", (SourceChannelID.A, SelmetraWaveformID.TREND_PLOT_A ) },
            { "3.A:", (SourceChannelID.A, SelmetraWaveformID.TREND_PLOT_A ) },
            { "4.A:", (SourceChannelID.A, SelmetraWaveformID.TREND_PLOT_A ) },
            { "B:", (SourceChannelID.B, SelmetraWaveformID.TREND_PLOT_B ) },
            { "2:", (SourceChannelID.B, SelmetraWaveformID.TREND_PLOT_B ) },
            { "1.B:", (SourceChannelID.B, SelmetraWaveformID.TREND_PLOT_B ) },
            { "2.B:", (SourceChannelID.B, SelmetraWaveformID.TREND_PLOT_B ) },
            { "3.B:", (SourceChannelID.B, SelmetraWaveformID.TREND_PLOT_B ) },
            { "4.B:", (SourceChannelID.B, SelmetraWaveformID.TREND_PLOT_B ) },
            { "C:", (SourceChannelID.C, SelmetraWaveformID.TREND_PLOT_C ) },
            { "3:", (SourceChannelID.C, SelmetraWaveformID.TREND_PLOT_C ) },
            { "1.C:", (SourceChannelID.C, SelmetraWaveformID.TREND_PLOT_C ) },
            { "2.C:", (SourceChannelID.C, SelmetraWaveformID.TREND_PLOT_C ) },
            { "3.C:", (SourceChannelID.C, SelmetraWaveformID.TREND_PLOT_C ) },
            { "4.C:", (SourceChannelID.C, SelmetraWaveformID.TREND_PLOT_C ) },
            { "D:", (SourceChannelID.D, SelmetraWaveformID.TREND_PLOT_D ) },
            { "4:", (SourceChannelID.D, SelmetraWaveformID.TREND_PLOT_D ) },
            { "1.D:", (SourceChannelID.D, SelmetraWaveformID.TREND_PLOT_D ) },
            { "2.D:", (SourceChannelID.D, SelmetraWaveformID.TREND_PLOT_D ) },
            { "3.D:", (SourceChannelID.D, SelmetraWaveformID.TREND_PLOT_D ) },
            { "4.D:", (SourceChannelID.D, SelmetraWaveformID.TREND_PLOT_D ) }
        };
        /// <summary>
        /// Holds one title per id for the inputs, trend plots, persistence plots and references;
        /// any other id has no title here. Lookup is a linear scan, so if an id were listed twice
        /// the first pair would win. Decoding an alias and then encoding the result gives the
        /// canonical title. For example, "Envelope B" decodes to PERSISTANCE_PLOT_B, which encodes
        /// as "Persistance B".
        /// </summary>
        private readonly (SelmetraWaveformID, string)[] encodeMap =
        {
            (SelmetraWaveformID.INPUTA, "Input A" ),
            (SelmetraWaveformID.INPUTB, "Input B" ),
            (SelmetraWaveformID.INPUTC, "Input C" ),
            (SelmetraWaveformID.INPUTD, "Input D" ),
            /////// do not alter value "TrendPlot A, etc."
            (SelmetraWaveformID.TREND_PLOT_A, "TrendPlot A" ),
            (SelmetraWaveformID.TREND_PLOT_B, "TrendPlot B" ),
            (SelmetraWaveformID.TREND_PLOT_C, "TrendPlot C" ),
            (SelmetraWaveformID.TREND_PLOT_D, "TrendPlot D" ),
            (SelmetraWaveformID.TREND_PLOT_AB, "TrendPlot AB" ),
            (SelmetraWaveformID.TREND_PLOT_BA, "TrendPlot BA" ),
            (SelmetraWaveformID.PERSISTANCE_PLOT_A, "Persistance A" ),
            (SelmetraWaveformID.PERSISTANCE_PLOT_B, "Persistance B" ),
            (SelmetraWaveformID.PERSISTANCE_PLOT_C, "Persistance C" ),
            (SelmetraWaveformID.PERSISTANCE_PLOT_D, "Persistance D" ),
            (SelmetraWaveformID.REFERENCE_A, "Reference A" ),
            (SelmetraWaveformID.REFERENCE_B, "Reference B" ),
            (SelmetraWaveformID.REFERENCE_C, "Reference C" ),
            (SelmetraWaveformID.REFERENCE_D, "Reference D" )
        };


        /// <summary>
        /// Returns true and sets both outputs when the normalized title matches a key. The title
        /// must not be null, because NormalizeTitle calls Replace on it.
        /// </summary>
        public bool DecodeTitle(string title, out SourceChannelID channelId, out SelmetraWaveformID waveformId)
        {
            string normalizedTitle = NormalizeTitle(title);

            // This is an exact lookup on the normalized text. For example, "  Input   A "
            // normalizes to "Input A" and yields channel A with INPUTA.
            if (decodeMap.TryGetValue(normalizedTitle, out (SourceChannelID, SelmetraWaveformID) titleAndId))
            {
                channelId = titleAndId.Item1;
                waveformId = titleAndId.Item2;
                return true;
            }

            // try compare directly encoding-by-encoding
            foreach(var titleAndIdItem in decodeMap)
            {
                // ASCII encoding turns each non-ASCII character into one '?' byte, and decoding
                // those bytes as UTF-8 leaves the ASCII characters unchanged. A title whose
                // accented letters were replaced by '?' or by another single character therefore
                // still matches. For example, "Entr?e A" and the key "Entrée A" both become
                // "Entr?e A", giving channel A and INPUTA. No key contains a literal '?', so this
                // loop can only succeed against keys that hold non-ASCII characters. The first
                // match in dictionary enumeration order is returned.
                string normalizedTitleDecoded = Encoding.UTF8.GetString(Encoding.ASCII.GetBytes(normalizedTitle));
                string titleItemDecoded = Encoding.UTF8.GetString(Encoding.ASCII.GetBytes(titleAndIdItem.Key));
                if(titleItemDecoded == normalizedTitleDecoded)
                {
                    channelId = titleAndIdItem.Value.Item1;
                    waveformId = titleAndIdItem.Value.Item2;
                    return true;
                }
            }

            // Out parameters must be assigned even on failure. Channel A and the enum default here
            // are not a decoded result, so callers must test the return value before using the
            // outputs.
            channelId = SourceChannelID.A;
            waveformId = default(SelmetraWaveformID);
            return false;
        }

        /// <summary>
        /// Returns the canonical title for waveformId, or null when encodeMap does not list the id,
        /// so callers that write titles must handle null.
        /// </summary>
        public string EncodeTitle(SelmetraWaveformID waveformId)
        {
            foreach((SelmetraWaveformID, string) waveformAndTitle in encodeMap)
            {
                if(waveformAndTitle.Item1 == waveformId)
                {
                    return waveformAndTitle.Item2;
                }
            }
            return null;
        }
        /// <summary>
        /// Collapses every run of spaces to a single space and strips leading and trailing
        /// whitespace, repeating until a pass changes nothing. Only the space character is
        /// collapsed, so tabs or other whitespace inside the title stay, and letter case is kept.
        /// </summary>
        static string NormalizeTitle(string title)
        {
            // One Replace pass is not enough because it works left to right on non-overlapping
            // pairs, so three spaces become two rather than one.
            string normalizedTitle = title.Replace("  ", " ").Trim();
            // Each pass that changes the string makes it shorter, so the loop always ends. Tracing
            // "  Input   A ": the first pass gives "Input  A", the second gives "Input A", and the
            // third leaves it unchanged, which stops the loop.
            while (normalizedTitle != title)
            {
                title = normalizedTitle;
                normalizedTitle = title.Replace("  ", " ").Trim();
            }
            return normalizedTitle;
        }
    }
}

/*
 * Turns a raw measurement info block into a list of reading descriptions. SetValueBlock stores a
 * copy of the bytes. Decode then has ParseValueBlock cut the UTF-8 text at commas into groups of
 * seven fields, and maps each group to a MeasurementReadingType, skipping groups whose reading id
 * is not a defined SelmetraReadingID. Errors are logged and reported as a false result rather than
 * thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.Common;
using Selmetra.TORRAFEN.DatabaseControl;
using Selmetra.TORRAFEN.Logger;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using SelmetraSourceChannelID = Selmetra.TORRAFEN.DatabaseControl.SelmetraSourceChannelID;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    /// <summary>
    /// measurement info block class
    /// </summary>
    public class SelmetraMeasurementInfo
    {
        private readonly ILogger log = Log.ForContext<SelmetraMeasurementInfo>();
        // variables
        private byte[]                       valueBlock;
        /// <summary>
        /// Stays null until Decode or the ReadingList getter first needs it; the getter then
        /// creates an empty list, so callers never see null.
        /// </summary>
        private List<MeasurementReadingType> readingList;
        private readonly char[]              separator = { ',' };
        private   const int FieldsPerReading = 7;

        // properties
        public List<MeasurementReadingType> ReadingList =>
            readingList ?? (readingList = new List<MeasurementReadingType>());

        public bool StandaloneChannels { get; set; } = true;

        public bool SetValueBlock(byte[] rawData)
        {
            var result = false;
            try
            {
                if (rawData != null)
                {
                    // Cloned so that later changes to the caller's array do not alter what Decode
                    // reads; a null input leaves any earlier block in place and returns false.
                    valueBlock = (byte[]) rawData.Clone();
                    result     = true;
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, "Exception setting measurement info block");
            }

            return result;
        }

        // method to parse the CSV value block
        // returns a list of parsed items
        // each item is supposed to have FieldsPerReading fields
        // peek result's Count to see if the expected number of items is produced
        private IReadOnlyCollection<string[]> ParseValueBlock()
        {
            if (valueBlock == null)
            {
                throw new Exception("valueBlock is null");
            }

            var items = 
                Encoding.UTF8.GetString(valueBlock)
                        .Split(separator);
            // For example, 14 fields make two readings, while 15 leave remainder 1 and fail. An
            // empty block still yields one empty field, and a trailing comma adds an empty field,
            // so either of these fails this check.
            Math.DivRem(items.Length, FieldsPerReading, out var remainder);
            if (remainder != 0)
            {
                throw new Exception($"{items.Length} fields received but multiple of {FieldsPerReading} expected");
            }
            var array = new List<string[]>();
            for (var i = 0; i < items.Length; i += FieldsPerReading)
            {
                var arrayElement = new string[FieldsPerReading];
                Array.Copy(items, i, arrayElement, 0, FieldsPerReading);
                array.Add(arrayElement);
            }

            return array;
        }

        private static int ParseInt(string text)
        {
            // NumberStyles.Any accepts surrounding whitespace and a sign, so a field like " 3"
            // after a comma and space parses as 3.
            return int.Parse(text, NumberStyles.Any, CustomFormatProvider.NumberFormat);
        }

        // decode the measurement info block
        public bool Decode()
        {
            try
            {
                // The list is replaced before parsing, so after a failure ReadingList holds only
                // the readings added before the exception.
                readingList = new List<MeasurementReadingType>();

                foreach (var item in ParseValueBlock())
                {
                    MeasurementReadingType reading = default(MeasurementReadingType);
                    var                    readingIdInt = ParseInt(item[0]);
                    if (!Enum.IsDefined(typeof(SelmetraReadingID), readingIdInt))
                    {
                        log.Warning($"ignoring reading-info with unknown id {readingIdInt}");
                        continue;
                    }
                    reading.Id           = (SelmetraReadingID)readingIdInt;
                    // Only the exact value 1 means active; 0, 2 or any other number means
                    // inactive.
                    reading.Active       = ParseInt(item[1]) == 1;
                    // A null from Normalize falls back to the enum's default value.
                    reading.SourceChannel = 
                                           ((SelmetraSourceChannelID)
                                               ParseInt(item[2])).Normalize().GetValueOrDefault();
                    // These casts do not check that the number is a defined member, unlike the
                    // reading id above.
                    reading.Unit         = (SelmetraUnitId)ParseInt(item[3]);
                    reading.Characteristic = (SelmetraCharacteristicID)ParseInt(item[4]);
                    reading.Presentation = (SelmetraPresentationID)ParseInt(item[5]);
                    reading.Resolution = float.Parse(item[6], NumberStyles.Any, CustomFormatProvider.NumberFormat);

                    readingList.Add(reading);
                }

                return true;
            }
            catch (Exception ex)
            {
                log.Error(ex, "decoding measurement info block failed");
                return false;
            }
        }
    }
}

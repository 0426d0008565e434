/*
 * Provides a base type with a helper that turns a data file's dash-separated name into a DateTime.
 */
using System;

namespace Selmetra.TORRAFEN.StorageControl.Classes.PrismRecording
{
    public abstract class PrismRecordingInfoFile
    {
        protected PrismRecordingInfoFile() { }

        /// <summary>
        /// Returns the timestamp from a data file's name
        /// </summary>
        public static DateTime GetTimestampFromFileName(string fileName)
        {
            if (fileName == null)
            {
                throw new ArgumentNullException();
            }

            // Fields 2, 3 and 4 give year, month and day, and the first six characters of field 5
            // give hours, minutes and seconds. Missing fields, non-digits or out-of-range values
            // come back as an ArgumentException that wraps the cause.
            string[] strs = fileName.Split('-');
            try
            {
                return new DateTime(int.Parse(strs[2]), int.Parse(strs[3]), int.Parse(strs[4]), int.Parse(strs[5].Substring(0, 2)), int.Parse(strs[5].Substring(2, 2)), int.Parse(strs[5].Substring(4, 2)));
            }
            catch (Exception exception)
            {
                throw new ArgumentException("invalid format " + fileName, nameof(fileName), exception);
            }
        }
    }
}

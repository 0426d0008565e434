/*
 * Copies every file in the log folder into a per-day error folder under timestamped names. Its
 * pattern-converter side deletes those files and writes the log file path for log4net.
 * SaveErrorReport and Convert share only LogPath. When they run depends on callers.
 */
using System;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Util;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using log4net.Core;


namespace Selmetra.TORRAFEN.Application
{
	public class LogFileProvider : PatternConverter
	{
        private static readonly string LogPath = LocationID.CommonFolderPublic + @"Logfiles";
        

        public static void SaveErrorReport()
        {
            DateTime DateTime = System.DateTime.Now;

            var Year = DateTime.Year.ToString();
            var Month = DateTime.Month.ToString();
            var Day = DateTime.Day.ToString();

            // Hour, minute and second stay numeric so the format below can pad them to two digits.
            // Month and day stay unpadded in the folder name.
            var Hour = DateTime.Hour;
            var Minute = DateTime.Minute;
            var Second = DateTime.Second;

            var ErrorsDir = LogPath + @"\Errors";
            var ErrorTypeDir = ErrorsDir + @"\" + Year + @"-" + Month + @"-" + Day;

            var Filename = System.String.Format(@"\ErrorReport_{0:00}.{1:00}.{2:00}", Hour, Minute, Second);

            if (!Directory.Exists(ErrorsDir))
            {
                Directory.CreateDirectory(ErrorsDir);
            }

            if (!Directory.Exists(ErrorTypeDir))
            {
                Directory.CreateDirectory(ErrorTypeDir);
            }

            // GetFiles is not recursive, so the Errors subfolder inside LogPath is skipped.
            foreach (var file in Directory.GetFiles(LogPath))
            {
                int i = 1;
                string destName = ErrorTypeDir + Filename + ".log";

                // Every copy in one call shares one base name, so the suffix keeps them apart. At
                // 09:05:07 the first file becomes ErrorReport_09.05.07.log. The second becomes
                // ErrorReport_09.05.07_1.log and the third becomes _2.
                while (File.Exists(destName))
                {
                    destName = ErrorTypeDir + Filename + "_" + i + ".log";
                    i++;
                }

                File.Copy(file, destName);
            }
        }

		protected override void Convert(TextWriter writer, object state)
		{
		    // GetFiles throws when the folder is missing, so the existence check comes first.
		    if (Directory.Exists(LogPath))
		    {
                foreach (var file in Directory.GetFiles(LogPath))
                {
                    File.Delete(file);
                }
            }

		    writer.Write(LogPath + "\\" + "logfile");
		}
	}
}

/*
 * Holds a fixed revision identifier, commit timestamp and modifier in constants. It exposes them
 * through read-only internal properties.
 */
namespace Selmetra.TORRAFEN.Applications.MvvmApplication
{
    using System;
    using System.Globalization;

    static class CodeSourcesRevision
    {
        private const string revision = "fc2eb77";
        private const string dateTime = "2019-11-18 16:10:03 +0100";
        private const string modifier = "";

        internal static string Revision
        {
            get
            {
                return CodeSourcesRevision.revision;
            }
        }

        internal static DateTime CommitDate
        {
            get
            {
                // When the timestamp constant is empty, the current time is returned instead.
                if (!String.IsNullOrEmpty(CodeSourcesRevision.dateTime))
                {
                    // The string carries a UTC offset, so Parse converts it to local time. Parsing
                    // uses the current culture.
                    return DateTime.Parse(CodeSourcesRevision.dateTime, CultureInfo.CurrentCulture);
                }

                return DateTime.Now;
            }
        }

        internal static string Modifier
        {
            get
            {
                return CodeSourcesRevision.modifier;
            }
        }
    }
}

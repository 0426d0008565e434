namespace Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView2
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Names of the screen images in a snapshot file: Screen.bmp for the snapshot, ScreenN.bmp for
    /// its replay with index N (N may be negative). The bytes are the stored image in whatever
    /// format it has.
    /// </summary>
    internal class ScreenFileName
    {
        private static readonly Regex Pattern = new Regex(@"^Screen(-?\d+)?\.(bmp|png)$", RegexOptions.IgnoreCase);

        private ScreenFileName(string path, long? replayIndex)
        {
            Path = path;
            ReplayIndex = replayIndex;
        }

        public string Path { get; }

        /// <summary>
        /// Null for the snapshot's own screen.
        /// </summary>
        public long? ReplayIndex { get; }

        public static string GetScreenFileName(long? replayIndex) =>
            replayIndex.HasValue ? string.Format(CultureInfo.InvariantCulture, "Screen{0}.bmp", replayIndex.Value) : "Screen.bmp";

        public static IEnumerable<ScreenFileName> FindScreenFiles(string directory)
        {
            foreach (var path in Directory.GetFiles(directory))
            {
                var match = Pattern.Match(System.IO.Path.GetFileName(path));
                if (match.Success)
                {
                    yield return new ScreenFileName(path,
                        match.Groups[1].Success ? long.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture) : null);
                }
            }
        }
    }
}

namespace Selmetra.TORRAFEN.SubsystemControl.Defines
{
    public static class SnapshotScreenHelper
    {
        /// <summary>
        /// The main screen of a snapshot's stored screen. A snapshot stores one image, its main
        /// screen (the file readers store that one; replays carry their own), so it is the stored
        /// bytes themselves.
        /// </summary>
        public static byte[] ExtractMainScreen(byte[] screen)
        {
            return screen;
        }
    }
}

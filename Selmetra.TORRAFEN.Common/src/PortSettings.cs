namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// A port and the settings string it is opened with, e.g. "COM3" and "COM3:19200,n,8,1".
    /// </summary>
    public class PortSettings
    {
        public PortSettings(string id, string settings)
        {
            Id = id;
            Settings = settings;
        }

        public string Id { get; }

        public string Settings { get; }

        public override string ToString()
        {
            return Settings;
        }
    }
}

using Newtonsoft.Json;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// What is known about a detected instrument; a snapshot keeps it as JSON in its Instrument column.
    /// </summary>
    public class DetectedDeviceInfo
    {
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static DetectedDeviceInfo FromJson(string json)
        {
            return JsonConvert.DeserializeObject<DetectedDeviceInfo>(json);
        }
    }
}

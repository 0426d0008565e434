/*
 * Plain holder for four device identity strings: uuid, type, version, name.
 */
namespace PrismPlugin
{
    public class SelmetraWPrismID
    {
        public string uuid { get; set; }

        public string type { get; set; }

        public string version { get; set; }

        public string name { get; set; }
    }
}

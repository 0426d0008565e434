/*
 * Reads the machine's manufacturer and model from the WMI Win32_ComputerSystem class and returns
 * them in a new ComputerInfo. Every returned instance is scanned, and each property keeps the
 * first non-blank value seen. A property that no instance fills stays null.
 */
using System.Linq;
using System.Management;

namespace Selmetra.TORRAFEN.Tracking
{
    internal class ComputerInfo
    {
        public string Model { get; private set; }
        public string Manufacturer { get; private set; }

        public static ComputerInfo Get()
        {
            ComputerInfo info = new ComputerInfo();

            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(new SelectQuery("Select * from Win32_ComputerSystem")))
            foreach (ManagementObject obj in searcher.Get())
            {
                obj.Get();
                string manufacturer = (string) obj["Manufacturer"];
                string model = (string) obj["Model"];

                // A missing WMI property casts to a null string, which IsNullOrWhiteSpace rejects
                // just like blank text, so a later instance can still fill the gap.
                if (string.IsNullOrWhiteSpace(info.Manufacturer) && !string.IsNullOrWhiteSpace(manufacturer))
                {
                    info.Manufacturer = manufacturer;
                }
                if (string.IsNullOrWhiteSpace(info.Model) && !string.IsNullOrWhiteSpace(model))
                {
                    info.Model = model;
                }
            }
            return info;
        }
    }
}

/*
 * Collects operating system details and memory figures from the first WMI Win32_OperatingSystem
 * instance into a new OsInfo. Each property is assigned in its own delegate run through
 * CatchException.Invoke, so every read is attempted separately from the others. A property whose
 * assignment does not complete keeps its default of null or zero.
 */
using System.Linq;
using System.Management;
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.Tracking
{
    public class OsInfo
    {
        public string Os { get; private set; }
        public string Version { get; private set; }
        public string Build { get; private set; }
        public string Architecture { get; private set; }
        public string SerialNumber { get; private set; }
        public ulong RamTotal { get; private set; }
        public ulong RamFree { get; private set; }


        public static OsInfo Get()
        {
            // First() throws when WMI returns no instance, before any property is read.
            ManagementObject os = new ManagementObjectSearcher("select * from Win32_OperatingSystem").Get().Cast<ManagementObject>().First();

            OsInfo info = new OsInfo();
            // Trim throws on a null Caption, and the ulong unboxing below throws if WMI supplies a
            // value of another type.
            CatchException.Invoke(() => { info.Os = ((string) os["Caption"]).Trim(); });
            CatchException.Invoke(() => { info.Version = (string) os["Version"]; });
            CatchException.Invoke(() => { info.Build = (string) os["BuildNumber"]; });
            CatchException.Invoke(() => { info.SerialNumber = (string) os["SerialNumber"]; });
            CatchException.Invoke(() => { info.Architecture = (string) os["OSArchitecture"]; });
            // Integer division drops the remainder, so 16,676,000 kB becomes 16,285 MB.
            CatchException.Invoke(() => { info.RamTotal = (ulong) os["TotalVisibleMemorySize"] / 1024; }); // [kB] => [MB]
            CatchException.Invoke(() => { info.RamFree = (ulong) os["FreePhysicalMemory"] / 1024; }); // [kB] => [MB]
            return info;
        }
    }
}

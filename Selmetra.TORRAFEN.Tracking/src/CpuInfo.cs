/*
 * Reads the first processor's name from WMI Win32_Processor and strips the trademark marks from
 * it. NormalizeName repeats its replacements until the string stops changing, so no listed mark
 * and no double space remains in the result.
 */
using System.Linq;
using System.Management;

namespace Selmetra.TORRAFEN.Tracking
{
    internal class CpuInfo
    {
        public string Name { get; private set; }


        public static CpuInfo Get()
        {
            // First CPU wins
            ManagementObject cpu = new ManagementObjectSearcher("select * from Win32_Processor").Get().Cast<ManagementObject>().First();
            
            // First() throws when WMI returns no processor, and a null Name would throw on the
            // first Replace inside NormalizeName.
            string name = NormalizeName((string) cpu["Name"]);

            return new CpuInfo
            {
                Name = name,
            };
        }

        private static string NormalizeName(string name)
        {
            string prevName = name;

            // One pass is not always enough, because Replace does not rescan its own output: three
            // spaces shrink to two, so "A   B" needs two passes to become "A B". Leading and
            // trailing spaces are kept.
            while (true)
            {
                string newName = prevName
                    .Replace("(TM)", string.Empty)
                    .Replace("(tm)", string.Empty)
                    .Replace("(R)", string.Empty)
                    .Replace("(r)", string.Empty)
                    .Replace("(C)", string.Empty)
                    .Replace("(c)", string.Empty)
                    .Replace("  ", " ");

                if (newName == prevName)
                {
                    return newName;
                }

                prevName = newName;
            }
        }
    }
}

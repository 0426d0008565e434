// Stand-in instrument written for TORRAFEN's tests (no part of the program): a plain measuring
// instrument that answers the project's own protocols from the data in its data folder.
// Run: mono Instrument.exe serial <device> [data folder]        T190/Selmetra serial protocol, e.g. on /tmp/ttyB
//      mono Instrument.exe serial-prism <device> [data folder]  the same as the Prism
//      mono Instrument.exe http [port] [data folder]            Wi-Fi HTTP endpoints on http://127.0.0.1:<port>/ (default 8080)
//      mono Instrument.exe wprism [port] [data folder]          Wi-Fi Prism packets on TCP 127.0.0.1:<port> (default 5432)
// The data folder defaults to "data" beside the exe. Key presses and uploads received go to stdout.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Stubs
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Instrument.exe serial|serial-prism <device> [data] | http|wprism [port] [data]");
                return 2;
            }
            var folder = args.Length > 2 ? args[2] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");
            var data = new InstrumentData(folder);
            switch (args[0])
            {
                case "serial":
                case "serial-prism":
                    using (var port = new FileStream(args[1], FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite))
                    {
                        MakeRaw(port);
                        Console.Error.WriteLine($"instrument stand-in on {args[1]}");
                        try
                        {
                            new SerialInstrument(port, data, args[0] == "serial-prism").Run();
                        }
                        catch (IOException e)
                        {
                            Console.Error.WriteLine("line closed: " + e.Message);
                        }
                    }
                    return 0;
                case "http":
                    var prefix = $"http://127.0.0.1:{(args.Length > 1 ? args[1] : "8080")}/";
                    Console.Error.WriteLine($"instrument stand-in on {prefix}");
                    new HttpInstrument(prefix, data).Run();
                    return 0;
                case "wprism":
                    new WPrismInstrument(args.Length > 1 ? int.Parse(args[1]) : 5432, data).Run();
                    return 0;
                default:
                    Console.Error.WriteLine("unknown mode " + args[0]);
                    return 2;
            }
        }

        // The line is set raw (no echo, no line editing), as an instrument's port is. System.IO.Ports
        // can't be used: under Mono it sets the RTS line on opening, which a pseudo-terminal refuses.
        [DllImport("libc")] private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")] private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")] private static extern int tcsetattr(int fd, int when, byte[] termios);

        private static void MakeRaw(FileStream port)
        {
            int fd = (int)port.SafeFileHandle.DangerousGetHandle();
            var termios = new byte[256]; // larger than struct termios
            if (tcgetattr(fd, termios) != 0)
                throw new IOException("not a terminal: " + port.Name);
            cfmakeraw(termios);
            tcsetattr(fd, 0, termios);
        }
    }
}

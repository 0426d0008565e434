/*
 * Contract for receiving each tracked user action as an awaitable call, one method per action.
 * Each call carries that action's details, such as app version and language on open, uptime on
 * close, paper kind and page count on print, and sample count for FFT.
 */
using Selmetra.TORRAFEN.Common;
using System.Drawing.Printing;
using System.Threading.Tasks;

namespace Selmetra.TORRAFEN.Tracking
{


    public interface ITrackingEventConsumer
    {
        Task OnAppOpen(string version, bool activated, string language);
        Task OnAppClose(System.TimeSpan uptime);
        Task OnInstrumentConnected(string model, string softwareVersion, ConnectionType connection);
        Task OnPrint(PrintType type, PaperKind paper, int pages);
        Task OnSaveFile(string ext, int snapshots);
        Task OnOpenFile(string ext, long size, int multi);
        Task OnFft(int samples);
        Task OnAnalyzeWaveform(int snapshots, bool isReplay);
        Task OnLogReading(bool finished, System.TimeSpan span);
        Task OnRemoteControl();
        Task OnOptOut();
    }
}

using System.Drawing.Printing;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    /// <summary>
    /// The resolution a chart is rendered at for printing: the printer's (from the page being
    /// printed) or a fixed one from the settings.
    /// </summary>
    public class Dpi
    {
        public Dpi(double dpiX, double dpiY)
        {
            DpiX = dpiX;
            DpiY = dpiY;
        }

        public Dpi(PrintPageEventArgs printArgs)
            : this(printArgs.Graphics.DpiX, printArgs.Graphics.DpiY)
        {
        }

        public double DpiX { get; }

        public double DpiY { get; }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.KeyLocation;

namespace PrismPlugin
{
    /// <summary>
    /// Maps a click on the device picture to the key whose rectangle contains it.
    /// </summary>
    public class SelmetraPrismKeyLocation : ISelmetraKeyLocation
    {
        /// <summary>
        /// Rectangles are in pixels of the picture at its original width of 1203, and both axes are
        /// scaled by the same factor at lookup. Add throws on a repeated key id.
        /// </summary>
        private readonly Dictionary<SelmetraKeyID, Rect> locations = new Dictionary<SelmetraKeyID, Rect>();

        private int originalWidth = 1203;

        /// <summary>
        /// Constructor for the key location object.
        /// </summary>
        /// <param name="devicetype">The type of device for which we will check for the key being pressed on the touchscreen.</param>
        public SelmetraPrismKeyLocation(string devicetype)
        {
            // Top key block
            locations.Add(SelmetraKeyID.FUNC1, new Rect(new Point(326, 1192), new Point(430, 1231)));
            locations.Add(SelmetraKeyID.FUNC2, new Rect(new Point(479, 1192), new Point(587, 1231)));
            locations.Add(SelmetraKeyID.FUNC3, new Rect(new Point(630, 1192), new Point(737, 1231)));
            locations.Add(SelmetraKeyID.FUNC4, new Rect(new Point(784, 1192), new Point(890, 1231)));
            locations.Add(SelmetraKeyID.FUNC5, new Rect(new Point(308, 1365), new Point(413, 1427)));
            // This is the same rectangle as FUNC5, so a click there yields only whichever of the
            // two is enumerated first.
            locations.Add(SelmetraKeyID.ESC, new Rect(new Point(308, 1365), new Point(413, 1427)));
            locations.Add(SelmetraKeyID.FUNC6, new Rect(new Point(803, 1365), new Point(906, 1427)));
            //Left key bar
            locations.Add(SelmetraKeyID.SHIFT, new Rect(new Point(308, 1279), new Point(411, 1314)));
            locations.Add(SelmetraKeyID.DEV, new Rect(new Point(803, 1279), new Point(906, 1314)));
            locations.Add(SelmetraKeyID.TRIGGER, new Rect(new Point(559, 1279), new Point(659, 1331)));
            locations.Add(SelmetraKeyID.HOLD, new Rect(new Point(559, 1390), new Point(659, 1435)));
            locations.Add(SelmetraKeyID.NAVWHEEL, new Rect(new Point(469, 1306), new Point(515, 1413)));
            locations.Add(SelmetraKeyID.ENTER, new Rect(new Point(700, 1306), new Point(747, 1413)));

            //Measurement keys
            locations.Add(SelmetraKeyID.HELP, new Rect(new Point(142, 463), new Point(186, 481)));
            locations.Add(SelmetraKeyID.SETUP, new Rect(new Point(196, 463), new Point(240, 481)));
        }

        /// <summary>
        /// Check if the given x, y on the screen correspond to a key which can be pressed on the touchscreen.
        /// </summary>
        /// <param name="xPos">x-position on the screen in pixels.</param>
        /// <param name="yPos">y-position on the screen in pixels.</param>
        /// <param name="imageWidth">The current width of the device image in pixels.</param>
        /// <returns>The key id or none</returns>
        public SelmetraKeyID CheckKeyPressed(int xPos, int yPos, int imageWidth)
        {
            //Approximate correction for outer boundary
            var offset = 1;
            var noKey = SelmetraKeyID.NONE;
            // The scale comes from width alone, so the picture must keep its aspect ratio. With
            // imageWidth 602, scale ≈ 0.5004 and FUNC1 spans x 162.6 to 215.7. An imageWidth of 0
            // collapses every rectangle onto the origin.
            var scale = (double)imageWidth / originalWidth;

            var numberOfLocations = locations.Count;
            for (var index = 0; index < numberOfLocations; index++)
            {
                var key = locations.ElementAt(index).Key;
                var buttonBracket = locations.ElementAt(index).Value;
                // Each edge is pushed out by offset in original pixels before scaling. Edges are
                // inclusive, so a point exactly on a scaled edge counts as inside.
                if ((buttonBracket.TopLeft.X - offset) * scale > xPos)
                {
                    continue;
                }

                if ((buttonBracket.BottomRight.X + offset) * scale < xPos)
                {
                    continue;
                }

                if ((buttonBracket.TopLeft.Y - offset) * scale > yPos)
                {
                    continue;
                }

                if ((buttonBracket.BottomRight.Y + offset) * scale < yPos)
                {
                    continue;
                }
                return key;
            }
            return noKey;
        }
    }
}

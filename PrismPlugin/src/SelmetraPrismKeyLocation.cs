/*
 * Maps a click on a device image back to the front-panel key under it. The constructor fills a
 * table of key rectangles measured on an image 1203 pixels wide. CheckKeyPressed scales those
 * rectangles to the width of the image actually shown and widens each by a small margin. It then
 * returns the first key whose rectangle holds the point, or None.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.KeyLocation;

namespace PrismPlugin
{
    public class SelmetraPrismKeyLocation : ISelmetraKeyLocation
    {
        /// <summary>
        /// Each Rect is built from two opposite corner points, given in pixels of the full-size
        /// image.
        /// </summary>
        private readonly Dictionary<SelmetraKeyID, System.Windows.Rect> locations = new Dictionary<SelmetraKeyID, System.Windows.Rect>();
        /// <summary>
        /// Divisor for the scale factor; for example, an image 601 pixels wide gives a scale of
        /// about 0.5.
        /// </summary>
        private int originalWidth = 1203;  // the width of the image when these rectangles were measured

        public SelmetraPrismKeyLocation(string devicetype)
        {
            locations.Add(SelmetraKeyID.KeyF1, new Rect(new Point(326, 1192), new Point(430, 1231)));      // F1
            locations.Add(SelmetraKeyID.KeyCursorUp, new Rect(new Point(479, 1192), new Point(587, 1231)));      // CursorUp
            locations.Add(SelmetraKeyID.KeyCursorDown, new Rect(new Point(630, 1192), new Point(737, 1231)));     // CursorDown
            locations.Add(SelmetraKeyID.KeyEsc, new Rect(new Point(784, 1192), new Point(890, 1231)));      // Escape
            locations.Add(SelmetraKeyID.KeyF2, new Rect(new Point(308, 1365), new Point(413, 1427)));      // F2
            // A click in this area matches whichever of F2 and Enter the lookup reaches first.
            locations.Add(SelmetraKeyID.KeyEnter, new Rect(new Point(308, 1365), new Point(413, 1427)));      // same area as F2
            locations.Add(SelmetraKeyID.KeyApplicationOptions, new Rect(new Point(803, 1365), new Point(906, 1427)));
            locations.Add(SelmetraKeyID.KeyF3, new Rect(new Point(308, 1279), new Point(411, 1314)));      // F3 button
            locations.Add(SelmetraKeyID.KeyCursorLeft, new Rect(new Point(803, 1279), new Point(906, 1314)));      // left arrow button
            locations.Add(SelmetraKeyID.KeyCursorUpDown, new Rect(new Point(559, 1279), new Point(659, 1331)));
            locations.Add(SelmetraKeyID.KeyActiveScreenFunction, new Rect(new Point(559, 1390), new Point(659, 1435)));
            locations.Add(SelmetraKeyID.KeyCursorWheel, new Rect(new Point(469, 1306), new Point(515, 1413)));
            locations.Add(SelmetraKeyID.KeyKnobWheel, new Rect(new Point(700, 1306), new Point(747, 1413)));
            locations.Add(SelmetraKeyID.KeyScopeSingle, new Rect(new Point(142, 463), new Point(186, 481)));
            locations.Add(SelmetraKeyID.KeyScopeRun, new Rect(new Point(196, 463), new Point(240, 481)));

        }

        public SelmetraKeyID CheckKeyPressed(int xPos, int yPos, int imageWidth)
        {
            // Widens every rectangle by one unit on each side before scaling, so clicks exactly on
            // a border still match.
            var fudge = 1; // avoid touching edges hacks
            var id = SelmetraKeyID.None;

            // Cast to double before dividing so the fraction is kept; for example, width 802 gives
            // 802/1203 ≈ 0.667, so F1's left edge of 326, less the margin, becomes 325 × 0.667 ≈
            // 216.7.
            var scale = (double)imageWidth / originalWidth; // the images may be downsized
            var numLocations = locations.Count;

            // The first rectangle that contains the point wins, so overlapping keys resolve in the
            // order the dictionary is enumerated.
            for (int i = 0; i < numLocations; i++)
            {
                var key = locations.ElementAt(i).Key;
                var location = locations.ElementAt(i).Value;
                var tx = location.TopLeft.X;
                var bx = location.BottomRight.X;
                var ty = location.TopLeft.Y;
                var by = location.BottomRight.Y;

                // All four bounds are inclusive and are compared in scaled coordinates against the
                // unscaled click position.
                if (((tx - fudge) * scale) <= xPos)
                {
                    if (((bx + fudge) * scale) >= xPos)
                    {
                        if (((ty - fudge)*scale) <= yPos)
                        {
                            if (((by + fudge) * scale) >= yPos)
                            {
                                return key;
                            }
                        }
                    }
                }
            }

            // None is returned when no rectangle contains the point.
            return id;
        }
    }
}

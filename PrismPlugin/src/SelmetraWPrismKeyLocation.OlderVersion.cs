/*
 * Maps a click on a device picture to the key drawn at that spot. The constructor fills a table of
 * key rectangles measured on an image 1203 pixels wide. CheckKeyPressed scales each rectangle by
 * the ratio of the shown image width to that width and then tests the click against it. It returns
 * the first key whose widened rectangle holds the point, or SelmetraKeyID.Invalid if none does.
 */
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.KeyLocation;
using System.Linq;
using System.Collections.Generic;
using System.Windows;

namespace PrismPlugin
{
    public class SelmetraWPrismKeyLocation : ISelmetraKeyLocation
    {
        /// <summary>
        /// Rectangles are kept in unscaled image pixels. Dictionary.Add throws on a duplicate key,
        /// so each SelmetraKeyID can be added only once.
        /// </summary>
        private readonly Dictionary<SelmetraKeyID, Rect> locations = new Dictionary<SelmetraKeyID, Rect>();
        /// <summary>
        /// CheckKeyPressed divides the displayed width by this value, and the same factor scales
        /// both X and Y.
        /// </summary>
        private readonly int originalWidth = 1203;

        public SelmetraWPrismKeyLocation(string deviceType)
        {


            // option key 
            locations.Add(SelmetraKeyID.Menu0, new Rect(new Point(326, 1192), new Point(430, 1231)));
            locations.Add(SelmetraKeyID.Menu1, new Rect(new Point(479, 1192), new Point(587, 1231)));
            locations.Add(SelmetraKeyID.Menu2, new Rect(new Point(630, 1192), new Point(737, 1231)));
            locations.Add(SelmetraKeyID.Menu3, new Rect(new Point(784, 1192), new Point(890, 1231)));
            locations.Add(SelmetraKeyID.Hold, new Rect(new Point(308, 1279), new Point(411, 1314)));
            locations.Add(SelmetraKeyID.Save, new Rect(new Point(803, 1279), new Point(906, 1314)));

            // function keys 
            locations.Add(SelmetraKeyID.RecordedMaxMin, new Rect(new Point(308, 1365), new Point(413, 1427))); // Min Max
            // This key has the same rectangle as RecordedMaxMin, so a press there returns
            // whichever of the two the dictionary enumerates first.
            locations.Add(SelmetraKeyID.MinMaxRecordingAvg, new Rect(new Point(308, 1365), new Point(413, 1427))); // Min Max
            locations.Add(SelmetraKeyID.Reset, new Rect(new Point(803, 1365), new Point(906, 1427)));
            locations.Add(SelmetraKeyID.PeakMaxMinButton, new Rect(new Point(559, 1279), new Point(659, 1331))); // peak button
            locations.Add(SelmetraKeyID.Log, new Rect(new Point(559, 1390), new Point(659, 1435))); // log button

            // power key
            locations.Add(SelmetraKeyID.Power, new Rect(new Point(469, 1306), new Point(515, 1413)));

            // rest of button
            locations.Add(SelmetraKeyID.Horz, new Rect(new Point(700, 1306), new Point(747, 1413)));

            locations.Add(SelmetraKeyID.Up, new Rect(new Point(306, 1475), new Point(410, 1535)));
            locations.Add(SelmetraKeyID.Display, new Rect(new Point(804, 1475), new Point(907, 1535)));
            locations.Add(SelmetraKeyID.Left, new Rect(new Point(446, 1475), new Point(503, 1535)));
            locations.Add(SelmetraKeyID.Right, new Rect(new Point(446, 1580), new Point(503, 1645)));
            locations.Add(SelmetraKeyID.Execute, new Rect(new Point(710, 1475), new Point(769, 1535)));
            locations.Add(SelmetraKeyID.Setup, new Rect(new Point(710, 1580), new Point(769, 1645)));
            locations.Add(SelmetraKeyID.InstrumentTiltDuo, new Rect(new Point(533, 1614), new Point(656, 1673)));
            locations.Add(SelmetraKeyID.Down, new Rect(new Point(350, 1580), new Point(410, 1645)));
            locations.Add(SelmetraKeyID.Recall, new Rect(new Point(804, 1580), new Point(907, 1645)));

            // clamp trigger
            locations.Add(SelmetraKeyID.Primary, new Rect(new Point(543, 1505), new Point(577, 1561)));

            //  secondary trigggier
            locations.Add(SelmetraKeyID.Secondary, new Rect(new Point(634, 1505), new Point(671, 1561)));

        }

        public SelmetraKeyID CheckKeyPressed(int xPos, int yPos, int imageWidth)
        {
            // Each rectangle is widened by one unscaled pixel on every side before scaling, and
            // points on an edge count as inside.
            int leeway = 1;
            SelmetraKeyID selmetraKeyID = SelmetraKeyID.Invalid;

            // An image 2406 pixels wide gives a factor of 2.0. Menu0 then spans X 650 to 862 and Y
            // 2382 to 2464, leeway included.
            double relativeWidth = (double)imageWidth / (double)originalWidth;

            // The loop returns at the first rectangle that holds the point, so where rectangles
            // overlap the key enumerated earlier wins. ElementAt walks the dictionary from its
            // start on every call.
            for (int i = 0, numEntries = locations.Count; i < numEntries; i++)
            {
                SelmetraKeyID key = locations.ElementAt(i).Key;
                Rect location = locations.ElementAt(i).Value;

                // The scaled edges are compared with xPos and yPos directly, so the click must be
                // given in the displayed image's pixels.
                if ((location.TopLeft.X - leeway) * relativeWidth <= xPos)
                {
                    if ((location.BottomRight.X + leeway) * relativeWidth >= xPos)
                    {
                        if ((location.TopLeft.Y - leeway) * relativeWidth <= yPos)
                        {
                            if ((location.BottomRight.Y + leeway) * relativeWidth >= yPos)
                            {
                                return key;
                            }
                        }
                    }
                }
            }
            // This line is reached only when no scaled rectangle contains the point.
            return selmetraKeyID;
        }

    }

}

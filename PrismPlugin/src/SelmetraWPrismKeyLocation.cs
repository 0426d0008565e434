/*
 * Maps a click on the scaled device picture to a front-panel key. The constructor stores each
 * key's rectangle in pixel coordinates of a picture 1203 pixels wide. CheckKeyPressed scales every
 * rectangle by imageWidth / 1203 after widening it by a margin, and returns the first key whose
 * area holds the point, or None.
 */
using System.Linq;
using Selmetra.TORRAFEN.SubsystemControl.Defines;
using Selmetra.TORRAFEN.SubsystemControl.Interfaces.KeyLocation;
using System.Collections.Generic;
using System.Windows;

namespace PrismPlugin
{
    public class SelmetraWPrismKeyLocation : ISelmetraKeyLocation
    {
        private readonly Dictionary<SelmetraKeyID, Rect> locations = new Dictionary<SelmetraKeyID, Rect>();
        /// <summary>
        /// Only the width sets the scale, and the same factor is applied to Y, so heights follow
        /// the width.
        /// </summary>
        private int originalWidth = 1203;

        /// <summary>
        /// deviceType is never read, so every caller gets this one layout. Dictionary.Add throws on
        /// a repeated key, so each key ID may appear only once.
        /// </summary>
        public SelmetraWPrismKeyLocation(string deviceType)
        {
            locations.Add(SelmetraKeyID.B_1, new Rect(new Point(326, 1192), new Point(430, 1231)));
            locations.Add(SelmetraKeyID.B_2, new Rect(new Point(479, 1192), new Point(587, 1231)));
            locations.Add(SelmetraKeyID.B_3, new Rect(new Point(630, 1192), new Point(737, 1231)));
            locations.Add(SelmetraKeyID.B_4, new Rect(new Point(784, 1192), new Point(890, 1231)));

            locations.Add(SelmetraKeyID.POWER, new Rect(new Point(308, 1279), new Point(411, 1314)));
            locations.Add(SelmetraKeyID.SETUP, new Rect(new Point(803, 1279), new Point(906, 1314)));

            locations.Add(SelmetraKeyID.HOLD, new Rect(new Point(308, 1365), new Point(413, 1427)));
            // RUN has exactly HOLD's rectangle, so a click there returns whichever of the two the
            // dictionary enumerates first.
            locations.Add(SelmetraKeyID.RUN, new Rect(new Point(308, 1365), new Point(413, 1427)));
            locations.Add(SelmetraKeyID.APPLY, new Rect(new Point(803, 1365), new Point(906, 1427)));

            locations.Add(SelmetraKeyID.SELECT, new Rect(new Point(559, 1279), new Point(659, 1331)));
            locations.Add(SelmetraKeyID.MENU, new Rect(new Point(559, 1390), new Point(659, 1435)));

            locations.Add(SelmetraKeyID.SCROLLUP, new Rect(new Point(469, 1306), new Point(515, 1413)));
            locations.Add(SelmetraKeyID.SCROLLDOWN, new Rect(new Point(700, 1306), new Point(747, 1413)));

            locations.Add(SelmetraKeyID.A, new Rect(new Point(306, 1475), new Point(410, 1535)));
            locations.Add(SelmetraKeyID.B, new Rect(new Point(804, 1475), new Point(907, 1535)));
            locations.Add(SelmetraKeyID.C, new Rect(new Point(446, 1475), new Point(503, 1535)));
            locations.Add(SelmetraKeyID.D, new Rect(new Point(446, 1580), new Point(503, 1645)));
            locations.Add(SelmetraKeyID.E, new Rect(new Point(710, 1475), new Point(769, 1535)));
            locations.Add(SelmetraKeyID.F, new Rect(new Point(710, 1580), new Point(769, 1645)));

            locations.Add(SelmetraKeyID.UP, new Rect(new Point(543, 1505), new Point(577, 1561)));
            locations.Add(SelmetraKeyID.DOWN, new Rect(new Point(634, 1505), new Point(671, 1561)));
            locations.Add(SelmetraKeyID.RIGHT, new Rect(new Point(533, 1614), new Point(656, 1673)));
            locations.Add(SelmetraKeyID.LEFT, new Rect(new Point(350, 1580), new Point(410, 1645)));

            locations.Add(SelmetraKeyID.OPEN, new Rect(new Point(804, 1580), new Point(907, 1645)));
        }

        public SelmetraKeyID CheckKeyPressed(int xPos, int yPos, int imageWidth)
        {
            // The margin is applied in original-picture pixels before scaling, so it shrinks along
            // with the rectangle.
            int maybeRadius = 1;
            SelmetraKeyID keyID = SelmetraKeyID.None;

            // Factor for reducing rect to display size
            double reductionFactor = (double)imageWidth / originalWidth;

            // Keys are tried in dictionary enumeration order and the first containing rectangle
            // wins. An imageWidth of 0 makes every bound 0, so only the point (0, 0) matches
            // anything.
            for (int i = 0, l = locations.Count; i < l; i++)
            {
                var key = locations.ElementAt(i).Key;
                var rect = locations.ElementAt(i).Value;
                // Example: with imageWidth 601 the factor is about 0.4996. B_1 then spans X from
                // 325*0.4996≈162.4 to 431*0.4996≈215.3 and Y from 1191*0.4996≈595.0 to
                // 1232*0.4996≈615.5, so a click at (180, 600) returns B_1.
                if ((rect.TopLeft.X - maybeRadius) * reductionFactor <= xPos)
                {
                    if ((rect.BottomRight.X + maybeRadius) * reductionFactor >= xPos)
                    {
                        if ((rect.TopLeft.Y - maybeRadius) * reductionFactor <= yPos)
                        {
                            if ((rect.BottomRight.Y + maybeRadius) * reductionFactor >= yPos)
                            {
                                return key;
                            }
                        }
                    }
                }
            }

            // Reached when no rectangle holds the point, giving SelmetraKeyID.None.
            return keyID;
        }
    }
}

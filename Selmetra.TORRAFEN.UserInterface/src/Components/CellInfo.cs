/*
 * Holds a cell's position, width, height and a separate picture height as five public floats,
 * filled from explicit values, set to zeros, or copied from another instance.
 */
#region Using Statements

#endregion

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    /// <summary>
    /// Small structure for position and size of a cell
    /// </summary>
    class CellInfo
    {
        public float XPos;
        public float YPos;
        public float XWidth;
        public float YHeight;
        public float YPictHeight;

        public CellInfo(float x, float y, float w, float h, float hpict)
        {
            XPos = x;
            YPos = y;
            XWidth = w;
            YHeight = h;
            YPictHeight = hpict;
        }

        public CellInfo()
        {
            XPos = YPos = XWidth = YHeight = YPictHeight = 0;
        }

        /// <summary>
        /// CellInfo is a class, so this gives a separate instance that can be changed without
        /// touching other. A null other throws NullReferenceException.
        /// </summary>
        public CellInfo(CellInfo other)
        {
            XPos = other.XPos;
            YPos = other.YPos;
            XWidth = other.XWidth;
            YHeight = other.YHeight;
            YPictHeight = other.YPictHeight;
        }
    }
}

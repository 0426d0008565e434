namespace Selmetra.TORRAFEN.Common
{
    public static class GridModeExtension
    {
        public static GridMode GetDefault()
        {
            return GridMode.Both;
        }

        /// <summary>
        /// The mode after this one, from the last back to the first.
        /// </summary>
        public static GridMode GetNext(this GridMode mode)
        {
            return mode == GridMode.Both ? GridMode.None : mode + 1;
        }

        public static bool IsGridVisible(this GridMode mode) => mode == GridMode.Grid || mode == GridMode.Both;

        public static bool IsAxisVisible(this GridMode mode) => mode == GridMode.Axis || mode == GridMode.Both;
    }
}

namespace Selmetra.TORRAFEN.StorageControl.Classes.SelmetraView1
{
    /// <summary>
    /// One dimension (axis) of a curve in a curve file: its size, label, unit, scaling and, for
    /// the dimensions after X, the raw sample values.
    /// </summary>
    public class CURFileDimension
    {
        public int Size { get; set; }
        public string DimLabel { get; set; }
        public int UnitId { get; set; }
        public string UnitName { get; set; }
        public int ScaleType { get; set; }
        public double ScaleFactor { get; set; }
        public double Offset { get; set; }
        public int Precision { get; set; }
        public int Divisions { get; set; }
        public int[] Values { get; set; }
    }
}

/*
 * Holds one mutable x/y point, the kind of item that Regression.CalculateRegression sums over
 * through IXyCoordinate.
 */
namespace Selmetra.TORRAFEN.BuildingBlocks.Math
{
    public class XYCoordinate : IXyCoordinate
    {
        public XYCoordinate(double xcoordinate, double ycoordinate)
        {
            this.XCoordinate = xcoordinate;
            this.YCoordinate = ycoordinate;
        }

        public double XCoordinate { get; set; }
        public double YCoordinate { get; set; }
    }
}

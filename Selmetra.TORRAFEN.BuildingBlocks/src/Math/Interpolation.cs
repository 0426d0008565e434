using System;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.BuildingBlocks.Math
{
    /// <summary>
    /// Represents a linear interpolation of one point increment.
    /// </summary>
    public class Interpolation
    {
        private readonly double a;
        private readonly double b;

        private readonly double TOLERANCE = double.Epsilon;

        /// <summary>
        /// Initializes a new instance of the <see cref="Interpolation"/> class.
        /// </summary>
        /// <param name="x1">First</param>
        /// <param name="y1">Second</param>
        /// <param name="x2">Third</param>
        /// <param name="y2">Fourth</param>
        public Interpolation(double x1, double y1, double x2, double y2)
        {
            // double.Epsilon as the tolerance lets any nonzero difference pass; equal x values
            // would divide by zero below.
            Assert.IsTrue(System.Math.Abs(x1 - x2) > this.TOLERANCE, null);
            // Distinct y values keep the slope nonzero, so CalculateXOutOfY can divide by it.
            Assert.IsTrue(System.Math.Abs(y1 - y2) > this.TOLERANCE, null);

            this.a = (y2 - y1) / (x2 - x1);
            // The offset is the intercept computed from x1 and y1.
            this.b = y1 - (this.a * x1);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Interpolation"/> class.
        /// </summary>
        /// <param name="a">First</param>
        /// <param name="b">Second</param>
        public Interpolation(double a, double b)
        {
            // A zero slope is rejected because CalculateXOutOfY divides by it.
            Assert.IsTrue(System.Math.Abs(a) > this.TOLERANCE, null);

            this.a = a;
            this.b = b;
        }

        /// <summary>
        /// Calculates the interpolated y out of a value x.
        /// </summary>
        /// <param name="x">value</param>
        /// <returns>result</returns>
        public double CalculateYOutOfX(double x)
        {
            return (this.a * x) + this.b;
        }

        /// <summary>
        /// Calculates the interpolated x out of a value y.
        /// </summary>
        /// <param name="y">value</param>
        /// <returns>result</returns>
        public double CalculateXOutOfY(double y)
        {
            return (y - this.b) / this.a;
        }
    }
}

using System;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.BuildingBlocks.Math
{
    /// <summary>
    /// This class calculates a linear regression.
    /// </summary>
    public class RegressionAnalysis
    {
        /// <summary>
        /// Ring buffer of the last length points. Once it is full, new points overwrite the oldest.
        /// </summary>
        private readonly double[] dataX;
        private readonly double[] dataY;

        private readonly int length;
        private int index;
        private bool filled;

        private double a;
        private double b;
        private double r2;

        /// <summary>
        /// Initializes a new instance of the <see cref="RegressionAnalysis"/> class.
        /// </summary>
        /// <param name="length">Analyse length</param>
        public RegressionAnalysis(int length)
        {
            Assert.IsPositive(length, null);

            this.a = 0;
            this.b = 0;
            this.r2 = 0;
            this.index = 0;

            this.length = length;
            this.dataX = new double[length];
            this.dataY = new double[length];
        }

        /// <summary>
        /// Gets Slope value
        /// </summary>
        public double A
        {
            get
            {
                return this.a;
            }
        }

        /// <summary>
        /// Gets Intercept value
        /// </summary>
        public double B
        {
            get
            {
                return this.b;
            }
        }

        /// <summary>
        /// Gets the coefficient of determination
        /// </summary>
        public double R2
        {
            get
            {
                return this.r2;
            }
        }

        private double Tolerance
        {
            get
            {
                return double.Epsilon;
            }
        }

        /// <summary>
        /// Clears all data for new calculation.
        /// </summary>
        public void Clear()
        {
            Assert.NotNull(this.dataX, null);
            Assert.NotNull(this.dataY, null);
            Assert.IsPositive(this.length, null);

            this.index = 0;
            this.filled = false;
            this.a = 0;
            this.b = 0;
            this.r2 = 0;

            // Clear the datasets.
            for (int i = 0; i < this.length; i++)
            {
                this.dataX[i] = 0;
                this.dataY[i] = 0;
            }
        }

        /// <summary>
        /// Adds the next point for the line calculation
        /// </summary>
        /// <param name="xpoint">x coordinate point</param>
        /// <param name="ypoint">y coordinate point</param>
        /// <returns><c>True</c> once the specified count of points was reached, <c>otherwise false</c></returns>
        public bool AddPoint(double xpoint, double ypoint)
        {
            Assert.NotNull(this.dataX, null);
            Assert.NotNull(this.dataY, null);
            Assert.IsPositive(this.length, null);
            Assert.IsLess(this.index, this.dataX.Length, null);
            Assert.IsLess(this.index, this.dataY.Length, null);
            Assert.IsPositiveOrZero(this.index, null);

            this.dataX[this.index] = xpoint;
            this.dataY[this.index] = ypoint;
            this.index += 1;

            // After length points the index wraps to 0 and filled stays true until Clear.
            if (this.index == this.length)
            {
                this.index = 0;
                this.filled = true;
            }

            // Returns true on every call from the one that filled the buffer onward.
            return this.filled;
        }

        /// <summary>
        /// Calculates slope, intercept and r-value of the point coordinates.
        /// </summary>
        /// <returns><c>True</c> for valid Values, <c>otherwise</c></returns>
        public bool Calculate()
        {
            Assert.NotNull(this.dataX, null);
            Assert.NotNull(this.dataY, null);
            Assert.IsPositive(this.length, null);

            bool isValid = false;
            double sumX = 0.0;
            double sumY = 0.0;
            double multXY = 0.0;
            double squareX = 0.0;
            double squareY = 0.0;
            // Before the buffer is full, only the first index points are used.
            int numberOfValues = this.filled ? this.length : this.index;
            Assert.IsPositive(numberOfValues, "No values available");

            for (int i = 0; i < numberOfValues; i++)
            {
                double x = this.dataX[i];
                double y = this.dataY[i];

                sumX += x;
                sumY += y;

                multXY += x * y;
                squareX += x * x;
                squareY += y * y;
            }

            // termB is n times the spread of x and termC is n times the spread of y.
            // termA²/(termB·termC) is the squared correlation.
            double termA = (numberOfValues * multXY) - (sumX * sumY);
            double termB = (numberOfValues * squareX) - (sumX * sumX);
            double termC = (numberOfValues * squareY) - (sumY * sumY);

            // termB is zero when all x values are equal; a, b and r2 then keep their previous
            // values.
            if (System.Math.Abs(termB) > this.Tolerance)
            {
                this.a = termA / termB;
                this.b = (sumY - (this.a * sumX)) / numberOfValues;

                // When all y values are equal, a and b are still updated, but r2 is not and the
                // result is false.
                if (System.Math.Abs(termC) > this.Tolerance)
                {
                    this.r2 = System.Math.Pow(termA / (System.Math.Sqrt(termB) * System.Math.Sqrt(termC)), 2);
                    isValid = true;
                }
            }

            return isValid;
        }
    }
}

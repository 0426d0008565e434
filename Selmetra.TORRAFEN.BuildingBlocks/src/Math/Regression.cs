/*
 * Fits a straight line y = slope·x + intercept to a collection of points by ordinary least
 * squares. One pass sums x, y, x·y and x², and the closed-form normal equations are then solved.
 * Both results come back through out parameters, which are set to zero before any work.
 */
using System.Collections.Generic;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;

namespace Selmetra.TORRAFEN.BuildingBlocks.Math
{
    /// <summary>
    /// Contains methods for regression calculations.
    /// </summary>
    public static class Regression
    {
        private static double Tolerance
        {
            get
            {
                return double.Epsilon;
            }
        }

        /// <summary>
        /// Calculates slope and intercepts using a logic from MATH-FKT-045-001
        /// </summary>
        /// <param name="xycoordinates">List of xy coordinates</param>
        /// <param name="slope">Out variable for slope</param>
        /// <param name="intercept">Out variable for intercept</param>
        public static void CalculateRegression(ICollection<IXyCoordinate> xycoordinates, out double slope, out double intercept)
        {
            Assert.NotNull(xycoordinates, null);
            Assert.IsPositive(xycoordinates.Count, null);

            slope = 0;
            intercept = 0;

            int number = xycoordinates.Count;
            if (number > 0)
            {
                double sumX = 0.0;
                double sumY = 0.0;
                double multiXY = 0.0;
                double squareX = 0.0;

                foreach (IXyCoordinate xy in xycoordinates)
                {
                    double xValue = xy.XCoordinate;
                    double yValue = xy.YCoordinate;

                    sumX += xValue;
                    sumY += yValue;

                    multiXY += xValue * yValue;
                    squareX += xValue * xValue;
                }

                // Slope and intercept share one denominator, n·Σx² − (Σx)². For (0,1) and (1,3):
                // n=2, Σx=1, Σy=4, Σxy=3 and Σx²=1, so terma=2, termb=1 and denominator=1, giving
                // slope 2 and intercept 1.
                double terma = (number * multiXY) - (sumX * sumY);
                double termb = (squareX * sumY) - (sumX * multiXY);
                double denominator = (number * squareX) - (sumX * sumX);

                // The denominator is zero when every x is equal, which includes a single point, so
                // such input throws instead of dividing. The tolerance is the smallest positive
                // double, so only zero or that tiniest magnitude is rejected.
                if (System.Math.Abs(denominator) > Regression.Tolerance)
                {
                    slope = terma / denominator;
                    intercept = termb / denominator;
                }
                else
                {
                    throw new ErrorException("Can not calculate slope/intercept because denominator is zero");
                }
            }
        }
    }
}

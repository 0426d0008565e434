/*
 * Estimates a waveform's time per division from its sample spacing and matches it to the nearest
 * timebase the Prism offers. FindTimeBase computes samples × resolution ÷ divisions through
 * GetTimeBase, then looks up the closest table entry with FindPrismTimeBase. A sample count the
 * Prism produces is used directly. Any other count is tried against each larger supported count,
 * and the closest match is kept. Poor matches are logged as warnings, but a value is still
 * returned.
 */
using System;
using System.Linq;
using Selmetra.TORRAFEN.Logger;

namespace PrismPlugin
{
    public class SelmetraPrismTimeBaseHeuristic
    {
        private readonly ILogger log = Log.ForContext<SelmetraPrismTimeBaseHeuristic>();

        // Prism AC timebases
        // 30, 20, 5, 2, 1, 0.5, 0.2, 0.1, 0.05, 0.02, 0.01, 0.01, 0.005, 0.002, 0.001, 0.0005, 0.0002, 0.0001, 0.00005, 0.00002, 0.00001, 0.000005, 0.000002, 0.000001, 0.0000005, 0.0000002, 0.0000001, 0.00000005, 0.00000002, 0.00000001
        // Spacing between points (resolution) is a single value, typically only 5 significant digits long.
        private static readonly double[] PrismTimeBases = { 20, 30, 5, 2, 1, 0.5, 0.2, 0.1, 0.05, 0.02, 0.01, 0.01, 0.005, 0.002, 0.001, 0.0005, 0.0002, 0.0001, 0.00005, 0.00002, 0.00001, 0.000005, 0.000002, 0.000001, 0.0000005, 0.0000002, 0.0000001, 0.00000005, 0.00000002, 0.00000001 };

        // Number of samples for a Prism waveform
        private static readonly long[] PrismNumberOfSamples = {480, 960, 2400};
       
        public double FindTimeBase(int divisions, float resolution, long measuredNumberOfSamples)
        {
            if (PrismNumberOfSamples.Contains(measuredNumberOfSamples)) // can we find a prism supported waveform length? 
            {
                var timebase = GetTimeBase(divisions, resolution, measuredNumberOfSamples);

                var candidateError = 0.0;
                var prismTimeBase = FindPrismTimeBase(timebase, out candidateError);

                // Accepts the table value only if it lies within a tenth of the computed timebase.
                // For example, 10 divisions, resolution 0.001 and 480 samples give 0.048; the
                // nearest entry is 0.05 with error 0.002 < 0.0048, so 0.05 is returned.
                if (candidateError < (timebase / 10))
                    return prismTimeBase;

                log.Warning($"can't find prism timebase for computed timebase {timebase}, candidate {prismTimeBase} seems to be wrong");
                
                return timebase;
            }

            
            // else try correcting/fitting to a prism timebase. 

            var result = 0.0;
            // If the measured count exceeds every supported count, the loop tries nothing, so
            // error stays at MaxValue and 0 is returned after the warning.
            var error = double.MaxValue;

            foreach (var prismNumberOfSamples in PrismNumberOfSamples)
            {
                // Only supported counts at least as large as the measured one are tried; for
                // example, 700 measured samples tries 960 and 2400.
                if (prismNumberOfSamples >= measuredNumberOfSamples) // assume prism performs interpolation
                {
                    var timebase = GetTimeBase(divisions, resolution, prismNumberOfSamples);
                    double validatedTimebase = FindPrismTimeBase(timebase, out var validationError);

                    // Strict comparison, so on a tie the earlier, smaller sample count is kept.
                    if (validationError < error)
                    {
                        result = validatedTimebase;
                        error = validationError;
                    }
                }
            }
            
            // IF error is larger than a single prism sample we have a problem, 1/10th error is assumed to be the worst case. 
            if (error > (result / 10))  
            {
                // Here the tolerance is a tenth of the matched table value rather than of the
                // computed timebase, and the result is returned even when this warning fires.
                log.Warning($"detected timebase {result} has too big error {error}");
            }

            return result;
        }

        private double GetTimeBase(int divisions, float resolution, long numberOfSamples)
        {
            // Sample count times spacing gives the record's total duration, which is then spread
            // evenly over the divisions.
            return numberOfSamples * resolution / divisions;
        }

        private double FindPrismTimeBase(double timebase, out double error)
        {
            double result = 0.0;
            double currentError = double.MaxValue;
            
            // Linear scan: strict comparison keeps the first of equally close entries, and error
            // returns the absolute distance to the chosen entry.
            foreach (var prismTimeBase in PrismTimeBases)
            {
                var deviation = Math.Abs(prismTimeBase - timebase);

                if (deviation < currentError)
                {
                    result = prismTimeBase;
                    currentError = deviation;
                }
            }

            error = currentError;
            return result;
        }
    }
}

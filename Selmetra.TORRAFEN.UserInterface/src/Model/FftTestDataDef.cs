/*
 * Plain holder that pairs a resolution value with a sample array and has no behavior.
 */
using System;

namespace Selmetra.TORRAFEN.UserInterface.Model
{
    class FftTestDataDef
    {
        public Double Resolution { get; set; }

        public Double[] SampleData { get; set; }
    }
}

using System;
using System.Linq;
using System.Text;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    /// <summary>
    /// DB converter.
    /// </summary>
    public static class DbConverter
    {
        /// <summary>
        /// Converts array of float values into array of byte (array is big x 4 bytes)
        /// </summary>
        /// <param name="floatArray">Source array with floats.</param>
        /// <returns>Destination array of bytes.</returns>
        public static byte[] FloatToByteArray(float[] floatArray)
        {
            // No null check here, unlike the other converters, so a null array throws from
            // Count(). An empty array gives an empty result.
            var byteArray = new byte[floatArray.Count() * 4];
            var bytePos = 0;
            foreach (var value in floatArray)
            {
                // BitConverter uses the machine's byte order, which is little-endian on .NET
                // Framework on x86 and x64, so the stored layout matches ByteToFloatArray only on
                // a machine with the same byte order.
                var floatBytes = BitConverter.GetBytes(value);

                byteArray[bytePos + 0] = floatBytes[0];
                byteArray[bytePos + 1] = floatBytes[1];
                byteArray[bytePos + 2] = floatBytes[2];
                byteArray[bytePos + 3] = floatBytes[3];
                bytePos += 4;
            }

            return byteArray;
        }

        /// <summary>
        /// Convert byte array of 4* values into float.
        /// </summary>
        public static float[] ByteToFloatArray(byte[] byteArray, int overload, int underload, int invalid)
        {
            Assert.NotNull(byteArray, "byteArray in const");
            // Integer division drops trailing bytes: a 10-byte array gives 2 floats and the last 2
            // bytes are ignored.
            var size = byteArray.Count() / 4;
            var floatArray = new float[size];
            // One 4-byte buffer is reused for every value, because ToSingle reads it before the
            // next overwrite.
            var floatBytes = new byte[4];
            for (int i = 0; i < size; i++)
            {
                var byteIndex = i * 4;
                floatBytes[0] = byteArray[byteIndex + 0];
                floatBytes[1] = byteArray[byteIndex + 1];
                floatBytes[2] = byteArray[byteIndex + 2];
                floatBytes[3] = byteArray[byteIndex + 3];
                // overload, underload and invalid are not used here, so marker values come back
                // unchanged as raw floats.
                var value = BitConverter.ToSingle(floatBytes, 0);
                floatArray[i] = value;
            }

            return floatArray;
        }

        /// <summary>
        /// Converts array of int values into array of byte (array is big x 4 bytes)
        /// </summary>
        /// <param name="intArray">Source array with ints.</param>
        /// <returns>Destination array of bytes.</returns>
        public static byte[] Int32ToByteArray(int[] intArray)
        {
            Assert.NotNull(intArray, "floatArray in FloatToByteArray");
            var byteArray = new byte[intArray.Count() * 4];
            var bytePos = 0;
            foreach (var value in intArray)
            {
                var floatBytes = BitConverter.GetBytes(value);

                byteArray[bytePos + 0] = floatBytes[0];
                byteArray[bytePos + 1] = floatBytes[1];
                byteArray[bytePos + 2] = floatBytes[2];
                byteArray[bytePos + 3] = floatBytes[3];
                bytePos += 4;
            }

            return byteArray;
        }

        /// <summary>
        /// Convert byte array of 4xi values into int.
        /// </summary>
        public static int[] ByteToInt32Array(byte[] byteArray)
        {
            Assert.NotNull(byteArray, "byteArray in const");
            // As in ByteToFloatArray, a length that is not a multiple of 4 silently loses its
            // trailing 1 to 3 bytes.
            var size = byteArray.Count() / 4;
            var floatArray = new int[size];
            var floatBytes = new byte[4];
            for (int i = 0; i < size; i++)
            {
                var byteIndex = i * 4;
                floatBytes[0] = byteArray[byteIndex + 0];
                floatBytes[1] = byteArray[byteIndex + 1];
                floatBytes[2] = byteArray[byteIndex + 2];
                floatBytes[3] = byteArray[byteIndex + 3];
                var value = BitConverter.ToInt32(floatBytes, 0);

                floatArray[i] = value;
            }

            return floatArray;
        }
    }
}

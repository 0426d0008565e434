using System;
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.SubsystemControl.Classes
{
    /// <summary>
    /// Provide methods to convert between Binary data and SELMETRA DataFormat.
    /// </summary>
    public static class SelmetraDataConverter
    {
        /// <summary>
        /// Convert 3 bytes of data into a float
        /// </summary>
        /// <param name="inputArray"></param>
        /// <param name="index"></param>
        /// <returns></returns>
        public static float BinToFloat(byte[] inputArray, int index)
        {
            float fRetVal;
            // The mantissa is a signed big-endian 16-bit value in the first two bytes. For
            // example, 0x04 0xD2 gives 1234, and 0xFF 0xFF gives -1.
            short bMantissa = (short)(inputArray[index] << 8 | inputArray[index + 1]);
            // The third byte is a signed power of ten, so 0xFE means -2.
            sbyte bExponent = (sbyte)inputArray[index + 2];
            // The value is rebuilt as text like "1234e-2", which parses to 12.34. If parsing
            // fails, fRetVal stays 0.
            float.TryParse(
                string.Format("{0}e{1}", bMantissa, bExponent),
                System.Globalization.NumberStyles.Any,
                CustomFormatProvider.NumberFormat, out fRetVal);
            return fRetVal;
        }
        /// <summary>
        /// BinToFloat at index; the index is left as it is, callers step over the 3 bytes.
        /// </summary>
        public static float BinToFloat(byte[] inputArray, ref int index)
        {
            return BinToFloat(inputArray, index);
        }
        /// <summary>
        /// Convert a value into a 3-byte data array
        /// </summary>
        /// <param name="val"></param>
        /// <param name="binData"></param>
        public static void FloatToBin(float val, out byte[] binData)
        {
            char[] charSplitters = new char[] { 'e', 'E' };
            binData = new byte[3];
            // The four-digit mantissa pattern turns 12.34 into "1234E-02". Splitting on 'e' or 'E'
            // then gives the mantissa "1234" and the exponent "-02".
            string[] sTmp = val.ToString("0000E00", CustomFormatProvider.NumberFormat).Split(charSplitters);

            double dMantissa;
            sbyte bExponent;
            double.TryParse(sTmp[0], out dMantissa);
            // The mantissa is rounded before narrowing so the parsed double becomes the nearest
            // whole short.
            short bMantissa = (short)Math.Round(dMantissa);

            // If the exponent text cannot be parsed, bExponent stays 0.
            sbyte.TryParse(sTmp[1], out bExponent);

            //MSB, Mantissa
            binData[0] = (byte)(bMantissa >> 8);
            // These bytes mirror BinToFloat's layout: mantissa high byte, then low byte, then
            // exponent. 12.34 becomes 0x04 0xD2 0xFE.
            binData[1] = (byte)(bMantissa & 0xFF);
            //LSB, Exponent
            binData[2] = (byte)bExponent;  

        }
        /// <summary>
        /// Convert a SelmeTra Type Unsigned-int to a short
        /// </summary>
        public static ushort BinToUShort(byte[] inputArray, int index)
        {
            // The bytes are big-endian and unsigned, so 0x12 0x34 gives 4660. No bounds check is
            // done, and the caller must supply index+1.
            return (ushort)(inputArray[index] << 8 | inputArray[index + 1]);
        }
        /// <summary>
        /// BinToUShort at index; the index moves past the 2 bytes only when advanceIndex is set.
        /// </summary>
        public static ushort BinToUShort(byte[] inputArray, ref int index, bool advanceIndex = false)
        {
            ushort value = BinToUShort(inputArray, index);
            if (advanceIndex)
                index += 2;
            return value;
        }
        /// <summary>
        /// Convert a Selmetra Unsigned-Int type to a 2-byte array
        /// </summary>
        /// <param name="val"></param>
        /// <param name="binData"></param>
        public static void UInt16ToBin(ushort val, out byte[] binData)
        {
            binData = new byte[2];

            binData[0] = (byte)(val >> 8);
            // Only the low byte is kept, so 4660 gives 0x12 0x34.
            binData[1] = (byte)(0x00FF & val);

        }
        /// <summary>
        /// Convert a 4-byte value to a MSB, LSB collection
        /// </summary>
        /// <param name="val"></param>
        /// <param name="binData"></param>
        public static void Int32ToBin(int val, out byte[] binData)
        {
            // The result is big-endian: 0x01020304 gives 01 02 03 04.
            binData = new byte[4];

            binData[0] = (byte)(val >> 24);  //MSB
            binData[1] = (byte)(val >> 16);  //
            binData[2] = (byte)(val >> 8);   //
            binData[3] = (byte)(val & 0xFF); //LSB
        }
        /// <summary>
        /// Convert a 4-byte value to a MSB, LSB collection
        /// </summary>
        /// <param name="val"></param>
        /// <param name="binData"></param>
        public static void Int32ToByteArray(int val, byte[] binData)
        {
            //MSB Left most significant byte

            binData[0] = (byte)(val >> 24); //MSB Most significant byte i.e. 0x01
            // binData must already hold at least 4 bytes. The caller owns this buffer.
            binData[1] = (byte)(val >> 16);
            binData[2] = (byte)(val >> 8);
            binData[3] = (byte)(val & 0xFF);//LSB Least significant byte i.e. 0x04
        }
        
        /// <summary>
        /// Convert a Selmetra DataFormat Integer to an intenger
        /// </summary>
        public static short BinToShort(byte[] inputArray, int index)
        {
            // The same big-endian pair is read as signed, so 0xFF 0xFE gives -2.
            return (short)(inputArray[index] << 8 | inputArray[index + 1]);
        }
        /// <summary>
        /// Out-of-range indexes and byte widths other than 1 or 2 return 0 rather than throwing.
        /// </summary>
        public static int BinToInt(byte[] inputArray, int index, bool signed, int bytesPerValue)
        {
            Assert.NotNull(inputArray, "InputArray not specified");
            
            int iRetVal = 0;
            switch (bytesPerValue)
            {
                case 1:
                    if (signed)
                    {
                        // A signed single byte is sign-extended, so 0xFF gives -1, whereas the
                        // unsigned branch gives 255.
                        if ((index >= 0) && (index < inputArray.Length))
                            iRetVal = (sbyte)inputArray[index];
                    }
                    else
                    {
                        if ((index >= 0) && (index < inputArray.Length))
                            iRetVal = inputArray[index];
                    }
                    break;
                case 2:
                    if (signed)
                    {
                        // Both bytes of the pair must lie inside the array, otherwise the result
                        // stays 0.
                        if ((index >= 0) &&
                            (index < inputArray.Length) &&
                            ((index + 1) < inputArray.Length))
                            iRetVal = (short)(inputArray[index] << 8 | inputArray[index + 1]);
                    }
                    else
                    {
                        if ((index >= 0) &&
                            (index < inputArray.Length) &&
                            ((index + 1) < inputArray.Length))
                            iRetVal = (ushort)(inputArray[index] << 8 | inputArray[index + 1]);
                    }
                    break;
                default:
                    break;
            }
            return iRetVal;

        }
        /// <summary>
        /// Convert a Selmetra Integer To Bin values
        /// </summary>
        public static void IntToBin(int val, int bytesPerValue, out byte[] binData)
        {
            // The array is sized by bytesPerValue. For widths other than 1 or 2, the array is left
            // all zero.
            binData = new byte[bytesPerValue];
            switch (bytesPerValue)
            {
                case 1:
                    // Only the low byte is kept, so 300 becomes 0x2C.
                    binData[0] = (byte)(val & 0xFF);
                    break;
                case 2:
                    // The result is big-endian: 0x1234 gives 0x12 0x34, and bits above 16 are
                    // dropped.
                    binData[0] = (byte)(val >> 8);
                    binData[1] = (byte)(val & 0xFF);
                    break;
                default:
                    break;
            }
        }
    }
}

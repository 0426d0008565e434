using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;

namespace Selmetra.TORRAFEN.DatabaseControl;

public static class DbConverter
{
    public static byte[] FloatToByteArray(float[] floatArray)
    {
        // The output is 4 bytes per float, host byte order; an empty array gives an empty result.
        var byteArray = new byte[floatArray.Count() * 4];
        int j = 0;
        foreach (var value in floatArray)
        {
            byte[] floatBytes = BitConverter.GetBytes(value);
            byteArray[j] = floatBytes[0];
            byteArray[j + 1] = floatBytes[1];
            byteArray[j + 2] = floatBytes[2];
            byteArray[j + 3] = floatBytes[3];
            j += 4;
        }

        return byteArray;
    }

    public static float[] ByteArrayToFloatArray(byte[] bytes)
    {
        Assert.NotNull(bytes, null);
        // Trailing bytes that do not make a whole float are dropped; 9 bytes give 2 floats.
        var floatCount = bytes.Length / 4;
        var floatConvert = new float[floatCount];

        for (int i = 0, j = 0; i < floatCount; i++, j += 4)
            floatConvert[i] = BitConverter.ToSingle(bytes, j);

        return floatConvert;
    }

    /// <summary>
    /// Interprets and transfers the bytes to the floats.
    /// </summary>
    /// <param name="bytes">Value bytes read from SQLite BLOB column. Bytes are encoded in little-endian.</param>
    /// <param name="readPos">Position in <paramref name="bytes"/> array to continue reading from.</param>
    /// <param name="nextReadPos">Index in <paramref name="bytes"/> array to pass as <paramref name="readPos"/> when reading next.</param>
    /// <param name="floats">Destination to where floats are written to.</param>
    /// <param name="count">At most <paramref name="count"/> floats are written to <paramref name="floats"/> destination.</param>
    /// <returns>Number of floats successfully written.</returns>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static int ReadFloatsFromByteArray(byte[] bytes, int readPos, float[] floats, int count, out int nextReadPos)
    {
        int written = 0;
        // count could overflow read buff range therefore also we are checking 
        for (; readPos < bytes.Length && written < count; readPos += 4)
        {
            floats[written++] = BitConverter.ToSingle(bytes, readPos);
        }

        // Lets the caller read a long BLOB in chunks into a reused buffer.
        nextReadPos = readPos;
        return written;
    }
}

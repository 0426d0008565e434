using System;
using System.Globalization;
using System.Text;

namespace Selmetra.TORRAFEN.Common
{
    /// <summary>
    /// The parameters of an event or a frame, read by position in the type the reader expects.
    /// A null set of values reads as no parameters.
    /// </summary>
    public class Params
    {
        private readonly object[] values;

        public Params(object[] values)
        {
            this.values = values ?? new object[0];
        }

        public int Length => values.Length;

        public object GetObject(int index)
        {
            return values[index];
        }

        public int GetInt(int index)
        {
            return Convert.ToInt32(values[index], CultureInfo.InvariantCulture);
        }

        public bool GetBool(int index)
        {
            return Convert.ToBoolean(values[index], CultureInfo.InvariantCulture);
        }

        public string GetString(int index)
        {
            return values[index] is byte[] bytes
                ? Encoding.ASCII.GetString(bytes)
                : Convert.ToString(values[index], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A byte array as it is; any other value as the ASCII bytes of its text.
        /// </summary>
        public byte[] GetByteArray(int index)
        {
            return values[index] as byte[] ?? Encoding.ASCII.GetBytes(GetString(index));
        }
    }
}

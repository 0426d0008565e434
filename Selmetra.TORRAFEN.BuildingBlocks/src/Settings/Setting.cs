/*
 * Stores a setting as an id plus a string value. Numbers are turned into that string and parsed
 * back using the culture from CustomFormatProvider, so writing and reading share one culture.
 */
using Selmetra.TORRAFEN.BuildingBlocks.Customization;
using System;
using System.Globalization;
using Selmetra.TORRAFEN.BuildingBlocks.Assertion;
using Selmetra.TORRAFEN.BuildingBlocks.Exceptions;
using Selmetra.TORRAFEN.Common;

namespace Selmetra.TORRAFEN.BuildingBlocks.Settings
{
    [Serializable]
    public class Setting
    {
        /// <summary>
        /// Leaves SettingID and Value null. ToString then fails its assertion until a value is set.
        /// </summary>
        public Setting()
        {
        }

        public Setting(string settingID)
        {
            SettingID = settingID;
        }

        public Setting(string settingID, string value)
        {
            SettingID = settingID;
            Value = value;
        }

        public string SettingID { get; set; }
        public string Value { get; set; }

        public void SetValue(short value)
        {
            Value = value.ToString(CustomFormatProvider.CultureInfo);
        }

        public void SetValue(int value)
        {
            Value = value.ToString(CustomFormatProvider.CultureInfo);
        }

        public void SetValue(long value)
        {
            Value = value.ToString(CustomFormatProvider.CultureInfo);
        }

        public void SetValue(double value)
        {
            Value = value.ToString(CustomFormatProvider.CultureInfo);
        }

        /// <summary>
        /// A null string is stored as empty, so after this overload Value is never null.
        /// </summary>
        public void SetValue(string value)
        {
            if (value == null)
            {
                Value = "";
                return;
            }
            Value = value;
        }

        public short ToShort()
        {
            try
            {
                // Convert.ToInt16 returns 0 for a null Value instead of throwing. Text out of
                // range, such as "40000", overflows and is rethrown below.
                return Convert.ToInt16(Value, CustomFormatProvider.CultureInfo);
            }
            catch (Exception e)
            {
                // Any parse or overflow failure becomes an ErrorException, with the original
                // exception kept as the inner exception.
                throw new ErrorException("ToShort failed", e);
            }
        }

        public int ToInt()
        {
            try
            {
                return Convert.ToInt32(Value, CustomFormatProvider.CultureInfo);
            }
            catch (Exception e)
            {
                throw new ErrorException("ToInt failed", e);
            }
        }

        public long ToLong()
        {
            try
            {
                return Convert.ToInt64(Value, CustomFormatProvider.CultureInfo);
            }
            catch (Exception e)
            {
                throw new ErrorException("ToLong failed", e);
            }
        }

        public double ToDouble()
        {
            try
            {
                // Parses with the same culture SetValue(double) used, so the decimal separator it
                // wrote is the one expected here.
                return Convert.ToDouble(Value, CustomFormatProvider.CultureInfo);
            }
            catch (Exception e)
            {
                throw new ErrorException("ToDouble failed", e);
            }
        }

        public override string ToString()
        {
            // Asserts that Value is non-null rather than returning null.
            Assert.NotNull(Value);
            return Value;
        }

        public string ToString(CultureInfo cultureInfo)
        {
            Assert.NotNull(Value);
            // String.ToString with a provider returns the same string, so the culture argument
            // does not change the result.
            return Value.ToString(cultureInfo);
        }
    }
}

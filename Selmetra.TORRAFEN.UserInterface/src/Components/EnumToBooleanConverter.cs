using System;
using System.Globalization;
using System.Windows.Data;

namespace Selmetra.TORRAFEN.UserInterface.Components
{
    /// <summary>
    /// Lets radio buttons stand for the values of an enum property: a button is checked while the
    /// property holds the value named by the converter parameter, and checking it sets that value.
    /// </summary>
    public class EnumToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.ToString() == (string)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? Enum.Parse(targetType, (string)parameter) : Binding.DoNothing;
        }
    }
}

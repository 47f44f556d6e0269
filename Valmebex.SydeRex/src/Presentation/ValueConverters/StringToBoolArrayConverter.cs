/*
 * Passes the bound value through unchanged. On the way back, it turns a flag string into a
 * nullable bool array with one entry per character.
 */
using System.Collections.Generic;
using System.Windows.Data;

namespace Valmebex.SydeRex.Presentation.ValueConverters
{
    public class StringToBoolArrayConverter : IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter,
            System.Globalization.CultureInfo culture)
        {
            string arrToConvert = value as string;
            if (!string.IsNullOrEmpty(arrToConvert))
            {
                char[] carr = arrToConvert.ToCharArray(); // convert to char_arr to get values
                var listValue = new List<bool?>();
                // '0' becomes false, '1' becomes true and any other character null. So "10x" gives
                // false, true, null, and the array length always equals the string length.
                foreach (char c in carr)
                {
                    if (c == '0')
                    {
                        listValue.Add(false);
                    }
                    else if (c == '1')
                    {
                        listValue.Add(true);
                    }
                    else if (c != '1' || c != '0')
                    {
                        listValue.Add(null);
                    }
                }
                return listValue.ToArray();
            }

            // Null or empty text leaves the source unchanged.
            return Binding.DoNothing;
        }
    }
}

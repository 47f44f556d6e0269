/*
 * Maps a reading given as text to a brush by level: up to 40 steel blue, up to 50 forest green, up
 * to 60 orange, and red above that.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Valmebex.SydeRex.Presentation.ValueConverters
{
    public class ValueColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string sVal = value as string;
            if (sVal == null || sVal == "") return null;
            // Any text over three characters, such as "1000" or "-100", gets white before parsing
            // is tried, while shorter non-numbers such as "abc" get gray.
            if (sVal.Length > 3)
            {
                return Brushes.White;
            }
            int iVal;
            if (!int.TryParse(sVal, out iVal))
            {
                return Brushes.Gray;
            }

            if (iVal <= 40) return Brushes.SteelBlue;
            if (iVal <= 50) return Brushes.ForestGreen;
            if (iVal <= 60) return Brushes.Orange;
            return Brushes.Red;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

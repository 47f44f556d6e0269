/*
 * Looks up a binding value in a list of SelectorPair entries passed as the converter parameter and
 * returns the matching pair itself, not its Selection. Pairs are grouped by key, so a duplicate
 * key keeps its first pair. With MatchStringsAsRegex on, a string value is first tried against the
 * string keys used as regular expressions.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Windows.Data;

namespace Valmebex.SydeRex.Presentation.ValueConverters
{
    public class SimpleSelectorConverter : IValueConverter
    {
        public bool MatchStringsAsRegex { get; set; }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (parameter is IEnumerable<SelectorPair>)
            {
                var dictionairy = (parameter as IEnumerable<SelectorPair>).GroupBy(p=>p.Key).ToDictionary(p=>p.Key,p=>p.FirstOrDefault());
                if (MatchStringsAsRegex && value is string)
                {
                    var matching = dictionairy.Keys.OfType<string>().FirstOrDefault(p => MatchRegex( p, value as string)); //uses regex?s
                    if (matching != null)
                    {
                        return dictionairy[matching];
                    }
                }
                // A value with no equal key, or a null value, makes this dictionary lookup throw.
                return dictionairy[value];
           }
            // parameter does not match, do nothing
           return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public bool MatchRegex(string pattern, string value)
        {
            // The match is not anchored, so a pattern found anywhere in the value counts.
            Match match = Regex.Match(value, pattern);
            return match.Success;
        }
    }

    public class SelectorPair
    {
        public object Key { get; set; }
        public object Selection { get; set; }
    }
}

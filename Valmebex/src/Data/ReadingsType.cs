/*
 * Wraps ReadingsTypeEnum so it can be shown, parsed and compared using localised names from the
 * Language resources. Display goes through one private switch that maps each enum value to a
 * resource key. Parsing runs that same mapping in reverse by trying every enum value. Implicit
 * conversions let the wrapper and the raw enum be used interchangeably.
 */
using System;
using System.Text;
using System.Globalization;

namespace Valmebex.Data
{
    public class ReadingsType : IComparable
    {
        private ReadingsTypeEnum m_eReadingsType = ReadingsTypeEnum.Unknown;

        public ReadingsType(ReadingsTypeEnum value)
        {
            m_eReadingsType = value;
        }

        /// <summary>
        /// The parameterless form starts as Unknown.
        /// </summary>
        public ReadingsType() : this(ReadingsTypeEnum.Unknown) { }

        public ReadingsTypeEnum ReadingsTypeEnum
        {
            get { return m_eReadingsType; }
            set { m_eReadingsType = value; }
        }

        /// <summary>
        /// Uses the current UI culture, so the same value can print differently depending on the
        /// thread's settings.
        /// </summary>
        public override string ToString()
        {
            return ToString(CultureInfo.CurrentUICulture);
        }

        /// <summary>
        /// Accepts either another ReadingsType or a boxed ReadingsTypeEnum and orders them by the
        /// enum's underlying value. Anything else, including null, throws ArgumentException.
        /// </summary>
        public int CompareTo(object objValue)
        {
            //
            // If comparing with another ReadingsType variable
            //
            if (objValue is ReadingsType)
            {
                ReadingsType otherValue = (ReadingsType)objValue;
                return m_eReadingsType.CompareTo(otherValue.m_eReadingsType);
            }

            //
            // If comparing with an ReadingsTypeEnum variable
            //
            if (objValue is ReadingsTypeEnum)
            {
                ReadingsTypeEnum otherValue = (ReadingsTypeEnum)objValue;
                return m_eReadingsType.CompareTo(otherValue);
            }

            throw new ArgumentException("object is not a ReadingsType");
        }

        private static string ToString(ReadingsTypeEnum value, CultureInfo culture)
        {
            switch (value)
            {
                case ReadingsTypeEnum.Average:
                    return Language.ResourceManager.GetString("String_Average", culture);
                case ReadingsTypeEnum.Min:
                    return Language.ResourceManager.GetString("String_Min", culture);
                case ReadingsTypeEnum.Max:
                    return Language.ResourceManager.GetString("String_Max", culture);
                case ReadingsTypeEnum.PeriodTotal:
                    return Language.ResourceManager.GetString("String_PeriodTotal", culture);
                case ReadingsTypeEnum.CumulativeTotal:
                    return Language.ResourceManager.GetString("String_CumulativeTotal", culture);
                case ReadingsTypeEnum.Comparison:
                    return Language.ResourceManager.GetString("String_Comparison", culture);

                // Unknown and any value without its own case share the String_Unknown text.
                case ReadingsTypeEnum.Unknown:
                default:
                    return Language.ResourceManager.GetString("String_Unknown", culture);
            }
        }

        public string ToString(CultureInfo culture)
        {
            return ToString(m_eReadingsType, culture);
        }

        /// <summary>
        /// Tries enum values in the order Enum.GetValues returns them, checking the invariant text
        /// and then the current UI text for each. The first exact, case-sensitive match wins. With
        /// no match, result stays null and false is returned.
        /// </summary>
        public static bool TryParse(string text, out ReadingsType result)
        {
            result = null;

            foreach (ReadingsTypeEnum value in (ReadingsTypeEnum[])Enum.GetValues(typeof(ReadingsTypeEnum)))
            {
                if (text == ToString(value, CultureInfo.InvariantCulture) ||
                    text == ToString(value, CultureInfo.CurrentUICulture))
                {
                    result = new ReadingsType(value);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Uses the same lookup as TryParse but throws FormatException instead of returning false.
        /// </summary>
        public static ReadingsType Parse(string text)
        {
            ReadingsType result;
            if (!ReadingsType.TryParse(text, out result))
                throw new FormatException("Unrecognised readings type string.");

            return result;
        }

        /// <summary>
        /// Converting a null ReadingsType throws NullReferenceException, since the field is read
        /// directly.
        /// </summary>
        public static implicit operator ReadingsTypeEnum(ReadingsType value)
        {
            return value.m_eReadingsType;
        }

        public static implicit operator ReadingsType(ReadingsTypeEnum value)
        {
            return new ReadingsType(value);
        }
    }
}

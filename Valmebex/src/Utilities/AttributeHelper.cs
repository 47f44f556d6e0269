/*
 * Reads the first attribute of type T, inherited ones included, on an enum member, or null when
 * none is applied.
 */
using System;
using System.Linq;

namespace Valmebex.Utilities
{
    public class AttributeHelper
    {
        public static T GetEnumValueAttribute<T>(Enum enumValue) where T : Attribute
        {
            return enumValue.GetType().GetField(enumValue.ToString()).GetCustomAttributes(typeof(T), true).OfType<T>().FirstOrDefault();
        }
    }
}

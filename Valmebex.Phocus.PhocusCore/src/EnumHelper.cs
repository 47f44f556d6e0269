using System;
using System.Linq;

namespace Valmebex.Phocus.PhocusCore
{
    public static class EnumHelper
    {
        /// <summary>
        /// The member whose name starts with the text (case ignored), e.g. "G" or "GPSSet"; the default member if none.
        /// </summary>
        public static T FromString<T>(string text) where T : struct
        {
            text = (text ?? "").Trim();
            string name = text.Length == 0 ? null :
                Enum.GetNames(typeof(T)).FirstOrDefault(n => n.StartsWith(text, StringComparison.OrdinalIgnoreCase));
            return name == null ? default(T) : (T)Enum.Parse(typeof(T), name);
        }
    }
}

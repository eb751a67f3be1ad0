using System.Collections.Generic;
using System.Globalization;

namespace Jalterex.WPF.Base.Localization
{
    /// <summary>
    /// The texts of one language by key. The application fills Current, or replaces it when the
    /// language changes.
    /// </summary>
    public class LanguageDictionary : Dictionary<string, object>
    {
        public static LanguageDictionary Current { get; set; } = new LanguageDictionary();

        /// <summary>
        /// The entry for the key, with the arguments formatted into it when there are any; the
        /// fallback when the dictionary has no such key.
        /// </summary>
        public object Translate(string key, object[] arguments, object fallback)
        {
            object entry;
            if (!TryGetValue(key, out entry))
                return fallback;
            return arguments == null ? entry : string.Format(CultureInfo.CurrentCulture, entry.ToString(), arguments);
        }
    }
}

using System;
using System.ComponentModel;

namespace Jalterex.WPF.Base.Utils
{
    public class TypeChecker
    {
        /// <summary>
        /// Whether the type's converter turns the text into a value of that type.
        /// </summary>
        public bool CanConvert(string text, Type type)
        {
            return TypeDescriptor.GetConverter(type).IsValid(text);
        }
    }
}

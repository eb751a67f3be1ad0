/*
 * Passes text to Debug.WriteLine, whose calls compile in only when DEBUG is defined.
 */
using System.Diagnostics;

namespace Jalterex.WPF.Base.Extras
{
    public static class DebugOutput
    {
        public static void WriteLine(string message)
        {
            Debug.WriteLine(message);
        }
    }
}

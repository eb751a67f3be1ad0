// Stand-in: the code's hidden string table o.ay is not part of this source. This replacement
// returns each number as invariant text, so the suffix branches are reached by names ending in
// those numbers and the messages and the signature key text are the numbers themselves.
using System.Globalization;

namespace Jalterex.Firmware
{
    static class o
    {
        internal static string ay(int number)
        {
            return number.ToString(CultureInfo.InvariantCulture);
        }
    }
}

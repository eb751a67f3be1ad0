// Stand-in: the code's hidden key material i.ak is not part of this source. This replacement
// holds no product key: the key is empty.
namespace Jalterex.Firmware
{
    static class i
    {
        internal static byte[] ak = new byte[0];

        internal static int al;
    }
}

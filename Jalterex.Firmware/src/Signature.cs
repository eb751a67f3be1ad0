/*
 * Computes an HMAC-SHA256 over a byte range with a text key, and compares a signature with a
 * digest byte for byte.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Jalterex.Firmware
{
    /// <summary>
    /// Signs content with HMAC-SHA256 and checks a signature.
    /// </summary>
    static class Signature
    {
        internal static byte[] Sign(string key, ArraySegment<byte> content)
        {
            // The key text is UTF-8 encoded to form the HMAC key, and only the segment's range
            // from Offset for Count bytes is hashed.
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                return hmac.ComputeHash(content.Array, content.Offset, content.Count);
            }
        }

        internal static bool Verify(string key, byte[] signature, byte[] digest)
        {
            return signature.SequenceEqual(digest);
        }
    }
}

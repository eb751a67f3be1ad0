/*
 * Builds loader inputs byte by byte, and the test classes pull it in through using static. Text
 * makes zero-terminated UTF-8 lists. Frames concatenates frame records, which can serve either as
 * raw content or as the plaintext that Package encrypts and signs. Image lays out a 400-byte
 * header. BinaryWriter writes the integers little-endian.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Jalterex.Firmware;

namespace Jalterex.Tests.Firmware
{
    /// <summary>
    /// Builds firmware files in the layouts the loader reads.
    /// </summary>
    internal static class FirmwareFiles
    {
        /// <summary>
        /// Written as the first four bytes of each package; the loader's package path depends on
        /// finding it there.
        /// </summary>
        public const int PackageMarker = 1179929684;
        /// <summary>
        /// Tests pass ImageMarker + 1 to get a header the loader must reject.
        /// </summary>
        public const int ImageMarker = 21843277;

        /// <summary>The signature key text under the o.ay stand-in.</summary>
        private const string SignatureKey = "795694472";

        /// <summary>
        /// Each string becomes its UTF-8 bytes plus one zero byte. For example, Text("a", "ü")
        /// gives 61 00 C3 BC 00, five bytes, and an empty string adds a lone zero.
        /// </summary>
        public static byte[] Text(params string[] strings)
        {
            var stream = new MemoryStream();
            foreach (var text in strings)
            {
                var bytes = Encoding.UTF8.GetBytes(text);
                stream.Write(bytes, 0, bytes.Length);
                stream.WriteByte(0);
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Each record is the 16-byte Guid, a 4-byte kind, a 4-byte payload length, then the
        /// payload. Records are written back to back with no count or header, so a 2-byte blob
        /// takes 26 bytes.
        /// </summary>
        public static byte[] Frames(params (Guid Id, FrameKind Kind, byte[] Data)[] frames)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            foreach (var frame in frames)
            {
                writer.Write(frame.Id.ToByteArray());
                writer.Write((int)frame.Kind);
                writer.Write(frame.Data.Length);
                writer.Write(frame.Data);
            }
            return stream.ToArray();
        }

        /// <summary>
        /// Encrypts the content with the stand-in's empty key and signs it.
        /// </summary>
        public static byte[] Package(byte[] content, bool tamperSignature = false)
        {
            var salt = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
            var iv = new byte[] { 16, 15, 14, 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2, 1 };
            var key = Rfc2898DeriveBytes.Pbkdf2(new byte[0], salt, 1000, HashAlgorithmName.SHA1, 32);
            byte[] payload;
            using (var aes = Aes.Create())
            using (var encryptor = aes.CreateEncryptor(key, iv))
            {
                payload = encryptor.TransformFinalBlock(content, 0, content.Length);
            }
            var signature = HMACSHA256.HashData(Encoding.UTF8.GetBytes(SignatureKey), content);
            if (tamperSignature)
            {
                // XOR with 0xFF changes every bit of one byte, so the signature can never still
                // match.
                signature[0] ^= 0xFF;
            }

            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            writer.Write(PackageMarker);
            foreach (var part in new[] { salt, iv, payload, signature })
            {
                writer.Write(part.Length);
                writer.Write(part);
            }
            return stream.ToArray();
        }

        /// <summary>
        /// An image header: the marker, then device id text at 284 and version text at 292.
        /// </summary>
        public static byte[] Image(int marker, string deviceId, string version)
        {
            var image = new byte[400];
            BitConverter.GetBytes(marker).CopyTo(image, 0);
            Encoding.ASCII.GetBytes(deviceId).CopyTo(image, 284);
            Encoding.ASCII.GetBytes(version).CopyTo(image, 292);
            return image;
        }
    }
}

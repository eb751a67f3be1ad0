using System;
using System.IO;
using System.Security.Cryptography;
using Microsoft.FSharp.Collections;

namespace Jalterex.Firmware
{
    static partial class RawFrameReader
    {
        /// <summary>
        /// Reads every frame of the segment.
        /// </summary>
        internal static RawFrame[] ReadFrames(ArraySegment<byte> input)
        {
            MemoryStream stream = new MemoryStream(input.Array, input.Offset, input.Count);
            BinaryReader reader = new BinaryReader(stream);
            return SeqModule.ToArray(new FrameSequence(input, stream, reader, default(Guid), default(FrameKind), 0, default(ArraySegment<byte>), 0, null));
        }

        /// <summary>
        /// Splits a package into salt, iv, payload and signature. After the 4-byte marker each
        /// part is an Int32 length followed by its bytes.
        /// </summary>
        internal static Tuple<byte[], byte[], byte[], byte[]> SplitPackage(ArraySegment<byte> input)
        {
            BinaryReader reader = new BinaryReader(new MemoryStream(input.Array, input.Offset, input.Count));
            reader.ReadInt32();
            byte[] salt = reader.ReadBytes(reader.ReadInt32());
            byte[] iv = reader.ReadBytes(reader.ReadInt32());
            byte[] payload = reader.ReadBytes(reader.ReadInt32());
            byte[] signature = reader.ReadBytes(reader.ReadInt32());
            return Tuple.Create(salt, iv, payload, signature);
        }

        /// <summary>
        /// Derives a key of the given length with PBKDF2.
        /// </summary>
        internal static byte[] DeriveKey(byte[] key, byte[] salt, int iterations, int length)
        {
            using (Rfc2898DeriveBytes derive = new Rfc2898DeriveBytes(key, salt, iterations))
            {
                return derive.GetBytes(length);
            }
        }

        /// <summary>
        /// Decrypts with AES in CBC mode.
        /// </summary>
        internal static ArraySegment<byte> DecryptAes(byte[] key, byte[] iv, byte[] data)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor(key, iv))
            {
                return new ArraySegment<byte>(decryptor.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// The decrypted content is the frames as they are.
        /// </summary>
        internal static ArraySegment<byte> FrameData(ArraySegment<byte> content)
        {
            return content;
        }
    }

    static class LegacyFrameReader
    {
        /// <summary>
        /// The frame layout of a package's content, with no marker and no encryption.
        /// </summary>
        internal static Frame[] Decode(ArraySegment<byte> input)
        {
            return Array.ConvertAll(RawFrameReader.ReadFrames(input), FrameDecoder.Decode);
        }
    }
}

/*
 * Turns a firmware byte buffer into a FrameContainer, choosing how to read it from the file name.
 * Load tests the name's ending against a fixed series of suffixes in order, then takes one of four
 * routes: decode frames (legacy or package), read a version and device id from fixed header
 * offsets (image), or build a container with no frames. The package route picks raw or legacy
 * decoding from the first four bytes. The raw route splits the buffer, decrypts the payload and
 * checks a signature, then walks frame records with a sequence that reads from a stream shared by
 * its enumerators. VersionParser and DeviceIdParser each cut a zero-terminated ASCII field out of
 * the buffer and fall back to a default on any failure.
 */
namespace Jalterex.Firmware
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    using Microsoft.FSharp;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Core.CompilerServices;

    using Microsoft.FSharp.Collections;

    using Microsoft.FSharp.Control;

    #endregion
    [Serializable]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    [Sealed]
    [AbstractClass]
    public static class ContainerLoader
    {
        /// <summary>
        /// Public entry point that forwards to Load, so the name alone decides the format, and a
        /// null name throws.
        /// </summary>
        public static FrameContainer FromArray(string name, ArraySegment<byte> input)
        {
            return ContainerLoaderModule.Load(name, input);
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    static class ContainerLoaderModule
    {
        internal static FrameContainer LoadLegacy(ArraySegment<byte> input)
        {
            return FrameContainer.FromFrames(LegacyFrameReader.Decode(input));
        }

        internal static FrameContainer LoadRaw(ArraySegment<byte> input)
        {
            RawFrame[] frames = RawFrameReader.Read(input);
            // Seq.map is lazy, so each raw frame is decoded when FromFrames enumerates the result,
            // not here.
            return FrameContainer.FromFrames(SeqModule.Map<RawFrame, Frame>(new DecodeFunc(), frames));
        }

        internal static FrameContainer LoadPackage(ArraySegment<byte> input)
        {
            FSharpFunc<ArraySegment<byte>, FrameContainer> loader;
            // BitConverter reads four bytes at Offset in the machine's byte order, and throws if
            // fewer than four bytes follow Offset in the underlying array.
            int marker = BitConverter.ToInt32(input.Array, input.Offset);
            // Subtracting the constant and switching on zero is an equality test: only an exact
            // match takes the raw route, and every other value goes to legacy decoding.
            switch (marker - 1179929684)
            {
                case 0:
                    loader = new LoadRawFunc();
                    break;
                default:
                    loader = new LoadLegacyFunc();
                    break;
            }
            // Invokes whichever function object was chosen above, once, on the unchanged input.
            return loader.Invoke(input);
        }

        internal static FrameContainer CreateEmpty(ArraySegment<byte> input)
        {
            // Fallback container: default Version (0.0), no device id, the input bytes kept as
            // they are, an ordinal and a case-insensitive string set, a case-insensitive
            // dictionary, and no frames.
            return new FrameContainer(new Version(), null, null, input, new HashSet<string>(StringComparer.Ordinal), new HashSet<string>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase), SeqModule.Empty<Frame>());
        }

        internal static FrameContainer LoadImage(ArraySegment<byte> input)
        {
            // The same equality test against a different constant; without a match, the image is
            // given an empty container.
            switch (BitConverter.ToInt32(input.Array, input.Offset) - 21843277)
            {
                case 0:
                    // Both parsers catch their own exceptions, so a malformed header yields a 0.0
                    // version or a null id here instead of an exception.
                    return new FrameContainer(VersionParser.Parse(input), DeviceIdParser.Parse(input), null, input, new HashSet<string>(StringComparer.Ordinal), new HashSet<string>(StringComparer.OrdinalIgnoreCase), new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase), SeqModule.Empty<Frame>());
                default:
                    return CreateEmpty(input);
            }
        }

        [CompilationArgumentCounts(new int[] { 1, 1, })]
        internal static FrameContainer Load(string name, ArraySegment<byte> input)
        {
            // A null name skips every branch and reaches the throw at the end.
            if (name != null)
            {
                // Suffixes are checked in this order, ignoring case, and the first match wins; two
                // different suffixes both lead to legacy decoding.
                if (name.EndsWith(o.ay(795693415), StringComparison.OrdinalIgnoreCase))
                {
                    return LoadLegacy(input);
                }

                if (name.EndsWith(o.ay(795693332), StringComparison.OrdinalIgnoreCase))
                {
                    return LoadLegacy(input);
                }

                if (name.EndsWith(o.ay(795693313), StringComparison.OrdinalIgnoreCase))
                {
                    return LoadPackage(input);
                }

                if (name.EndsWith(o.ay(795693326), StringComparison.OrdinalIgnoreCase))
                {
                    return CreateEmpty(input);
                }

                if (name.EndsWith(o.ay(795693369), StringComparison.OrdinalIgnoreCase))
                {
                    return CreateEmpty(input);
                }

                if (name.EndsWith(o.ay(795693348), StringComparison.OrdinalIgnoreCase))
                {
                    return LoadImage(input);
                }

                // This test uses the name without its directory and extension, so a base name with
                // this ending loads as a package whatever its extension.
                if (Path.GetFileNameWithoutExtension(name).EndsWith(o.ay(795693359), StringComparison.OrdinalIgnoreCase))
                {
                    return LoadPackage(input);
                }
                // A name that matches nothing yields an empty container, not an error.
                return CreateEmpty(input);
            }
            throw new Exception(o.ay(795693528));
        }
        /// <summary>
        /// Function object wrapping LoadRaw, so LoadPackage can hold either loader in one variable
        /// and invoke it once.
        /// </summary>
        [Serializable]
        internal sealed class LoadRawFunc : FSharpFunc<ArraySegment<byte>, FrameContainer>
        {
            internal LoadRawFunc()
            {
            }

            public override FrameContainer Invoke(ArraySegment<byte> input)
            {
                return ContainerLoaderModule.LoadRaw(input);
            }
        }
        /// <summary>
        /// Function object wrapping LoadLegacy; it is the default choice in LoadPackage.
        /// </summary>
        [Serializable]
        internal sealed class LoadLegacyFunc : FSharpFunc<ArraySegment<byte>, FrameContainer>
        {
            internal LoadLegacyFunc()
            {
            }

            public override FrameContainer Invoke(ArraySegment<byte> input)
            {
                return ContainerLoaderModule.LoadLegacy(input);
            }
        }
        /// <summary>
        /// Mapping function that LoadRaw gives to Seq.map to turn each RawFrame into a Frame.
        /// </summary>
        [Serializable]
        internal sealed class DecodeFunc : FSharpFunc<RawFrame, Frame>
        {
            internal DecodeFunc()
            {
            }

            public override Frame Invoke(RawFrame frame)
            {
                return FrameDecoder.RawFrames.Decode(frame);
            }
        }
    }

    /// <summary>
    /// Reads an integer device id from ASCII text that starts 284 bytes into the segment and runs
    /// up to the first zero byte.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    static class DeviceIdParser
    {
        /// <summary>
        /// The slice is bound to the whole underlying array, so the indices passed to it are
        /// absolute array positions, not segment-relative ones.
        /// </summary>
        internal static FSharpFunc<Tuple<FSharpOption<int>, FSharpOption<int>>, string> CreateTextReader(byte[] array)
        {
            return new TextSlice(array);
        }

        internal static int? ParseText(string text)
        {
            // An empty or non-numeric slice fails TryParse and gives null; "42" gives 42.
            if (int.TryParse(text, out int value))
            {
                return value;
            }
            return null;
        }

        internal static int? Parse(ArraySegment<byte> input)
        {
            int? result;
            try
            {
                int end = input.Offset + input.Count;
                FSharpOption<int> start;
                // The segment must be longer than 284 bytes to have a start; otherwise start stays
                // None, the slice is empty, and the result is null.
                if (input.Count <= 284)
                {
                    start = null;
                }
                else
                {
                    // Absolute index: with Offset 10, the field starts at array index 294.
                    start = FSharpOption<int>.Some(input.Offset + 284);
                }

                FSharpOption<int> terminator = VersionParser.FindTerminator(input, end, start);

                // Example: bytes "42" then 0 at index 294 give terminator 296, slice "42" and id
                // 42.
                result = ParseText(CreateTextReader(input.Array).Invoke(new Tuple<FSharpOption<int>, FSharpOption<int>>(start, terminator)));
            }
            catch (Exception)
            {
                // Any exception, such as a bad range in the terminator search, is turned into a
                // null id.
                result = null;
            }
            return result;
        }
        /// <summary>
        /// Unlike VersionParser's slice, this one rejects fields longer than 8 bytes.
        /// </summary>
        [Serializable]
        internal sealed class TextSlice : FSharpFunc<Tuple<FSharpOption<int>, FSharpOption<int>>, string>
        {
            public byte[] array;

            internal TextSlice(byte[] source)
            {
                array = source;
            }

            public override string Invoke(Tuple<FSharpOption<int>, FSharpOption<int>> bounds)
            {
                FSharpOption<int> start = bounds.Item1;
                FSharpOption<int> end = bounds.Item2;
                if (start != null)
                {
                    if (end != null)
                    {
                        int endIndex = end.Value;
                        int startIndex = start.Value;
                        bool fits;
                        if (endIndex > startIndex)
                        {
                            // Example: start 294 and end 303 give 9 bytes, so the slice is empty
                            // and the id is null; end equal to start is also empty.
                            fits = endIndex - startIndex <= 8;
                        }
                        else
                        {
                            fits = false;
                        }

                        if (fits)
                        {
                            return Encoding.ASCII.GetString(array, startIndex, endIndex - startIndex);
                        }
                    }
                }
                return string.Empty;
            }
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    public static partial class FrameDecoder
    {
        /// <summary>
        /// Extension form of FrameDecoder.RawFrames.Decode, so a RawFrame can be decoded with
        /// frame.Decode().
        /// </summary>
        public static Frame Decode(this RawFrame frame)
        {
            return FrameDecoder.RawFrames.Decode(frame);
        }
    }

    [CompilationMapping(SourceConstructFlags.Module)]
    static partial class RawFrameReader
    {
        static RawFrameReader()
        {
            i.al = 0;
        }
        internal static byte[] GetKey()
        {
            // Decrypt passes these bytes as the first argument to DeriveKey.
            return i.ak;
        }

        [CompilationArgumentCounts(new int[] { 1, 1, 1, })]
        internal static ArraySegment<byte> Decrypt(byte[] salt, byte[] iv, byte[] data)
        {
            return DecryptAes(DeriveKey(GetKey(), salt, 1000, 32), iv, data);
        }

        internal static RawFrame[] Read(ArraySegment<byte> input)
        {
            // The tuple holds salt, iv, payload and signature in Item1 to Item4.
            Tuple<byte[], byte[], byte[], byte[]> parts = SplitPackage(input);
            byte[] signature = parts.Item4;
            byte[] salt = parts.Item1;
            byte[] iv = parts.Item2;
            byte[] payload = parts.Item3;
            // Decrypt derives the key from the key material and the per-file salt with 1000 rounds
            // into 32 bytes, and then uses it with the iv to decrypt the payload.
            ArraySegment<byte> content = FrameData(Decrypt(salt, iv, payload));
            // The decrypted frame data is signed, and the result is compared with the stored
            // signature through Verify; a failed check throws before any frame is read.
            if (!Signature.Verify(o.ay(795694472), signature, Signature.Sign(o.ay(795694472), content)))
            {
                throw new Exception(o.ay(795693545));
            }
            return ReadFrames(content);
        }
        /// <summary>
        /// Generated-sequence state machine over frame records. Each record is a 16-byte Guid, an
        /// Int32 kind, an Int32 length, then length data bytes. pc 0 means not started, 1 means a
        /// frame was just yielded, and 2 means finished.
        /// </summary>
        [Serializable]
        [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), SpecialName]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class FrameSequence : GeneratedSequenceBase<RawFrame>
        {
            public ArraySegment<byte> input;

            public MemoryStream stream;

            public BinaryReader reader;

            public Guid id;

            public FrameKind kind;

            public int length;

            public ArraySegment<byte> data;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int pc;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public RawFrame current;

            public FrameSequence(ArraySegment<byte> input, MemoryStream stream, BinaryReader reader, Guid id, FrameKind kind, int length, ArraySegment<byte> data, int pc, RawFrame current)
            {
                this.input = input;
                this.stream = stream;
                this.reader = reader;
                this.id = id;
                this.kind = kind;
                this.length = length;
                this.data = data;
                this.pc = pc;
                this.current = current;
            }

            public override int GenerateNext(ref IEnumerable<RawFrame> next)
            {
                switch (pc)
                {
                    // After a yield, the per-frame fields are reset before the next header is
                    // read.
                    case 1:
                        data = default(ArraySegment<byte>);
                        length = 0;
                        kind = default(FrameKind);
                        id = default(Guid);
                        break;

                    // A finished sequence keeps returning 0 with no current frame.
                    case 2:
                        current = null;
                        return 0;
                }
                // Ends when the stream is exhausted; a truncated header makes ReadInt32 throw
                // EndOfStreamException, or gives the Guid constructor fewer than 16 bytes, which
                // throws.
                if (stream.Position < stream.Length)
                {
                    id = new Guid(reader.ReadBytes(16));
                    kind = (FrameKind)reader.ReadInt32();
                    length = reader.ReadInt32();
                    // Adding stream.Position to input.Offset treats stream position 0 as the
                    // segment's first byte; e.g. Offset 100 and position 24 put the data at array
                    // index 100 + 24 = 124, and it is not copied.
                    data = new ArraySegment<byte>(input.Array, input.Offset + (int)stream.Position, length);
                    // Skips the payload so that the next call starts at the next record's header.
                    stream.Seek(length, SeekOrigin.Current);
                    pc = 1;
                    current = new RawFrame(id, kind, data);
                    return 1;
                }

                pc = 2;
                current = null;
                return 0;
            }

            /// <summary>
            /// Marks the sequence finished without touching the stream or reader; CheckClose
            /// returning false means no close step is requested.
            /// </summary>
            public override void Close()
            {
                pc = 2;
            }

            public override bool CheckClose
            {
                get
                {
                    return false;
                }
            }

            public override RawFrame LastGenerated
            {
                [DebuggerNonUserCode]
                get
                {
                    return current;
                }
            }

            [DebuggerNonUserCode]
            public override IEnumerator<RawFrame> GetFreshEnumerator()
            {
                // A fresh enumerator restarts at pc 0 but shares the same stream and reader, so it
                // continues from their current position.
                return new FrameSequence(input, stream, reader, default(Guid), default(FrameKind), 0, default(ArraySegment<byte>), 0, null);
            }
        }
    }

    /// <summary>
    /// Reads a Version from ASCII text that starts 292 bytes into the segment and runs up to the
    /// first zero byte.
    /// </summary>
    [CompilationMapping(SourceConstructFlags.Module)]
    static class VersionParser
    {
        internal static FSharpFunc<Tuple<FSharpOption<int>, FSharpOption<int>>, string> CreateTextReader(byte[] array)
        {
            return new TextSlice(array);
        }

        internal static FSharpOption<int> FindTerminator(ArraySegment<byte> input, int end, FSharpOption<int> start)
        {
            if (start != null)
            {
                int position = start.Value;
                // Searches the absolute range from position up to end; e.g. position 392, end 400
                // and a zero at 395 give Some 395. A negative count throws, which the callers
                // catch.
                int index = Array.IndexOf<byte>(input.Array, 0, position, end - position);
                if (index < 0)
                {
                    return null;
                }

                return FSharpOption<int>.Some(index);
            }
            return null;
        }

        internal static Version ParseText(string text)
        {
            if (Version.TryParse(text, out Version version))
            {
                // Text that parses but is all zeros, such as "0.0", falls through to the default;
                // a missing Build or Revision is -1 and never counts.
                if (version.Major > 0 || version.Minor > 0 || version.Build > 0 || version.Revision > 0)
                {
                    return version;
                }
            }
            // Unparsable text, including the empty string from a missing field, gives 0.0.
            return new Version();
        }

        internal static Version Parse(ArraySegment<byte> input)
        {
            Version result;
            try
            {
                int end = input.Offset + input.Count;
                FSharpOption<int> start;
                // Segments of 292 bytes or fewer have no version field and end up as 0.0.
                if (input.Count <= 292)
                {
                    start = null;
                }
                else
                {
                    start = FSharpOption<int>.Some(input.Offset + 292);
                }

                FSharpOption<int> terminator = FindTerminator(input, end, start);
                result = ParseText(CreateTextReader(input.Array).Invoke(new Tuple<FSharpOption<int>, FSharpOption<int>>(start, terminator)));
            }
            catch (Exception)
            {
                // Any exception while locating or decoding the field gives 0.0.
                result = new Version();
            }
            return result;
        }
        /// <summary>
        /// Unlike DeviceIdParser's slice, this one has no length cap: the whole field up to the
        /// terminator is returned.
        /// </summary>
        [Serializable]
        internal sealed class TextSlice : FSharpFunc<Tuple<FSharpOption<int>, FSharpOption<int>>, string>
        {
            public byte[] array;

            internal TextSlice(byte[] source)
            {
                array = source;
            }

            public override string Invoke(Tuple<FSharpOption<int>, FSharpOption<int>> bounds)
            {
                FSharpOption<int> start = bounds.Item1;
                FSharpOption<int> end = bounds.Item2;
                if (start != null)
                {
                    if (end != null)
                    {
                        int endIndex = end.Value;
                        int startIndex = start.Value;
                        return Encoding.ASCII.GetString(array, startIndex, endIndex - startIndex);
                    }
                }
                return string.Empty;
            }
        }
    }
}

/*
 * Tests RawFrame.Decode, which turns an id, a kind and a payload into a typed Frame. A payload
 * that fits its kind gives that kind's case. A payload that does not fit, or an unknown kind,
 * gives Frame.Unknown, which keeps the kind and the raw bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Jalterex.Firmware;
using Xunit;
using static Jalterex.Tests.Firmware.FirmwareFiles;

namespace Jalterex.Tests.Firmware
{
    public class FrameDecoderTests
    {
        private static readonly Guid Id = Guid.NewGuid();

        /// <summary>
        /// Wraps the payload in a full-array segment so each case gets exactly these bytes.
        /// </summary>
        private static Frame Decode(Guid id, FrameKind kind, byte[] payload) =>
            new RawFrame(id, kind, new ArraySegment<byte>(payload)).Decode();

        [Fact]
        public void Each_kind_decodes_to_its_typed_frame()
        {
            var version = (Frame.Version)Decode(FrameTypeIds.Version, FrameKind.Version, Encoding.ASCII.GetBytes("4.0.1"));
            // 4000000000 is above int.MaxValue, so it survives only if the four bytes are read as
            // unsigned.
            var number = (Frame.UInt32)Decode(Id, FrameKind.UInt32, BitConverter.GetBytes(4000000000u));
            var blob = (Frame.Blob)Decode(Id, FrameKind.Blob, new byte[] { 1, 2, 3 });
            // The repeated "a" must collapse to one set item, and the two UTF-8 bytes of "ü" must
            // decode back to one character.
            var set = (Frame.Set)Decode(Id, FrameKind.Set, Text("a", "ü", "a"));
            // Entries alternate key and value, so four strings give two pairs; the empty last
            // string becomes an empty value, not a missing entry.
            var map = (Frame.Map)Decode(Id, FrameKind.Map, Text("key", "value", "other", ""));

            Assert.Equal(new Version(4, 0, 1), version.Number);
            Assert.Equal(4000000000u, number.Value);
            Assert.Equal(Id, number.Id);
            Assert.Equal(new byte[] { 1, 2, 3 }, blob.Data.ToArray());
            Assert.Equal(new HashSet<string> { "a", "ü" }, set.Items);
            Assert.Equal(new Dictionary<string, string> { ["key"] = "value", ["other"] = "" }, map.Entries);
        }

        [Fact]
        public void Records_that_match_no_case_stay_unknown()
        {
            // Three bytes are too few for a 32-bit number.
            var shortNumber = Decode(Id, FrameKind.UInt32, new byte[] { 1, 2, 3 });
            // Unlike the decoded case at 286, this uses a random id and two-part text "1.0", and
            // it must stay unknown.
            var otherVersion = Decode(Id, FrameKind.Version, Encoding.ASCII.GetBytes("1.0"));
            // Kind 9 is cast into the enum without being one of its cases; the payload must come
            // back byte for byte.
            var unknownKind = (Frame.Unknown)Decode(Id, (FrameKind)9, new byte[] { 5 });

            Assert.Equal(FrameKind.UInt32, Assert.IsType<Frame.Unknown>(shortNumber).Kind);
            Assert.Equal(FrameKind.Version, Assert.IsType<Frame.Unknown>(otherVersion).Kind);
            Assert.Equal((FrameKind)9, unknownKind.Kind);
            Assert.Equal(new byte[] { 5 }, unknownKind.Payload.ToArray());
        }
    }
}

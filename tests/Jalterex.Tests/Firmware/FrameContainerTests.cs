/*
 * Checks how FrameContainer.FromFrames orders its frames, and that frames and containers compare
 * and hash by value. One shuffled array of one frame per header id, plus two frames under a random
 * id, drives both the ordering and the container equality cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalterex.Firmware;
using Xunit;

namespace Jalterex.Tests.Firmware
{
    public class FrameContainerTests
    {
        private static readonly Guid OtherId = Guid.NewGuid();

        /// <summary>
        /// The header frames are listed in reverse of the container's order, and the two random-id
        /// frames sit first and last, so both sorting and input-order keeping are exercised.
        /// </summary>
        private static readonly Frame[] Shuffled =
        {
            Frame.NewBlob(OtherId, new ArraySegment<byte>(new byte[] { 1 })),
            Frame.NewMap(FrameTypeIds.Properties, new Dictionary<string, string> { ["k"] = "v" }),
            Frame.NewSet(FrameTypeIds.FirmwareNames, new HashSet<string> { "fw" }),
            Frame.NewSet(FrameTypeIds.Devices, new HashSet<string> { "dev" }),
            Frame.NewBlob(FrameTypeIds.Image, new ArraySegment<byte>(new byte[] { 2 })),
            Frame.NewUInt32(FrameTypeIds.SpecId, 3),
            Frame.NewUInt32(FrameTypeIds.DeviceId, 2),
            Frame.NewVersion(new Version(1, 0)),
            Frame.NewUInt32(OtherId, 4),
        };

        [Fact]
        public void Frames_come_in_header_order_then_the_other_frames()
        {
            var frames = FrameContainer.FromFrames(Shuffled).Frames.ToList();

            // The header order is Version, DeviceId, SpecId, Image, Devices, FirmwareNames,
            // Properties (input indices 7 down to 1). The other frames follow in input order:
            // index 0, the blob, before index 8, the number.
            var expected = new[] { 7, 6, 5, 4, 3, 2, 1, 0, 8 }.Select(i => Shuffled[i]);
            Assert.Equal(expected, frames);
        }

        [Fact]
        public void Frames_are_equal_and_hash_alike_by_value()
        {
            var first = Frame.NewUInt32(OtherId, 5);
            var second = Frame.NewUInt32(OtherId, 5);

            Assert.Equal(first, second);
            Assert.Equal(first.GetHashCode(), second.GetHashCode());
            // Two separately built Version objects must compare equal, so equality goes by value
            // all the way down.
            Assert.Equal(Frame.NewVersion(new Version(2, 1)), Frame.NewVersion(new Version(2, 1)));
            Assert.NotEqual(first, Frame.NewUInt32(OtherId, 6));
            // Frames of different cases must differ even when built from similar numbers.
            Assert.NotEqual(Frame.NewVersion(new Version(5, 0)), first);
        }

        [Fact]
        public void Containers_are_equal_and_hash_alike_by_value()
        {
            var first = FrameContainer.FromFrames(Shuffled);
            // A list and an array with the same frames give equal containers, so the input
            // collection type plays no part.
            var second = FrameContainer.FromFrames(Shuffled.ToList());
            // Take(8) drops the last random-id number frame, which must be enough to make the
            // containers differ.
            var other = FrameContainer.FromFrames(Shuffled.Take(8));

            Assert.Equal(first, second);
            Assert.Equal(first.GetHashCode(), second.GetHashCode());
            Assert.NotEqual(first, other);
        }
    }
}

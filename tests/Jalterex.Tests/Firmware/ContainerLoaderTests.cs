/*
 * Tests how ContainerLoader.FromArray picks a reader from the file name alone. Legacy names parse
 * the bytes as raw frames. Package names decrypt a package built by FirmwareFiles.Package, and
 * fall back to the raw reader when the package marker is absent. Image names read a fixed-offset
 * header. Every other name gives an empty container that wraps the caller's array. Content and
 * AssertContent form the shared round trip: the same four frames go in, and the same values must
 * come out after any path that parses them.
 */
using System;
using System.Linq;
using System.Text;
using Jalterex.Firmware;
using Xunit;
using static Jalterex.Tests.Firmware.FirmwareFiles;

namespace Jalterex.Tests.Firmware
{
    public class ContainerLoaderTests
    {
        /// <summary>
        /// A new Guid each run, so it never equals a known frame type id and the loader keeps its
        /// frame as an other frame.
        /// </summary>
        private static readonly Guid OtherId = Guid.NewGuid();

        /// <summary>
        /// Four frames: version text "1.2.3", device id 7 as the four bytes BitConverter gives, a
        /// set of two zero-terminated names, and a two-byte blob under the random id.
        /// </summary>
        private static byte[] Content() => Frames(
            (FrameTypeIds.Version, FrameKind.Version, Encoding.ASCII.GetBytes("1.2.3")),
            (FrameTypeIds.DeviceId, FrameKind.UInt32, BitConverter.GetBytes(7u)),
            (FrameTypeIds.Devices, FrameKind.Set, Text("alpha", "beta")),
            (OtherId, FrameKind.Blob, new byte[] { 9, 8 }));

        private static void AssertContent(FrameContainer container)
        {
            Assert.Equal(new Version(1, 2, 3), container.Version);
            Assert.Equal(7, container.DeviceId);
            // The names are sorted before comparing, so the test does not depend on the order the
            // container's Devices collection yields them.
            Assert.Equal(new[] { "alpha", "beta" }, container.Devices.OrderBy(x => x));
            // The blob is expected last because frames with unknown ids are placed after all
            // header frames.
            Assert.Equal(new byte[] { 9, 8 }, ((Frame.Blob)container.Frames.Last()).Data.ToArray());
        }

        /// <summary>
        /// Assert.Same checks that the container keeps the caller's own array rather than a copy,
        /// and the count checks that it covers every byte. Version 0.0, no device id and no devices
        /// mark that nothing was parsed.
        /// </summary>
        private static void AssertEmpty(FrameContainer container, byte[] bytes)
        {
            Assert.Equal(new Version(), container.Version);
            Assert.Null(container.DeviceId);
            Assert.Same(bytes, container.Image.Array);
            Assert.Equal(bytes.Length, container.Image.Count);
            Assert.Empty(container.Devices);
        }

        [Theory]
        [InlineData("firmware.795693415")]
        [InlineData("firmware.795693332")]
        public void Legacy_names_read_the_frames_as_they_are(string name)
        {
            AssertContent(ContainerLoader.FromArray(name, new ArraySegment<byte>(Content())));
        }

        [Theory]
        [InlineData("firmware.795693313")]
        [InlineData("firmware795693359.bin")]
        public void Package_names_open_an_encrypted_package(string name)
        {
            AssertContent(ContainerLoader.FromArray(name, new ArraySegment<byte>(Package(Content()))));
        }

        [Fact]
        public void A_package_without_the_encrypted_marker_is_read_by_the_legacy_reader()
        {
            // A package name with plain frame bytes, with no package marker in front, must still
            // load through the raw frame reader.
            AssertContent(ContainerLoader.FromArray("firmware.795693313", new ArraySegment<byte>(Content())));
        }

        [Fact]
        public void A_package_whose_signature_does_not_match_throws()
        {
            // The signature's first byte is flipped, so the payload still decrypts while the
            // signature check fails.
            var bytes = Package(Content(), tamperSignature: true);

            // xUnit's Assert.Throws requires the exact type, so a derived exception such as
            // ArgumentException would fail this test.
            var error = Assert.Throws<Exception>(() => ContainerLoader.FromArray("firmware.795693313", new ArraySegment<byte>(bytes)));
            Assert.Equal("795693545", error.Message);
        }

        [Theory]
        [InlineData("firmware.795693326")]
        [InlineData("firmware.795693369")]
        [InlineData("firmware.bin")]
        public void Empty_and_unknown_names_give_an_empty_container_holding_the_bytes(string name)
        {
            var bytes = Content();

            // Even though the bytes hold valid frames, these names must not parse them.
            AssertEmpty(ContainerLoader.FromArray(name, new ArraySegment<byte>(bytes)), bytes);
        }

        [Fact]
        public void An_image_with_its_marker_gives_device_id_and_version()
        {
            var container = ContainerLoader.FromArray("firmware.795693348", new ArraySegment<byte>(Image(ImageMarker, "1234", "2.5.1")));

            Assert.Equal(1234, container.DeviceId);
            Assert.Equal(new Version(2, 5, 1), container.Version);
            Assert.Null(container.SpecId);
            // The container's image spans the whole 400-byte buffer, not only the header fields.
            Assert.Equal(400, container.Image.Count);
        }

        [Fact]
        public void An_image_device_id_longer_than_8_characters_is_no_device_id()
        {
            // Nine characters at 284 reach offset 292, where the version text written afterwards
            // overwrites the ninth; the loader must report no device id here.
            var container = ContainerLoader.FromArray("firmware.795693348", new ArraySegment<byte>(Image(ImageMarker, "123456789", "2.5.1")));

            Assert.Null(container.DeviceId);
        }

        [Fact]
        public void An_image_without_its_marker_gives_an_empty_container_holding_the_bytes()
        {
            // Adding one to the marker gives a header the loader does not recognise, so the result
            // is the empty container wrapping the same array.
            var bytes = Image(ImageMarker + 1, "1234", "2.5.1");

            AssertEmpty(ContainerLoader.FromArray("firmware.795693348", new ArraySegment<byte>(bytes)), bytes);
        }

        [Fact]
        public void A_null_name_throws()
        {
            // A null name is rejected with an exception of exactly type Exception carrying this
            // message, rather than falling into the empty-container case.
            var error = Assert.Throws<Exception>(() => ContainerLoader.FromArray(null, new ArraySegment<byte>(Content())));
            Assert.Equal("795693528", error.Message);
        }
    }
}

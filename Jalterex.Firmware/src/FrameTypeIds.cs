using System;
using Internal;

namespace Jalterex.Firmware
{
    /// <summary>
    /// The type ids of the header frames, as FrameHelpers reads them from the string table.
    /// </summary>
    public static class FrameTypeIds
    {
        public static readonly Guid Version = FrameHelpers.VersionFrameId;

        public static readonly Guid DeviceId = FrameHelpers.UInt32FrameId;

        public static readonly Guid SpecId = FrameHelpers.AdditionalFrameId;

        public static readonly Guid Image = FrameHelpers.BlobFrameId;

        public static readonly Guid Devices = FrameHelpers.SetFrameId;

        public static readonly Guid FirmwareNames = FrameHelpers.UnknownFrameId;

        public static readonly Guid Properties = FrameHelpers.MapFrameId;
    }
}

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

        public static readonly Guid DeviceId = FrameHelpers.DeviceIdFrameId;

        public static readonly Guid SpecId = FrameHelpers.SpecIdFrameId;

        public static readonly Guid Image = FrameHelpers.ImageFrameId;

        public static readonly Guid Devices = FrameHelpers.DevicesFrameId;

        public static readonly Guid FirmwareNames = FrameHelpers.FirmwareNamesFrameId;

        public static readonly Guid Properties = FrameHelpers.PropertiesFrameId;
    }
}

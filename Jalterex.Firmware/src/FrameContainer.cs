using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Jalterex.Firmware.Internal;

namespace Jalterex.Firmware
{
    /// <summary>
    /// The content of a firmware file: the header values (version 풚, device id q, spec id 푐,
    /// image r, devices s, firmware names t, properties u) and all its frames v.
    /// </summary>
    [Serializable]
    public sealed class FrameContainer
    {
        public readonly Version 풚;
        public readonly int? q;
        public readonly int? 푐;
        public readonly ArraySegment<byte> r;
        public readonly ISet<string> s;
        public readonly ISet<string> t;
        public readonly IDictionary<string, string> u;
        public readonly IEnumerable<Frame> v;

        public FrameContainer(Version 풚, int? q, int? 푐, ArraySegment<byte> r, ISet<string> s, ISet<string> t, IDictionary<string, string> u, IEnumerable<Frame> v)
        {
            this.풚 = 풚;
            this.q = q;
            this.푐 = 푐;
            this.r = r;
            this.s = s;
            this.t = t;
            this.u = u;
            this.v = v;
        }

        /// <summary>
        /// Header frames, picked by their type ids, fill the header values; v keeps every frame.
        /// A header that no frame gives stays empty.
        /// </summary>
        public static FrameContainer FromFrames(IEnumerable<Frame> frames)
        {
            Frame[] all = SeqModule.ToArray(frames);
            Version version = null;
            int? deviceId = null;
            int? specId = null;
            ArraySegment<byte> image = default(ArraySegment<byte>);
            ISet<string> devices = null;
            ISet<string> firmwareNames = null;
            IDictionary<string, string> properties = null;
            foreach (Frame frame in all)
            {
                switch (frame)
                {
                    case Frame.Version versionFrame:
                        version = versionFrame.Number;
                        break;
                    case Frame.UInt32 number when number.Id == FrameTypeIds.DeviceId:
                        deviceId = (int)number.Value;
                        break;
                    case Frame.UInt32 number when number.Id == FrameTypeIds.SpecId:
                        specId = (int)number.Value;
                        break;
                    case Frame.Blob blob when blob.Id == FrameTypeIds.Image:
                        image = blob.Data;
                        break;
                    case Frame.Set set when set.Id == FrameTypeIds.Devices:
                        devices = set.Items;
                        break;
                    case Frame.Set set when set.Id == FrameTypeIds.FirmareNames:
                        firmwareNames = set.Items;
                        break;
                    case Frame.Map map when map.Id == FrameTypeIds.Properties:
                        properties = map.Entries;
                        break;
                }
            }
            return new FrameContainer(version, deviceId, specId, image, devices, firmwareNames, properties, all);
        }

        /// <summary>
        /// The header frames in their fixed order, then the other frames of v.
        /// </summary>
        public IEnumerable<Frame> Frames
        {
            get { return new FrameContainerOps.FrameSequence(this, FrameContainerOps.NotHeaderFrame.Instance, 0, null); }
        }

        public override bool Equals(object obj)
        {
            return obj is FrameContainer other && FrameContainerOps.AreEqual(this, other, LanguagePrimitives.GenericEqualityERComparer, null);
        }

        public override int GetHashCode()
        {
            return FrameContainerOps.Hash(LanguagePrimitives.GenericEqualityComparer, this, null);
        }
    }
}

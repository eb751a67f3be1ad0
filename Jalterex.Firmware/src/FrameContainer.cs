/*
 * Gathers a firmware file's frames into one object that lifts the header values out of matching
 * frames, while the full list stays in AllFrames. FromFrames turns a frame sequence into a
 * container, and Frames turns it back into a sequence with the header frames first. Equality and
 * hashing go to FrameContainerOps.
 */
using System;
using System.Collections.Generic;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Jalterex.Firmware.Internal;

namespace Jalterex.Firmware
{
    /// <summary>
    /// The content of a firmware file: the header values (version, device id, spec id, image,
    /// devices, firmware names, properties) and all its frames.
    /// </summary>
    [Serializable]
    public sealed class FrameContainer
    {
        public readonly Version Version;
        public readonly int? DeviceId;
        public readonly int? SpecId;
        public readonly ArraySegment<byte> Image;
        public readonly ISet<string> Devices;
        public readonly ISet<string> FirmwareNames;
        public readonly IDictionary<string, string> Properties;
        public readonly IEnumerable<Frame> AllFrames;

        public FrameContainer(Version version, int? deviceId, int? specId, ArraySegment<byte> image, ISet<string> devices, ISet<string> firmwareNames, IDictionary<string, string> properties, IEnumerable<Frame> allFrames)
        {
            // Each argument is stored as given, without copying, so later changes to the passed
            // sets, map or image array show in the container.
            Version = version;
            DeviceId = deviceId;
            SpecId = specId;
            Image = image;
            Devices = devices;
            FirmwareNames = firmwareNames;
            Properties = properties;
            AllFrames = allFrames;
        }

        /// <summary>
        /// Header frames, picked by their type ids, fill the header values; AllFrames keeps every
        /// frame. A header that no frame gives stays empty.
        /// </summary>
        public static FrameContainer FromFrames(IEnumerable<Frame> frames)
        {
            // The sequence is materialised once, so it is enumerated a single time, and the same
            // array feeds the loop and becomes AllFrames.
            Frame[] all = SeqModule.ToArray(frames);
            Version version = null;
            int? deviceId = null;
            int? specId = null;
            ArraySegment<byte> image = default(ArraySegment<byte>);
            ISet<string> devices = null;
            ISet<string> firmwareNames = null;
            IDictionary<string, string> properties = null;
            // A later frame of a case overwrites an earlier one: with two device id frames, the
            // second one's value is kept.
            foreach (Frame frame in all)
            {
                switch (frame)
                {
                    // Any Version frame sets the version, because Version frames carry no type id
                    // to check.
                    case Frame.Version versionFrame:
                        version = versionFrame.Number;
                        break;
                    case Frame.UInt32 number when number.Id == FrameTypeIds.DeviceId:
                        // In the default unchecked context, values above Int32.MaxValue wrap
                        // around: 4294967295 becomes -1.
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
                    case Frame.Set set when set.Id == FrameTypeIds.FirmwareNames:
                        firmwareNames = set.Items;
                        break;
                    case Frame.Map map when map.Id == FrameTypeIds.Properties:
                        properties = map.Entries;
                        break;
                }
            }
            // Frames that match no case, such as Unknown frames or UInt32 frames with other ids,
            // appear only in AllFrames.
            return new FrameContainer(version, deviceId, specId, image, devices, firmwareNames, properties, all);
        }

        /// <summary>
        /// The header frames in their fixed order, then the other frames of AllFrames.
        /// </summary>
        public IEnumerable<Frame> Frames
        {
            get { return new FrameContainerOps.FrameSequence(this, FrameContainerOps.NotHeaderFrame.Instance, 0, null); }
        }

        public override bool Equals(object obj)
        {
            // Only another FrameContainer can be equal, and the comparison uses F#'s
            // equivalence-relation comparer.
            return obj is FrameContainer other && FrameContainerOps.AreEqual(this, other, LanguagePrimitives.GenericEqualityERComparer, null);
        }

        public override int GetHashCode()
        {
            return FrameContainerOps.Hash(LanguagePrimitives.GenericEqualityComparer, this, null);
        }
    }
}

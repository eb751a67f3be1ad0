/*
 * Builds field-by-field hashing and equality for a frame container, picks out the frame kinds that
 * come from its fixed fields, and turns the container into a lazy sequence of frames. Hash and
 * AreEqual walk the same eight fields in opposite orders, and both pass each field to the supplied
 * comparer. IsHeaderFrame matches a frame by tag and id against the ids that FrameSequence uses
 * for the fixed fields. NotHeaderFrame is IsHeaderFrame negated and packaged as an F# function,
 * which is the type FrameSequence takes as its filter. FrameSequence emits the version, then each
 * optional field that is present, then the frames of AllFrames that pass the filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Core.CompilerServices;

namespace Jalterex.Firmware.Internal
{
    internal static class FrameContainerOps
    {
        /// <summary>
        /// The unit argument is never read, so the result depends only on the comparer and the
        /// eight fields. Each collection field is hashed by the comparer, so two containers hash
        /// alike only when the comparer hashes their collections alike.
        /// </summary>
        internal static int Hash(IEqualityComparer comparer, Jalterex.Firmware.FrameContainer container, Unit unit)
        {
            int hash = 0;
            // Each step folds the next field in as constant + fieldHash + (hash << 6) + (hash >>
            // 2), from AllFrames back to Version. The arithmetic wraps on overflow. Starting from 0,
            // an AllFrames hash of 5 gives -1640531527 + 5 + 0 = -1640531522. Any field used by
            // AreEqual must also be folded in here, so that equal containers hash alike.
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IEnumerable<Jalterex.Firmware.Frame>>(comparer, container.AllFrames) + (((hash << 6) + (hash >> 2))));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<IDictionary<string, string>>(comparer, container.Properties) + (((hash << 6) + (hash >> 2))));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ISet<string>>(comparer, container.FirmwareNames) + (((hash << 6) + (hash >> 2))));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ISet<string>>(comparer, container.Devices) + (((hash << 6) + (hash >> 2))));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<ArraySegment<byte>>(comparer, container.Image) + (((hash << 6) + (hash >> 2))));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int?>(comparer, container.SpecId) + (((hash << 6) + (hash >> 2))));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<int?>(comparer, container.DeviceId) + (((hash << 6) + (hash >> 2))));
            hash = -1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic<Version>(comparer, container.Version) + (((hash << 6) + (hash >> 2))));
            return hash;
        }

        /// <summary>
        /// Compares Version, DeviceId, SpecId, Image, Devices, FirmwareNames, Properties and then
        /// AllFrames, and returns false at the first field that differs. Every field goes through
        /// the given comparer, so sets, the map and the frame sequence are compared in whatever way
        /// that comparer defines.
        /// </summary>
        internal static bool AreEqual(Jalterex.Firmware.FrameContainer left, Jalterex.Firmware.FrameContainer right, IEqualityComparer comparer, Unit unit)
        {
            // The version and id checks come before the sets, the map and the frame sequence, so a
            // mismatch there returns false before any collection is compared.
            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<Version>(comparer, left.Version, right.Version))
                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int?>(comparer, left.DeviceId, right.DeviceId))
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<int?>(comparer, left.SpecId, right.SpecId))
                        if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ArraySegment<byte>>(comparer, left.Image, right.Image))
                            if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ISet<string>>(comparer, left.Devices, right.Devices))
                                if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<ISet<string>>(comparer, left.FirmwareNames, right.FirmwareNames))
                                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IDictionary<string, string>>(comparer, left.Properties, right.Properties))
                                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic<IEnumerable<Jalterex.Firmware.Frame>>(comparer, left.AllFrames, right.AllFrames);
                                    else
                                        return false;
                                else
                                    return false;
                            else
                                return false;
                        else
                            return false;
                    else
                        return false;
                else
                    return false;
            else
                return false;
        }

        /// <summary>
        /// Recognises the frames whose ids match those FrameSequence assigns to DeviceId, SpecId,
        /// Image, Devices, FirmwareNames and Properties, plus every tag 1 frame. For example, a Set
        /// frame with the Devices id gives true, and a Set frame with any other id gives false.
        /// </summary>
        internal static bool IsHeaderFrame(Jalterex.Firmware.Frame frame)
        {
            // The casts below assume that tag 2 is a UInt32 frame, 3 a Blob, 4 a Set and 5 a Map.
            // A frame whose tag does not match its case type would make its cast throw.
            switch (frame.Tag)
            {
                // A tag 1 frame is accepted without looking at its content.
                case 1:
                    return true;
                case 2:
                    Jalterex.Firmware.Frame.UInt32 uintFrame = (Jalterex.Firmware.Frame.UInt32)frame;
                    Guid typeId = uintFrame.Id;
                    if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Guid>(typeId, Jalterex.Firmware.FrameTypeIds.DeviceId) || LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Guid>(typeId, Jalterex.Firmware.FrameTypeIds.SpecId))
                    {
                        return true;
                    }
                    // A UInt32 frame with any other id leaves the switch and reaches the final
                    // false.
                    break;
                case 3:
                    Jalterex.Firmware.Frame.Blob blobFrame = (Jalterex.Firmware.Frame.Blob)frame;
                    return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Guid>(blobFrame.Id, Jalterex.Firmware.FrameTypeIds.Image);
                case 4:
                    Jalterex.Firmware.Frame.Set setFrame = (Jalterex.Firmware.Frame.Set)frame;
                    typeId = setFrame.Id;
                    // A Set frame matches on either of two ids, Devices or FirmwareNames.
                    if (LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Guid>(typeId, Jalterex.Firmware.FrameTypeIds.Devices))
                        return true;
                    else
                        return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Guid>(typeId, Jalterex.Firmware.FrameTypeIds.FirmwareNames);
                case 5:
                    Jalterex.Firmware.Frame.Map mapFrame = (Jalterex.Firmware.Frame.Map)frame;
                    return LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Guid>(mapFrame.Id, Jalterex.Firmware.FrameTypeIds.Properties);
            }

            // Reached by tags other than 1 to 5 and by UInt32 frames with an unmatched id.
            return false;
        }

        /// <summary>
        /// Lets IsHeaderFrame be passed where an F# function value is needed, such as the filter of
        /// FrameSequence, which then keeps only the frames of AllFrames that IsHeaderFrame rejects.
        /// </summary>
        [Serializable]
        internal sealed class NotHeaderFrame : FSharpFunc<Jalterex.Firmware.Frame, bool>
        {
            [DebuggerNonUserCode]
            internal NotHeaderFrame()
            {
            }

            public override bool Invoke(Jalterex.Firmware.Frame frame)
            {
                return !FrameContainerOps.IsHeaderFrame(frame);
            }

            /// <summary>
            /// The class has no fields, so one shared instance can serve every caller.
            /// </summary>
            internal static readonly NotHeaderFrame Instance = new NotHeaderFrame();
        }

        /// <summary>
        /// The state field records how far emission has got: 1 or 2 after the version, 3 to 8 after
        /// each optional field, 9 after handing over to AllFrames and 10 when finished. Each call
        /// tests the slots above the current state in order, so an absent field is passed over by
        /// the following test.
        /// </summary>
        [Serializable]
        [CompilationMapping(SourceConstructFlags.Closure)]
        internal sealed class FrameSequence : GeneratedSequenceBase<Jalterex.Firmware.Frame>
        {
            /// <summary>
            /// The container's fields are read on each GenerateNext call, not when the sequence is
            /// built.
            /// </summary>
            public Jalterex.Firmware.FrameContainer container;
            /// <summary>
            /// Applied lazily to AllFrames through SeqModule.Filter.
            /// </summary>
            public FSharpFunc<Jalterex.Firmware.Frame, bool> filter;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int state;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public Jalterex.Firmware.Frame current;

            public FrameSequence(Jalterex.Firmware.FrameContainer container, FSharpFunc<Jalterex.Firmware.Frame, bool> filter, int state, Jalterex.Firmware.Frame current)
            {
                this.container = container;
                this.filter = filter;
                this.state = state;
                this.current = current;
            }

            /// <summary>
            /// Returns 1 when current holds a frame to yield, 2 when next has been set to a
            /// sequence that takes over, and 0 when nothing is left. Trace: with Version 1.2,
            /// DeviceId 7, no SpecId, a default Image, Devices {"a"}, null FirmwareNames and
            /// Properties, and a non-null AllFrames, the calls yield the version (state 1), the
            /// DeviceId frame (3) and the Devices set (6), then hand over to AllFrames (9).
            /// </summary>
            public override int GenerateNext(ref IEnumerable<Jalterex.Firmware.Frame> next)
            {
                if (state == 0)
                {
                    // A version frame is always emitted. A null Version yields version 0.0 instead.
                    if (!LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<Version>(container.Version, null))
                    {
                        state = 1;
                        current = Jalterex.Firmware.Frame.NewVersion(container.Version);
                        return 1;
                    }
                    else
                    {
                        // State 2 instead of 1 marks the substitute version. Both are below 3, so
                        // the steps that follow run the same way.
                        state = 2;
                        current = Jalterex.Firmware.Frame.NewVersion(new Version(0, 0));
                        return 1;
                    }
                }

                // The state < 3 test lets this step run after state 1 or 2 but not again once
                // DeviceId has been emitted.
                if (state < 3 && container.DeviceId.HasValue)
                {
                    state = 3;
                    // The int is cast unchecked to uint, so a negative DeviceId wraps. For example,
                    // -1 becomes 4294967295. The same applies to SpecId below.
                    current = Jalterex.Firmware.Frame.NewUInt32(Jalterex.Firmware.FrameTypeIds.DeviceId, (uint)container.DeviceId.GetValueOrDefault());
                    return 1;
                }

                if (state < 4 && container.SpecId.HasValue)
                {
                    state = 4;
                    current = Jalterex.Firmware.Frame.NewUInt32(Jalterex.Firmware.FrameTypeIds.SpecId, (uint)container.SpecId.GetValueOrDefault());
                    return 1;
                }

                // A default ArraySegment has a null Array and counts as having no image. A segment
                // over a real array with a Count of zero is still emitted.
                if (state < 5 && !LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<byte[]>(container.Image.Array, null))
                {
                    state = 5;
                    current = Jalterex.Firmware.Frame.NewBlob(Jalterex.Firmware.FrameTypeIds.Image, container.Image);
                    return 1;
                }

                // A set that is null or empty is skipped, and no frame is produced for it. The
                // same applies to FirmwareNames and Properties below.
                if (state < 6 && !LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<ISet<string>>(container.Devices, null) && container.Devices.Count > 0)
                {
                    state = 6;
                    current = Jalterex.Firmware.Frame.NewSet(Jalterex.Firmware.FrameTypeIds.Devices, container.Devices);
                    return 1;
                }

                if (state < 7 && !LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<ISet<string>>(container.FirmwareNames, null) && container.FirmwareNames.Count > 0)
                {
                    state = 7;
                    current = Jalterex.Firmware.Frame.NewSet(Jalterex.Firmware.FrameTypeIds.FirmwareNames, container.FirmwareNames);
                    return 1;
                }

                if (state < 8 && !LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<IDictionary<string, string>>(container.Properties, null) && container.Properties.Count > 0)
                {
                    state = 8;
                    current = Jalterex.Firmware.Frame.NewMap(Jalterex.Firmware.FrameTypeIds.Properties, container.Properties);
                    return 1;
                }

                // The frames in AllFrames are emitted after all the fixed frames, and only those
                // that filter accepts. A null AllFrames emits nothing more.
                if (state < 9 && !LanguagePrimitives.HashCompare.GenericEqualityIntrinsic<IEnumerable<Jalterex.Firmware.Frame>>(container.AllFrames, null))
                {
                    state = 9;
                    // The filter runs only while the caller enumerates, over AllFrames as it
                    // stands at that point.
                    next = SeqModule.Filter(filter, container.AllFrames);
                    return 2;
                }

                // State 10 makes any later call fall through every test and return 0 again.
                state = 10;
                current = null;
                return 0;
            }

            public override void Close()
            {
                // After Close, the next GenerateNext finds no step open and returns 0, which ends
                // the sequence.
                state = 10;
            }

            public override bool CheckClose
            {
                // Returning false tells the sequence base that Close need not be called when
                // enumeration stops early.
                get { return false; }
            }

            [DebuggerNonUserCode]
            public override Jalterex.Firmware.Frame LastGenerated
            {
                get { return current; }
            }

            [DebuggerNonUserCode]
            public override IEnumerator<Jalterex.Firmware.Frame> GetFreshEnumerator()
            {
                // Every enumeration gets a new object starting at state 0 with the same container
                // and filter. The sequence can therefore be enumerated more than once, and each
                // pass re-reads the fields.
                return new FrameSequence(container, filter, 0, null);
            }
        }
    }
}

/*
 * Models a decoded firmware frame as a closed set of cases. The abstract Frame holds the tag, and
 * six sealed nested classes carry each case's fields, with tags 0 to 5 running from Unknown to
 * Map. Code outside the assembly creates frames only through the New factories, because the case
 * constructors are internal. Equality and hashing go to FrameHelpers, and the Tag check runs
 * first, so frames of different cases are never compared field by field.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.FSharp.Core;
using Internal;

namespace Jalterex.Firmware
{
    /// <summary>
    /// A typed frame: one case per tag, with Unknown as tag 0. Equality and hashing go through
    /// FrameHelpers, which needs both tags equal before it compares fields.
    /// </summary>
    [Serializable]
    public abstract class Frame : IEquatable<Frame>, IStructuralEquatable
    {
        /// <summary>
        /// Because this constructor is private, only the nested case classes can derive from Frame,
        /// so the six cases shown are the whole set.
        /// </summary>
        private Frame(int tag)
        {
            Tag = tag;
        }

        /// <summary>
        /// Each case's constructor fixes this value: Unknown 0, Version 1, UInt32 2, Blob 3, Set 4,
        /// Map 5.
        /// </summary>
        public int Tag { get; }

        /// <summary>
        /// The payload segment still points into the caller's array, so later writes to that array
        /// show through the frame.
        /// </summary>
        public static Frame NewUnknown(Guid id, FrameKind kind, ArraySegment<byte> payload)
        {
            return new Unknown(id, kind, payload);
        }

        public static Frame NewVersion(System.Version number)
        {
            return new Version(number);
        }

        public static Frame NewUInt32(Guid id, uint value)
        {
            return new UInt32(id, value);
        }

        public static Frame NewBlob(Guid id, ArraySegment<byte> data)
        {
            return new Blob(id, data);
        }

        public static Frame NewSet(Guid id, ISet<string> items)
        {
            return new Set(id, items);
        }

        public static Frame NewMap(Guid id, IDictionary<string, string> entries)
        {
            return new Map(id, entries);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Frame);
        }

        public bool Equals(Frame other)
        {
            // A null, or a frame of another case, is unequal without calling FrameHelpers; only
            // pairs with the same tag reach the field comparison.
            return other != null && Tag == other.Tag && FrameHelpers.FramesEqual(this, other, null);
        }

        public bool Equals(object other, IEqualityComparer comparer)
        {
            return other is Frame frame && Tag == frame.Tag && FrameHelpers.FramesEqual(this, frame, comparer, null);
        }

        public override int GetHashCode()
        {
            // Hashes with F#'s generic equality comparer, so the result matches
            // GetHashCode(IEqualityComparer) called with that comparer.
            return GetHashCode(LanguagePrimitives.GenericEqualityComparer);
        }

        public int GetHashCode(IEqualityComparer comparer)
        {
            return FrameHelpers.GetFrameHashCode(comparer, this, null);
        }

        [Serializable]
        public sealed class Unknown : Frame
        {
            internal Unknown(Guid id, FrameKind kind, ArraySegment<byte> payload)
                : base(0)
            {
                Id = id;
                Kind = kind;
                Payload = payload;
            }

            public Guid Id { get; }

            public FrameKind Kind { get; }

            public ArraySegment<byte> Payload { get; }
        }

        [Serializable]
        public sealed class Version : Frame
        {
            internal Version(System.Version number)
                : base(1)
            {
                Number = number;
            }

            /// <summary>
            /// The type is written in full because the nested class Version hides System.Version
            /// inside Frame.
            /// </summary>
            public System.Version Number { get; }
        }

        [Serializable]
        public sealed class UInt32 : Frame
        {
            internal UInt32(Guid id, uint value)
                : base(2)
            {
                Id = id;
                Value = value;
            }

            public Guid Id { get; }

            public uint Value { get; }
        }

        [Serializable]
        public sealed class Blob : Frame
        {
            internal Blob(Guid id, ArraySegment<byte> data)
                : base(3)
            {
                Id = id;
                Data = data;
            }

            public Guid Id { get; }

            public ArraySegment<byte> Data { get; }
        }

        [Serializable]
        public sealed class Set : Frame
        {
            internal Set(Guid id, ISet<string> items)
                : base(4)
            {
                Id = id;
                Items = items;
            }

            public Guid Id { get; }

            public ISet<string> Items { get; }
        }

        [Serializable]
        public sealed class Map : Frame
        {
            internal Map(Guid id, IDictionary<string, string> entries)
                : base(5)
            {
                Id = id;
                Entries = entries;
            }

            public Guid Id { get; }

            public IDictionary<string, string> Entries { get; }
        }
    }
}

using System;

namespace Jalterex.Firmware
{
    /// <summary>
    /// One record as read from a file: its type id, its kind and a view of its data bytes.
    /// </summary>
    [Serializable]
    public sealed class RawFrame
    {
        public RawFrame(Guid id, FrameKind kind, ArraySegment<byte> payload)
        {
            Id = id;
            Kind = kind;
            Payload = payload;
        }

        public Guid Id { get; }

        public FrameKind Kind { get; }

        public ArraySegment<byte> Payload { get; }
    }
}

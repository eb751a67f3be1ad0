/*
 * Maps a raw frame to a typed Frame by its kind; Version and UInt32 frames that fail their check
 * fall through to the last switch and come out as Unknown.
 */
using System;

namespace Jalterex.Firmware
{
  public static partial class FrameDecoder
  {
    internal static partial class RawFrames
    {
      internal static Frame Decode(RawFrame frame)
      {
        switch (frame.Kind)
        {
          case FrameKind.Version:
            {
              if (frame.Id == FrameTypeIds.Version)
              {
                return Frame.NewVersion(Decode(frame.Payload));
              }
              break;
            }
        }
        switch (frame.Kind)
        {
          case FrameKind.UInt32:
            {
              if (frame.Payload.Count == 4)
              {
                // Reads the four bytes from the payload's offset in the host's byte order, as
                // BitConverter does.
                return Frame.NewUInt32(frame.Id, BitConverter.ToUInt32(frame.Payload.Array, frame.Payload.Offset));
              }
              // Any other payload length, such as 3 or 8 bytes, ends up as Unknown.
              break;
            }
        }
        switch (frame.Kind)
        {
          case FrameKind.Blob:
            {
              return Frame.NewBlob(frame.Id, frame.Payload);
            }
          case FrameKind.Set:
            {
              return Frame.NewSet(frame.Id, DecodeSet(frame.Payload));
            }
          case FrameKind.Map:
            {
              return Frame.NewMap(frame.Id, DecodeMap(frame.Payload));
            }
          // Keeps the id, kind and raw payload, so an unrecognised or rejected frame loses no
          // data.
          default:
            {
              return Frame.NewUnknown(frame.Id, frame.Kind, frame.Payload);
            }
        }
      }
    }
  }
}

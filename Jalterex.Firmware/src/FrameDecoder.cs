using System;

namespace Jalterex.Firmware
{
  public static partial class FrameDecoder
  {
    internal static partial class RawFrames
    {
      /// <summary>
      /// Maps one raw record to a typed frame. Any record that matches no case below ends up in the
      /// final default and is kept as unknown with its kind and raw bytes.
      /// </summary>
      internal static Frame Decode(RawFrame r)
      {
        switch (r.Kind)
        {
          // A kind-1 record whose id is not the version id falls through to unknown.
          case FrameKind.Version:
            {
              if (r.Id == FrameTypeIds.Version)
              {
                var r1 = r.Payload;
                return Frame.NewVersion(Decode(r1));
              }
              break;
            }
        }
        switch (r.Kind)
        {
          case FrameKind.UInt32:
            {
              var r1 = r.Payload;
              // A kind-2 payload of any length other than four bytes is kept as unknown.
              if (r1.Count == 4)
              {
                var r2 = r.Id;
                var r3 = r.Payload;
                // BitConverter reads in the host machine's byte order.
                return Frame.NewUInt32(r2, BitConverter.ToUInt32(r3.Array, r3.Offset));
              }
              break;
            }
        }
        switch (r.Kind)
        {
          case FrameKind.Blob:
            {
              return Frame.NewBlob(r.Id, r.Payload);
            }
          case FrameKind.Set:
            {
              var r1 = r.Id;
              var r2 = r.Payload;
              return Frame.NewSet(r1, DecodeSet(r2));
            }
          case FrameKind.Map:
            {
              var r1 = r.Id;
              var r2 = r.Payload;
              return Frame.NewMap(r1, DecodeMap(r2));
            }
          default:
            {
              var r1 = r.Id;
              var r2 = r.Kind;
              var r3 = r.Payload;
              return Frame.NewUnknown(r1, r2, r3);
            }
        }
      }
    }
  }
}

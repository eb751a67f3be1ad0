/*
 * Decodes frame payloads into versions, string sets and string maps. The set and map decoders
 * share one splitter that cuts the payload into zero-terminated UTF-8 strings.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Jalterex.Firmware
{
    public static partial class FrameDecoder
    {
        internal static partial class RawFrames
        {
            /// <summary>
            /// A version payload is ASCII text, read as the image header's version is.
            /// </summary>
            internal static Version Decode(ArraySegment<byte> payload)
            {
                // Bytes outside ASCII decode as '?' before the text reaches VersionParser.
                return VersionParser.ParseText(Encoding.ASCII.GetString(payload.Array, payload.Offset, payload.Count));
            }

            internal static ISet<string> DecodeSet(ArraySegment<byte> payload)
            {
                return new HashSet<string>(DecodeStrings(payload));
            }

            /// <summary>
            /// Key and value follow each other, pair after pair.
            /// </summary>
            internal static IDictionary<string, string> DecodeMap(ArraySegment<byte> payload)
            {
                List<string> strings = DecodeStrings(payload);
                Dictionary<string, string> map = new Dictionary<string, string>();
                // With an odd count, the last string has no value and is dropped, and a repeated
                // key keeps its last value: a,1,b,2,c gives a=1 and b=2.
                for (int index = 0; index + 1 < strings.Count; index += 2)
                {
                    map[strings[index]] = strings[index + 1];
                }
                return map;
            }

            /// <summary>
            /// UTF-8 strings, each ended by a zero byte.
            /// </summary>
            private static List<string> DecodeStrings(ArraySegment<byte> payload)
            {
                List<string> strings = new List<string>();
                int end = payload.Offset + payload.Count;
                int position = payload.Offset;
                while (position < end)
                {
                    // The search stops at the segment's end, so array bytes beyond the segment are
                    // never read.
                    int terminator = Array.IndexOf<byte>(payload.Array, 0, position, end - position);
                    if (terminator < 0)
                    {
                        // A last string without its zero byte still counts: the bytes "a", 0, "b"
                        // give "a" and "b", and two zero bytes in a row give an empty string
                        // between them.
                        terminator = end;
                    }
                    strings.Add(Encoding.UTF8.GetString(payload.Array, position, terminator - position));
                    // After a final zero byte this steps exactly to the end, so a trailing
                    // terminator adds no extra empty string.
                    position = terminator + 1;
                }
                return strings;
            }
        }
    }
}

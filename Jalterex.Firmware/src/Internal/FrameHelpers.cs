/*
 * Gives the Frame union structural hashing and equality, and holds the Guids identifying its frame
 * kinds, which are read from a table of strings kept in a transformed byte array. GetFrameHashCode
 * and both FramesEqual overloads switch on a frame's Tag, cast to the matching case and then
 * combine or compare that case's fields. The case numbers are the same as those declared in
 * FrameKind at the end. The FrameHelpers static constructor parses seven Guids from StringTable
 * accessors, which first makes the StringTable static constructor restore its byte array in place.
 * Each accessor decodes a fixed UTF-8 slice on its first call and caches it in CachedStrings, so
 * later calls return the same string.
 */
namespace Internal {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Runtime;
    using System.Runtime.InteropServices;
    using Microsoft.FSharp.Core;
    using Resources;
    using Jalterex.Firmware;
    
    
    internal static class FrameHelpers {
        
        /// <summary>
        /// The static constructor sets this field once from StringTable.UnknownFrameIdText, and
        /// each Guid field below is set the same way from its own accessor. If a decoded string
        /// cannot be parsed, Guid.Parse throws inside the type initializer, and every later use of
        /// FrameHelpers fails.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Guid FirmwareNamesFrameId;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Guid VersionFrameId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Guid DeviceIdFrameId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Guid ImageFrameId;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Guid DevicesFrameId;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Guid PropertiesFrameId;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly Guid SpecIdFrameId;
        
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static int ComparisonCount;
        
        /// <summary>
        /// Seeds hash with the case number and folds in each field as hash = C + fieldHash + (hash
        /// &lt;&lt; 6) + (hash &gt;&gt; 2), where C is -1640531527. Field hashes come from the
        /// supplied comparer, so nested values hash the way that comparer sees them. For example,
        /// case 2 with Value 5 starts at 2: (2 &lt;&lt; 6) + (2 &gt;&gt; 2) = 128, so hash becomes
        /// -1640531527 + 5 + 128 = -1640531394 before Id is folded in. Many inputs overflow int, so
        /// the sums depend on the default unchecked arithmetic.
        /// </summary>
        internal static int GetFrameHashCode(IEqualityComparer comparer, Frame frame, Unit unit) {
            int hash = 0;
            switch (frame.Tag) {
                case 1: {
                    Frame.Version version = ((Frame.Version)(frame));
                    hash = 1;
                    // Only Number is folded in, and FramesEqual compares nothing else for this
                    // case, so two Version frames that are equal by Number always get the same
                    // hash.
                    hash = (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, version.Number) + ((hash << 6) + (hash >> 2))));
                    return hash;
                }
                case 2: {
                    Frame.UInt32 number = ((Frame.UInt32)(frame));
                    hash = 2;
                    // Value is cast to int instead of going through the comparer, so values above
                    // int.MaxValue wrap: 4294967295 contributes -1.
                    hash = (-1640531527 + (((int)(number.Value)) + ((hash << 6) + (hash >> 2))));
                    hash = (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, number.Id) + ((hash << 6) + (hash >> 2))));
                    return hash;
                }
                case 3: {
                    Frame.Blob blob = ((Frame.Blob)(frame));
                    hash = 3;
                    // Data is folded in before Id, and swapping the two steps changes every
                    // result. The same order holds for Set and Map, so hashes made before and
                    // after such a change would not match.
                    hash = (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, blob.Data) + ((hash << 6) + (hash >> 2))));
                    hash = (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, blob.Id) + ((hash << 6) + (hash >> 2))));
                    return hash;
                }
                case 4: {
                    Frame.Set set = ((Frame.Set)(frame));
                    hash = 4;
                    hash = (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, set.Items) + ((hash << 6) + (hash >> 2))));
                    hash = (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, set.Id) + ((hash << 6) + (hash >> 2))));
                    return hash;
                }
                case 5: {
                    Frame.Map map = ((Frame.Map)(frame));
                    hash = 5;
                    hash = (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, map.Entries) + ((hash << 6) + (hash >> 2))));
                    hash = (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, map.Id) + ((hash << 6) + (hash >> 2))));
                    return hash;
                }
                // Any tag other than 1 to 5 is handled as Unknown, and the cast throws
                // InvalidCastException if the frame is not that case. The seed is 0, the number
                // FrameKind gives Unknown, and Payload, Kind and Id are folded in that order.
                default: {
                    Frame.Unknown unknown = ((Frame.Unknown)(frame));
                    hash = 0;
                    hash = (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, unknown.Payload) + ((hash << 6) + (hash >> 2))));
                    hash = (-1640531527 + (((int)(unknown.Kind)) + ((hash << 6) + (hash >> 2))));
                    hash = (-1640531527 + (LanguagePrimitives.HashCompare.GenericHashWithComparerIntrinsic(comparer, unknown.Id) + ((hash << 6) + (hash >> 2))));
                    return hash;
                }
            }
        }
        
        /// <summary>
        /// Picks the case from left.Tag alone and casts right to the same case, so callers must
        /// make sure both frames share a tag; otherwise the cast of right throws
        /// InvalidCastException. Fields are compared through the supplied comparer, which
        /// GetFrameHashCode also accepts. When both are given the same comparer, frames that are
        /// equal here also hash alike.
        /// </summary>
        internal static bool FramesEqual(Frame left, Frame right, IEqualityComparer comparer, Unit unit) {
            switch (left.Tag) {
                case 1: {
                    Frame.Version first = ((Frame.Version)(left));
                    Frame.Version second = ((Frame.Version)(right));
                    // Version frames carry no Id in this comparison, so equal Numbers alone make
                    // two frames equal.
                    return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, first.Number, second.Number);
                }
                case 2: {
                    Frame.UInt32 first = ((Frame.UInt32)(left));
                    Frame.UInt32 second = ((Frame.UInt32)(right));
                    // Id is checked first, and Value is compared only when the Ids match. Value is
                    // a plain uint compared with ==, not through the comparer.
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, first.Id, second.Id)) {
                        return (first.Value == second.Value);
                    }
                    else {
                        return false;
                    }
                }
                case 3: {
                    Frame.Blob first = ((Frame.Blob)(left));
                    Frame.Blob second = ((Frame.Blob)(right));
                    // The Data comparison runs only after the Ids match, so frames with different
                    // Ids never reach it.
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, first.Id, second.Id)) {
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, first.Data, second.Data);
                    }
                    else {
                        return false;
                    }
                }
                case 4: {
                    Frame.Set first = ((Frame.Set)(left));
                    Frame.Set second = ((Frame.Set)(right));
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, first.Id, second.Id)) {
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, first.Items, second.Items);
                    }
                    else {
                        return false;
                    }
                }
                case 5: {
                    Frame.Map first = ((Frame.Map)(left));
                    Frame.Map second = ((Frame.Map)(right));
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, first.Id, second.Id)) {
                        return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, first.Entries, second.Entries);
                    }
                    else {
                        return false;
                    }
                }
                // An Unknown frame must match on Id, then Kind, then Payload, and false is
                // returned at the first field that differs.
                default: {
                    Frame.Unknown first = ((Frame.Unknown)(left));
                    Frame.Unknown second = ((Frame.Unknown)(right));
                    if (LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, first.Id, second.Id)) {
                        if ((first.Kind == second.Kind)) {
                            return LanguagePrimitives.HashCompare.GenericEqualityWithComparerIntrinsic(comparer, first.Payload, second.Payload);
                        }
                        else {
                            return false;
                        }
                    }
                    else {
                        return false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Has the same case-by-case structure as the comparer overload and the same rule that
        /// right must share left's tag. Instead of a supplied comparer, it uses F# core
        /// equivalence-relation equality, under which a floating NaN equals itself.
        /// </summary>
        internal static bool FramesEqual(Frame left, Frame right, Unit unit) {
            switch (left.Tag) {
                case 1: {
                    Frame.Version first = ((Frame.Version)(left));
                    Frame.Version second = ((Frame.Version)(right));
                    return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(first.Number, second.Number);
                }
                case 2: {
                    Frame.UInt32 first = ((Frame.UInt32)(left));
                    Frame.UInt32 second = ((Frame.UInt32)(right));
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(first.Id, second.Id)) {
                        return (first.Value == second.Value);
                    }
                    else {
                        return false;
                    }
                }
                case 3: {
                    Frame.Blob first = ((Frame.Blob)(left));
                    Frame.Blob second = ((Frame.Blob)(right));
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(first.Id, second.Id)) {
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(first.Data, second.Data);
                    }
                    else {
                        return false;
                    }
                }
                case 4: {
                    Frame.Set first = ((Frame.Set)(left));
                    Frame.Set second = ((Frame.Set)(right));
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(first.Id, second.Id)) {
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(first.Items, second.Items);
                    }
                    else {
                        return false;
                    }
                }
                case 5: {
                    Frame.Map first = ((Frame.Map)(left));
                    Frame.Map second = ((Frame.Map)(right));
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(first.Id, second.Id)) {
                        return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(first.Entries, second.Entries);
                    }
                    else {
                        return false;
                    }
                }
                default: {
                    Frame.Unknown first = ((Frame.Unknown)(left));
                    Frame.Unknown second = ((Frame.Unknown)(right));
                    // The comparer overload checks the same fields in the same order.
                    if (LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(first.Id, second.Id)) {
                        if ((first.Kind == second.Kind)) {
                            return LanguagePrimitives.HashCompare.GenericEqualityERIntrinsic(first.Payload, second.Payload);
                        }
                        else {
                            return false;
                        }
                    }
                    else {
                        return false;
                    }
                }
            }
        }
        
        /// <summary>
        /// Runs once, before the first use of FrameHelpers. The first call into StringTable
        /// triggers that type's static constructor, so the byte table is already restored before
        /// any slice is decoded. Field names and accessor names differ, for example DeviceIdFrameId
        /// is read from UInt32FrameIdText, and it is the pairing below that decides each value.
        /// </summary>
        static FrameHelpers() {
            FirmwareNamesFrameId = Guid.Parse(StringTable.UnknownFrameIdText());
            VersionFrameId = Guid.Parse(StringTable.VersionFrameIdText());
            DeviceIdFrameId = Guid.Parse(StringTable.UInt32FrameIdText());
            ImageFrameId = Guid.Parse(StringTable.BlobFrameIdText());
            DevicesFrameId = Guid.Parse(StringTable.SetFrameIdText());
            PropertiesFrameId = Guid.Parse(StringTable.MapFrameIdText());
            SpecIdFrameId = Guid.Parse(StringTable.AdditionalFrameIdText());
        }
    }
}

namespace Resources {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime;
    using System.Runtime.InteropServices;
    using System.Text;
    using Microsoft.FSharp.Core;
    
    
    [StructLayout(LayoutKind.Auto, CharSet=CharSet.Auto)]
    internal class StringTable {
        
        /// <summary>
        /// Holds every string of the table as one run of UTF-8 bytes. The static constructor
        /// transforms it in place, and Decode reads it only after that.
        /// </summary>
        internal static byte[] EncodedStrings;
        
        /// <summary>
        /// Has one slot for each accessor, indices 0 to 9. A null slot marks a string that has not
        /// been decoded yet.
        /// </summary>
        internal static string[] CachedStrings;
        
        /// <summary>
        /// Decodes count bytes starting at offset as UTF-8 and stores the text in
        /// CachedStrings[index], so each string is decoded only on its accessor's first call.
        /// Offset plus count must stay within EncodedStrings, or GetString throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private static string Decode(int index, int offset, int count) {
            string text = Encoding.UTF8.GetString(EncodedStrings, offset, count);
            CachedStrings[index] = text;
            return text;
        }
        
        /// <summary>
        /// Every accessor follows one pattern: return the cached slot, or decode it on the first
        /// call. The slices lie end to end: 0 + 6 = 6, then 6 + 3 = 9, then 9 + 60 = 69, then
        /// 36-byte slices at 69, 105, 141, 177, 213, 249 and 285, ending at 321, which is the exact
        /// length of EncodedStrings.
        /// </summary>
        public static string Text0() {
            string text = CachedStrings[0];
            if ((text == null)) {
                text = Decode(0, 0, 6);
            }
            return text;
        }
        
        public static string Text1() {
            string text = CachedStrings[1];
            if ((text == null)) {
                text = Decode(1, 6, 3);
            }
            return text;
        }
        
        public static string Text2() {
            string text = CachedStrings[2];
            if ((text == null)) {
                text = Decode(2, 9, 60);
            }
            return text;
        }
        
        /// <summary>
        /// Slots 3 to 9 each cover 36 bytes, and FrameHelpers passes each of these results to
        /// Guid.Parse. Each accessor must keep its own slot index, or two accessors would overwrite
        /// each other's cached text.
        /// </summary>
        public static string UnknownFrameIdText() {
            string text = CachedStrings[3];
            if ((text == null)) {
                text = Decode(3, 69, 36);
            }
            return text;
        }
        
        public static string VersionFrameIdText() {
            string text = CachedStrings[4];
            if ((text == null)) {
                text = Decode(4, 105, 36);
            }
            return text;
        }
        
        public static string UInt32FrameIdText() {
            string text = CachedStrings[5];
            if ((text == null)) {
                text = Decode(5, 141, 36);
            }
            return text;
        }
        
        public static string BlobFrameIdText() {
            string text = CachedStrings[6];
            if ((text == null)) {
                text = Decode(6, 177, 36);
            }
            return text;
        }
        
        public static string SetFrameIdText() {
            string text = CachedStrings[7];
            if ((text == null)) {
                text = Decode(7, 213, 36);
            }
            return text;
        }
        
        public static string MapFrameIdText() {
            string text = CachedStrings[8];
            if ((text == null)) {
                text = Decode(8, 249, 36);
            }
            return text;
        }
        
        public static string AdditionalFrameIdText() {
            string text = CachedStrings[9];
            if ((text == null)) {
                text = Decode(9, 285, 36);
            }
            return text;
        }
        
        /// <summary>
        /// Creates the ten-slot cache, one slot for each accessor from Text0 to
        /// AdditionalFrameIdText. Because every slot starts null, the first call to each accessor
        /// decodes its text.
        /// </summary>
        static StringTable() {
            CachedStrings = new string[10];
            EncodedStrings = new byte[] 
            {
                143, 128, 152, 135, 150, 238, 137, 134, 227, 224, 154, 253, 243, 212, 193, 215, 
                201, 231, 211, 216, 210, 197, 221, 211, 211, 198, 195, 218, 215, 196, 154, 222, 
                235, 215, 239, 224, 250, 211, 234, 228, 240, 238, 247, 224, 244, 226, 216, 198, 
                245, 233, 253, 197, 216, 237, 253, 240, 247, 208, 255, 255, 226, 246, 253, 251, 
                143, 153, 198, 143, 157, 223, 220, 221, 210, 211, 208, 209, 214, 202, 212, 213, 
                202, 203, 213, 201, 206, 207, 204, 208, 194, 195, 192, 193, 219, 199, 196, 197, 
                250, 251, 248, 249, 254, 255, 252, 253, 242, 243, 240, 241, 246, 247, 244, 245, 
                234, 246, 232, 233, 238, 239, 241, 237, 226, 227, 224, 252, 230, 231, 228, 229, 
                7, 27, 24, 25, 30, 31, 28, 29, 18, 19, 16, 17, 23, 23, 20, 21, 
                10, 11, 8, 9, 14, 18, 12, 13, 2, 3, 29, 1, 6, 7, 4, 24, 
                58, 59, 56, 57, 35, 63, 60, 61, 50, 51, 48, 49, 54, 55, 52, 53, 
                40, 43, 40, 41, 46, 47, 44, 45, 34, 62, 32, 33, 38, 39, 57, 37, 
                90, 91, 88, 68, 94, 95, 92, 93, 79, 83, 80, 81, 86, 87, 84, 85, 
                74, 75, 72, 73, 77, 79, 76, 77, 66, 67, 64, 65, 70, 90, 68, 69, 
                122, 123, 101, 121, 126, 127, 124, 96, 114, 115, 112, 113, 107, 119, 116, 117, 
                106, 107, 104, 105, 110, 111, 108, 109, 102, 99, 96, 97, 102, 103, 100, 101, 
                154, 134, 152, 153, 158, 159, 129, 157, 146, 147, 144, 140, 150, 151, 148, 149, 
                151, 139, 136, 137, 142, 143, 140, 141, 130, 131, 128, 129, 131, 135, 132, 133, 
                186, 187, 184, 185, 190, 162, 188, 189, 178, 179, 173, 177, 182, 183, 180, 168, 
                170, 171, 168, 169, 179, 175, 172, 173, 162, 163, 160, 161, 166, 167, 164, 165, 
                220
            };
            // Rewrites each byte in place as byte ^ (index ^ 170), and the cast to byte keeps only
            // the low eight bits. From index 256 on the mask therefore repeats: index 1 uses 171,
            // and index 257 uses 427, whose low byte is also 171. Running the pass a second time
            // would bring back the stored bytes, so it must run exactly once, which the static
            // constructor ensures.
            int index = 0;
            for (; (index < EncodedStrings.Length); index = (index + 1)) {
                EncodedStrings[index] = ((byte)((EncodedStrings[index] ^ (index ^ 170))));
            }
        }
    }
}

namespace Jalterex.Firmware {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using Microsoft.FSharp.Core;
    
    
    [Serializable()]
    [CompilationMapping(SourceConstructFlags.ObjectType)]
    public enum FrameKind {
        
        Unknown = 0,
        
        Version = 1,
        
        UInt32 = 2,
        
        Blob = 3,
        
        Set = 4,
        
        Map = 5,
    }
}

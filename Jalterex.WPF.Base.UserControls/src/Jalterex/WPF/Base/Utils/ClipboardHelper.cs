/*
 * Reads CSV or plain text from the WPF clipboard for pasting and splits it into lines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace Jalterex.WPF.Base.Utils
{
    public static class ClipboardHelper
    {
        public static bool CanPaste()
        {
            return Clipboard.ContainsData(DataFormats.CommaSeparatedValue) || Clipboard.ContainsText();
        }

        /// <summary>
        /// The clipboard's CSV, else its text, one entry per line; null when it holds neither.
        /// </summary>
        public static List<string> ParseClipboardData()
        {
            // The CSV format can come back as a string or as a stream, so both forms are handled.
            object data = Clipboard.GetData(DataFormats.CommaSeparatedValue);
            string text = data as string;
            if (data is Stream stream)
            {
                using (StreamReader reader = new StreamReader(stream))
                    text = reader.ReadToEnd();
            }
            if (text == null && Clipboard.ContainsText())
                text = Clipboard.GetText();
            if (text == null)
                return null;
            // Trailing zero, CR and LF characters are removed first, so no empty last line
            // appears: "a,b\r\nc\r\n\0" gives "a,b" and "c". An empty text gives one empty entry.
            return text.TrimEnd('\0', '\r', '\n').Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).ToList();
        }
    }
}

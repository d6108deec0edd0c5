using System;
using System.Text;

namespace PrinoVex.Recovery.Email
{
    /// <summary>
    /// Turns a stored compressed RTF body (a 16-byte header, then either the raw RTF for "MELA"
    /// or LZ-compressed RTF for "LZFu") back into RTF text.
    /// </summary>
    internal static class RtfDecompressor
    {
        private const int COMPRESSED = 0x75465A4C;
        private const int UNCOMPRESSED = 0x414C454D;
        private const string DICTIONARY_START =
            "{\\rtf1\\ansi\\mac\\deff0\\deftab720{\\fonttbl;}{\\f0\\fnil \\froman \\fswiss \\fmodern \\fscript " +
            "\\fdecor MS Sans SerifSymbolArialTimes New RomanCourier{\\colortbl\\red0\\green0\\blue0\r\n\\par " +
            "\\pard\\plain\\f0\\fs20\\b\\i\\u\\tab\\tx";

        /// <summary>
        /// The RTF text, or null when the data is not a compressed RTF stream.
        /// </summary>
        public static string Decompress(byte[] p_Data)
        {
            if (p_Data == null || p_Data.Length < 16)
                return null;
            int compSize = BitConverter.ToInt32(p_Data, 0);
            int rawSize = BitConverter.ToInt32(p_Data, 4);
            int compType = BitConverter.ToInt32(p_Data, 8);
            int end = Math.Min(p_Data.Length, compSize + 4);
            Encoding encoding = Encoding.GetEncoding(1252);

            if (compType == UNCOMPRESSED)
                return encoding.GetString(p_Data, 16, Math.Min(rawSize, p_Data.Length - 16));
            if (compType != COMPRESSED)
                return null;

            // A 4096-byte ring dictionary, preloaded with common RTF text; each control byte
            // flags eight tokens: a literal byte, or a 12-bit offset and 4-bit length (+2) into
            // the dictionary. A reference to the write position ends the stream.
            byte[] dictionary = new byte[4096];
            byte[] start = encoding.GetBytes(DICTIONARY_START);
            Array.Copy(start, dictionary, start.Length);
            int writePos = start.Length;
            StringBuilder output = new StringBuilder(rawSize);
            int pos = 16;
            while (pos < end)
            {
                int control = p_Data[pos++];
                for (int bit = 0; bit < 8 && pos < end; bit++)
                {
                    if ((control & (1 << bit)) == 0)
                    {
                        byte literal = p_Data[pos++];
                        output.Append(encoding.GetChars(new byte[] { literal })[0]);
                        dictionary[writePos] = literal;
                        writePos = (writePos + 1) % 4096;
                        continue;
                    }
                    if (pos + 1 >= end)
                        return output.ToString();
                    int reference = (p_Data[pos] << 8) | p_Data[pos + 1];
                    pos += 2;
                    int offset = reference >> 4;
                    int length = (reference & 0x0F) + 2;
                    if (offset == writePos)
                        return output.ToString();
                    for (int i = 0; i < length; i++)
                    {
                        byte value = dictionary[(offset + i) % 4096];
                        output.Append(encoding.GetChars(new byte[] { value })[0]);
                        dictionary[writePos] = value;
                        writePos = (writePos + 1) % 4096;
                    }
                }
            }
            return output.ToString();
        }
    }
}

/*
 * Converts byte arrays to and from hex strings and swaps the hex text of a CR LF pair for a
 * readable marker and back. Escaping keeps the case of the match, so unescaping restores the
 * original hex case.
 */
using System;
using System.Text;

namespace DRASATIX.WPF.Tools.String
{
    public class Tools
    {
        private const string newlineHexString = "0d0a"; // <cr><lf>
        private const string escapeCodeForNewLine = "##NEWLINE##";
        public static string BytesToHexString(byte[] bytes)
        {
            // BitConverter gives uppercase pairs with dashes, so {0x0D, 0x0A} becomes "0D-0A" and
            // then "0D0A".
            return BitConverter.ToString(bytes).Replace("-", string.Empty);
        }

        public static byte[] HexStringToBytes(string hexString)
        {
            // Parses each pair of hex digits into one byte, so "0a" becomes a single byte.
            byte[] bytes = new byte[hexString.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                // The byte count is Length / 2 rounded down, so an odd trailing digit is ignored:
                // "0a1" yields one byte, 0x0A.
                bytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        public static string EscapeString(string content)
        {
            // "0d0a" becomes "##newline##" and "0D0A" becomes "##NEWLINE##"; a mixed-case pair
            // such as "0D0a" matches neither and stays unchanged.
            return content.Replace(newlineHexString.ToLower(), escapeCodeForNewLine.ToLower())
                .Replace(newlineHexString.ToUpper(), escapeCodeForNewLine.ToUpper());
        }

        public static string UnescapeString(string escapedContent)
        {
            return escapedContent.Replace(escapeCodeForNewLine.ToLower(), newlineHexString.ToLower())
                .Replace(escapeCodeForNewLine.ToUpper(), newlineHexString.ToUpper());
        }
    }
}

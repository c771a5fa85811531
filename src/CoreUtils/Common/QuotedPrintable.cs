/*
 * Converts text to and from quoted-printable form through the bytes of a named charset. Encode
 * turns the string into bytes, keeps spaces and printable ASCII other than '=', and escapes
 * everything else. Decode rebuilds the bytes from escapes and literal characters, then reads them
 * back in the same charset. Both return null for null input, and both fall back to UTF-8 for an
 * empty or unknown charset.
 */
using System;
using System.IO;
using System.Text;

namespace CoreUtils.Common
{
    /// <summary>
    /// Quoted-printable text (RFC 2045) as vCard values carry it: bytes outside printable ASCII, and
    /// '=', become "=XX" in the given charset.
    /// </summary>
    public static class QuotedPrintable
    {
        public static string Encode(string content, string charset)
        {
            if (content == null)
                return null;
            StringBuilder sb = new StringBuilder();
            foreach (byte b in GetEncoding(charset).GetBytes(content))
            {
                // && binds tighter than ||, so a space is always kept as it is. For example, "é"
                // in UTF-8 is bytes C3 A9 and becomes "=C3=A9", and '=' becomes "=3D". No line
                // length limit or soft breaks are added.
                if (b >= 33 && b <= 126 && b != '=' || b == ' ')
                    sb.Append((char)b);
                else
                    sb.Append('=').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Soft line breaks ("=" at a line's end) are dropped; a malformed "=" stays as it is.
        /// </summary>
        public static string Decode(string content, string charset)
        {
            if (content == null)
                return null;
            // CRLF and bare LF soft breaks are both joined first, so an escape split across two
            // lines is read whole.
            string text = content.Replace("=\r\n", "").Replace("=\n", "");
            MemoryStream bytes = new MemoryStream();
            for (int i = 0; i < text.Length; i++)
            {
                int value;
                // "=41" gives byte 0x41 and skips its two digits. "=ZZ", or a '=' too close to the
                // end to hold two digits, is kept as a literal character.
                if (text[i] == '=' && i + 2 < text.Length
                    && int.TryParse(text.Substring(i + 1, 2), System.Globalization.NumberStyles.HexNumber, null, out value))
                {
                    bytes.WriteByte((byte)value);
                    i += 2;
                }
                else
                {
                    // Characters outside an escape are added as their UTF-8 bytes, which are the
                    // same as ASCII for the printable range Encode produces.
                    byte[] chars = Encoding.UTF8.GetBytes(text[i].ToString());
                    bytes.Write(chars, 0, chars.Length);
                }
            }
            return GetEncoding(charset).GetString(bytes.ToArray());
        }

        private static Encoding GetEncoding(string charset)
        {
            if (string.IsNullOrEmpty(charset))
                return Encoding.UTF8;
            string name = charset.Trim();
            // "UTF8" without a hyphen is taken as UTF-8 here. Any other name goes to
            // Encoding.GetEncoding, and a name it rejects with ArgumentException also gives UTF-8.
            if (name.Equals("UTF8", StringComparison.OrdinalIgnoreCase))
                return Encoding.UTF8;
            try
            {
                return Encoding.GetEncoding(name);
            }
            catch (ArgumentException)
            {
                return Encoding.UTF8;
            }
        }
    }
}

/*
 * Conversion helpers shared across the program. They convert between big-endian integers and
 * bytes, a serialized reply and a DataTable, cell values and bytes or text, images and bytes,
 * phone timestamps and DateTime, and byte counts and size text. The file also has a URL host
 * lookup and an MD5 check of a file. The methods are independent, and the only state they share is
 * the fixed table of size units.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace CoreUtils.Common
{
    /// <summary>
    /// Conversions shared by the phone link, the caches and the log records. Integers on the link
    /// are 4 bytes, big-endian, as TCPConnectionClient frames them.
    /// </summary>
    public static class TypeConvert
    {
        /// <summary>
        /// Units step by 1024, and both size methods use a unit's index as the power of 1024: index
        /// 2 ("MB") means 1024².
        /// </summary>
        private static readonly string[] SIZE_UNITS = { "B", "KB", "MB", "GB", "TB" };

        public static byte[] Int2Bytes(int value)
        {
            // The most significant byte comes first, so 0x01020304 gives {01, 02, 03, 04}. Each
            // cast keeps only the low 8 bits of its shift.
            return new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        public static int Bytes2Int(byte[] data, int index)
        {
            // Reads data[index] through data[index + 3], so the array must hold index + 4 bytes.
            // Each byte is promoted to int before shifting, so {FF, FF, FF, FF} gives -1.
            return (data[index] << 24) | (data[index + 1] << 16) | (data[index + 2] << 8) | data[index + 3];
        }

        /// <summary>
        /// Reads a reply as SerializeAndUnSerialize writes it: the header (message id, type, rows,
        /// columns), then each cell of each row as a binary block. A cell sent as null stays empty.
        /// </summary>
        public static void ByteToData(byte[] data, out int id, out int type, out DataTable table)
        {
            DALMEVIA.PCSuit.SerializeAndUnSerialize reader = new DALMEVIA.PCSuit.SerializeAndUnSerialize();
            table = null;
            int rows, cols;
            // When the bytes or the header cannot be parsed, id and type come out as -1 and table
            // stays null, so a caller can test either one.
            if (!reader.SetBytes(data) || !reader.ParseHeader(out id, out type, out rows, out cols))
            {
                id = -1;
                type = -1;
                return;
            }
            table = new DataTable();
            for (int j = 0; j < cols; j++)
                table.Columns.Add("c" + j, typeof(object));
            for (int i = 0; i < rows; i++)
            {
                DataRow row = table.NewRow();
                for (int j = 0; j < cols; j++)
                {
                    // Cells are read row by row, then column by column, in the order they were
                    // written. A null cell leaves DBNull in its place.
                    byte[] cell = reader.ParseBinary();
                    if (cell != null)
                        row[j] = cell;
                }
                table.Rows.Add(row);
            }
        }

        public static byte[] BinaryObjectToBytes(object value)
        {
            // Null and DBNull both give null. A byte array is returned itself, not copied. Any
            // other value becomes its invariant-culture text, encoded as UTF-8.
            if (value == null || value is DBNull)
                return null;
            byte[] bytes = value as byte[];
            if (bytes != null)
                return bytes;
            return Encoding.UTF8.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        public static string BinaryObjectToString(object value)
        {
            if (value == null || value is DBNull)
                return null;
            byte[] bytes = value as byte[];
            if (bytes != null)
                return Encoding.UTF8.GetString(bytes);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public static byte[] Image2Bytes(Image image)
        {
            if (image == null)
                return null;
            using (MemoryStream ms = new MemoryStream())
            {
                ImageFormat format = image.RawFormat;
                // An image built in memory reports MemoryBmp, which Save cannot write, so it is
                // saved as PNG. A loaded image keeps the format it was loaded in.
                if (ImageFormat.MemoryBmp.Equals(format))
                    format = ImageFormat.Png;
                image.Save(ms, format);
                return ms.ToArray();
            }
        }

        /// <summary>
        /// The image keeps reading from its own stream, which stays open while the image lives.
        /// </summary>
        public static Image Bytes2Image(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return null;
            // Null or empty input gives null. Bytes that are not an image make Image.FromStream
            // throw.
            return Image.FromStream(new MemoryStream(bytes));
        }

        public static string ConvertFiletoBase64(string path)
        {
            // The whole file is read into memory. A missing file throws.
            return Convert.ToBase64String(File.ReadAllBytes(path));
        }

        /// <summary>
        /// 1970-01-01 00:00 UTC, the phone's time origin, in local time.
        /// </summary>
        public static DateTime GetStandardLocalTime()
        {
            return GetStandardUTCTime().ToLocalTime();
        }

        /// <summary>
        /// A time the phone gives in milliseconds since 1970, in local time.
        /// </summary>
        public static DateTime GetStandardLocalTime(long milliseconds)
        {
            // For example, 86400000 ms is 1970-01-02 00:00 UTC, which is then shifted into the
            // machine's time zone.
            return GetStandardUTCTime().AddMilliseconds(milliseconds).ToLocalTime();
        }

        public static DateTime GetStandardUTCTime()
        {
            return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        }

        public static string FormatDatetime(DateTime time, bool withTime)
        {
            // The invariant culture keeps the separators fixed, and HH is the 24-hour clock.
            return time.ToString(withTime ? "yyyy-MM-dd HH:mm:ss" : "yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 1536 gives "1.5 KB"; GetBytesSizefromSizeString reads such a text back.
        /// </summary>
        public static string SetBytesSizetoSizeString(long size)
        {
            double value = size;
            int unit = 0;
            // The value is divided until it is below 1024 or the unit reaches TB. So 1023 gives
            // "1023 B", 1536 gives "1.5 KB", and 2^50 stays in TB as "1024 TB". Negative sizes
            // scale by their absolute value. "0.##" keeps at most two decimals and drops trailing
            // zeros.
            while (Math.Abs(value) >= 1024 && unit < SIZE_UNITS.Length - 1)
            {
                value /= 1024;
                unit++;
            }
            return value.ToString("0.##", CultureInfo.InvariantCulture) + " " + SIZE_UNITS[unit];
        }

        public static long GetBytesSizefromSizeString(string size)
        {
            // Units are tried from TB down, so "KB" is matched before "B". For example, "1.5 kb"
            // is uppercased and gives 1.5 × 1024 = 1536. Text with no unit is parsed as a plain
            // integer, and null or unparsable text throws.
            string text = size.Trim().ToUpperInvariant();
            for (int unit = SIZE_UNITS.Length - 1; unit >= 0; unit--)
            {
                if (text.EndsWith(SIZE_UNITS[unit]))
                {
                    double value = double.Parse(text.Substring(0, text.Length - SIZE_UNITS[unit].Length).Trim(), CultureInfo.InvariantCulture);
                    return (long)Math.Round(value * Math.Pow(1024, unit));
                }
            }
            return long.Parse(text, CultureInfo.InvariantCulture);
        }

        public static string GetUrlDomainName(string url)
        {
            Uri uri;
            // Only an absolute URL gives a host. A null or relative URL gives null.
            if (url != null && Uri.TryCreate(url, UriKind.Absolute, out uri))
                return uri.Host;
            return null;
        }

        public static bool CheckIsFileMd5Equal(string fileName, string md5)
        {
            if (md5 == null || !File.Exists(fileName))
                return false;
            using (MD5 hash = MD5.Create())
            using (FileStream fs = File.OpenRead(fileName))
            {
                // The hash becomes uppercase hex without dashes. It is compared with the trimmed
                // md5 while ignoring case, so a lowercase checksum matches too.
                string fileMd5 = BitConverter.ToString(hash.ComputeHash(fs)).Replace("-", "");
                return string.Equals(fileMd5, md5.Trim(), StringComparison.OrdinalIgnoreCase);
            }
        }
    }
}

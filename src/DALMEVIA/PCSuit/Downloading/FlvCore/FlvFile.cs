using System;
using System.IO;
using System.Text;

namespace DALMEVIA.PCSuit.Downloading.FlvCore
{
    /// <summary>
    /// Big-endian integers as FLV stores them.
    /// </summary>
    internal static class Utils
    {
        internal static uint ReadNInt(byte[] buf, int start, int n)
        {
            uint value = 0;
            for (int i = 0; i < n; i++)
                value = (value << 8) | buf[start + i];
            return value;
        }
    }

    /// <summary>
    /// An FLV file's head: the 9-byte header, the first PreviousTagSize and the onMetaData script
    /// tag, whose duration (seconds), filesize, width and height it reads, with the places of the
    /// duration and filesize numbers. CreateHead writes a new file from a head and patches those
    /// two numbers; AppendStream adds tags to it with their timestamps moved on.
    /// </summary>
    internal class FlvFile
    {
        private const int TAG_HEADER_SIZE = 11;
        private string mDestFile;

        /// <summary>
        /// Bytes up to the end of the onMetaData tag's data (the PreviousTagSize after it follows).
        /// </summary>
        public int HeadSize { get; private set; }

        public double Duration { get; private set; }
        public long DurationPos { get; private set; }
        public double FileSize { get; private set; }
        public long FileSizePos { get; private set; }
        public double Width { get; private set; }
        public double Height { get; private set; }

        public bool ReadHeadFromStream(Stream stream, long length)
        {
            byte[] data = new byte[length];
            stream.Seek(0, SeekOrigin.Begin);
            stream.Read(data, 0, (int)length);
            if (length < 13 || Encoding.ASCII.GetString(data, 0, 3) != "FLV")
                return false;
            int tagStart = (int)Utils.ReadNInt(data, 5, 4) + 4;
            FileSize = length;
            HeadSize = tagStart - 4;
            if (tagStart + TAG_HEADER_SIZE > length || data[tagStart] != 0x12)
                return true;
            int dataSize = (int)Utils.ReadNInt(data, tagStart + 1, 3);
            int pos = tagStart + TAG_HEADER_SIZE;
            int end = pos + dataSize;
            HeadSize = end;
            if (data[pos] != 0x02)
                return true;
            pos += 3 + (int)Utils.ReadNInt(data, pos + 1, 2);
            if (data[pos] == 0x08)
                pos += 5;
            else if (data[pos] == 0x03)
                pos += 1;
            else
                return true;
            while (pos + 3 <= end)
            {
                int nameLength = (int)Utils.ReadNInt(data, pos, 2);
                if (nameLength == 0 && data[pos + 2] == 0x09)
                    break;
                string name = Encoding.ASCII.GetString(data, pos + 2, nameLength);
                pos += 2 + nameLength;
                if (data[pos] == 0x00)
                {
                    double value = ReadDouble(data, pos + 1);
                    switch (name)
                    {
                        case "duration": Duration = value; DurationPos = pos + 1; break;
                        case "filesize": FileSize = value; FileSizePos = pos + 1; break;
                        case "width": Width = value; break;
                        case "height": Height = value; break;
                    }
                }
                pos = SkipValue(data, pos);
            }
            return true;
        }

        /// <summary>
        /// Writes head as a new file dest, with the duration and file size numbers put in place.
        /// </summary>
        public bool CreateHead(string dest, byte[] head, double duration, long durationPos, double fileSize, long fileSizePos)
        {
            byte[] data = (byte[])head.Clone();
            if (durationPos > 0)
                WriteDouble(data, durationPos, duration);
            if (fileSizePos > 0)
                WriteDouble(data, fileSizePos, fileSize);
            File.WriteAllBytes(dest, data);
            mDestFile = dest;
            return true;
        }

        /// <summary>
        /// Appends tags (each a header, its data and a PreviousTagSize) to the file CreateHead made,
        /// each timestamp moved on by offset milliseconds. A tag cut off at the end is dropped.
        /// </summary>
        public bool AppendStream(byte[] tags, double offset)
        {
            if (mDestFile == null)
                return false;
            using (FileStream output = new FileStream(mDestFile, FileMode.Append, FileAccess.Write))
            {
                int pos = 0;
                while (pos + TAG_HEADER_SIZE <= tags.Length)
                {
                    byte[] header = new byte[TAG_HEADER_SIZE];
                    Array.Copy(tags, pos, header, 0, TAG_HEADER_SIZE);
                    FlvTag tag = new FlvTag();
                    tag.Init(header);
                    if (tag.Type == FlvTag.DataType.UNKNOWN || pos + TAG_HEADER_SIZE + tag.DataSize > tags.Length)
                        break;
                    uint time = tag.TimeStamp + (uint)offset;
                    header[4] = (byte)(time >> 16);
                    header[5] = (byte)(time >> 8);
                    header[6] = (byte)time;
                    header[7] = (byte)(time >> 24);
                    output.Write(header, 0, TAG_HEADER_SIZE);
                    output.Write(tags, pos + TAG_HEADER_SIZE, (int)tag.DataSize);
                    uint tagSize = TAG_HEADER_SIZE + tag.DataSize;
                    output.Write(new[] { (byte)(tagSize >> 24), (byte)(tagSize >> 16), (byte)(tagSize >> 8), (byte)tagSize }, 0, 4);
                    pos += (int)tagSize + 4;
                }
            }
            return true;
        }

        private static int SkipValue(byte[] data, int pos)
        {
            switch (data[pos])
            {
                case 0x00: return pos + 9;
                case 0x01: return pos + 2;
                case 0x02: return pos + 3 + (int)Utils.ReadNInt(data, pos + 1, 2);
                case 0x0C: return pos + 5 + (int)Utils.ReadNInt(data, pos + 1, 4);
                case 0x05: case 0x06: return pos + 1;
                case 0x07: return pos + 3;
                case 0x0B: return pos + 11;
                case 0x03: case 0x08:
                    pos += data[pos] == 0x08 ? 5 : 1;
                    while (!(data[pos] == 0 && data[pos + 1] == 0 && data[pos + 2] == 0x09))
                        pos = SkipValue(data, pos + 2 + (int)Utils.ReadNInt(data, pos, 2));
                    return pos + 3;
                case 0x0A:
                    int count = (int)Utils.ReadNInt(data, pos + 1, 4);
                    pos += 5;
                    for (int i = 0; i < count; i++)
                        pos = SkipValue(data, pos);
                    return pos;
                default: return data.Length;
            }
        }

        private static double ReadDouble(byte[] data, long pos)
        {
            byte[] bytes = new byte[8];
            for (int i = 0; i < 8; i++)
                bytes[i] = data[pos + 7 - i];
            return BitConverter.ToDouble(bytes, 0);
        }

        private static void WriteDouble(byte[] data, long pos, double value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            for (int i = 0; i < 8; i++)
                data[pos + i] = bytes[7 - i];
        }
    }
}

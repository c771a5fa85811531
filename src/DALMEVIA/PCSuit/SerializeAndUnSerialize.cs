/*
 * Builds and reads a flat byte message made of a header of integers followed by length-prefixed
 * strings and byte arrays. Writing starts with AddHeader or AddSubTableHeader, which replace any
 * earlier buffer, then AddString and AddBinary append at mIndex and GetBytes hands out the result.
 * Reading starts with SetBytes, then ParseHeader or ParseSubTableHeader, which rewind the cursor,
 * then ParseString and ParseBinary in the same order the values were written, since the buffer
 * records no value types.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DALMEVIA.PCSuit
{
    internal class SerializeAndUnSerialize
    {
        /// <summary>
        /// Static, so every instance draws from one counter and IDs increase across all serializers
        /// rather than per object.
        /// </summary>
        private static int mMessageId;

        /// <summary>
        /// mData holds the whole message, mIndex is the next write or read offset, and mSize is the
        /// byte count the Add methods resize mData to.
        /// </summary>
        private byte[] mData;
        private int mIndex;
        private int mSize;

        /// <summary>
        /// Starts a new buffer with three integers and no message ID; afterwards mIndex equals
        /// mSize, so the next Add call appends right after the header.
        /// </summary>
        internal bool AddSubTableHeader(int type, int row, int col)
        {
            mSize = 0;
            mIndex = 0;

            byte[] pType = TypeConvert.Int2Bytes(type);
            mSize += pType.Length;
            byte[] pRow = TypeConvert.Int2Bytes(row);
            mSize += pRow.Length;
            byte[] pCol = TypeConvert.Int2Bytes(col);
            mSize += pCol.Length;
            mData = new byte[mSize];

            pType.CopyTo(mData, mIndex);
            mIndex += pType.Length;
            pRow.CopyTo(mData, mIndex);
            mIndex += pRow.Length;
            pCol.CopyTo(mData, mIndex);
            mIndex += pCol.Length;

            return true;
        }

        /// <summary>
        /// Starts a new buffer with the next message ID followed by type, row and col, and returns
        /// that ID through messageID so the caller can match it later.
        /// </summary>
        internal bool AddHeader(ref int messageID, int type, int row, int col)
        {
            mSize = 0;
            mIndex = 0;
            // IDs run from 1 up to Int32.MaxValue - 1; at that value the counter is set back to 0
            // so the next ID is 1 and the increment never overflows.
            if (mMessageId == Int32.MaxValue - 1)
            {
                mMessageId = 0;
            }
            mMessageId++;
            messageID = mMessageId;

            byte[] pMessageID = TypeConvert.Int2Bytes(mMessageId);
            mSize += pMessageID.Length;
            byte[] pType = TypeConvert.Int2Bytes(type);
            mSize += pType.Length;
            byte[] pRow = TypeConvert.Int2Bytes(row);
            mSize += pRow.Length;
            byte[] pCol = TypeConvert.Int2Bytes(col);
            mSize += pCol.Length;
            mData = new byte[mSize];

            pMessageID.CopyTo(mData, mIndex);
            mIndex += pMessageID.Length;
            pType.CopyTo(mData, mIndex);
            mIndex += pType.Length;
            pRow.CopyTo(mData, mIndex);
            mIndex += pRow.Length;
            pCol.CopyTo(mData, mIndex);
            mIndex += pCol.Length;

            return true;
        }

        /// <summary>
        /// Rewinds to offset 0 and reads three integers; with no buffer it returns false and zeroes
        /// all three outputs.
        /// </summary>
        internal bool ParseSubTableHeader(out int type, out int row, out int col)
        {
            mIndex = 0;
            if (mData == null)
            {
                type = 0;
                row = 0;
                col = 0;
                return false;
            }
            type = TypeConvert.Bytes2Int(mData, mIndex);
            // The integer width is taken from re-encoding the first value, and the same step is
            // used for every following field.
            byte[] pType = TypeConvert.Int2Bytes(type);
            int size = pType.Length;
            mIndex += size;
            row = TypeConvert.Bytes2Int(mData, mIndex);
            mIndex += size;
            col = TypeConvert.Bytes2Int(mData, mIndex);
            mIndex += size;

            return true;
        }

        internal bool ParseHeader(out int messageID, out int type, out int row, out int col)
        {
            mIndex = 0;
            if (mData == null)
            {
                // With no buffer, messageID and type come back as -1, while ParseSubTableHeader
                // gives 0 for type.
                messageID = -1;
                type = -1;
                row = 0;
                col = 0;
                return false;
            }
            messageID = TypeConvert.Bytes2Int(mData, mIndex);
            byte[] pMessageID = TypeConvert.Int2Bytes(messageID);
            int size = pMessageID.Length;
            mIndex += size;
            type = TypeConvert.Bytes2Int(mData, mIndex);
            mIndex += size;
            row = TypeConvert.Bytes2Int(mData, mIndex);
            mIndex += size;
            col = TypeConvert.Bytes2Int(mData, mIndex);
            mIndex += size;

            return true;
        }

        /// <summary>
        /// The prefix counts UTF-8 bytes, not characters, so "é" is stored with length 2; mData
        /// grows by exactly the bytes added.
        /// </summary>
        internal bool AddString(string value)
        {
            if (value != null)
            {
                byte[] pValue = Encoding.UTF8.GetBytes(value);
                byte[] pLength = TypeConvert.Int2Bytes(pValue.Length);
                mSize = mSize + pValue.Length + pLength.Length;
                Array.Resize<byte>(ref mData, mSize);
                pLength.CopyTo(mData, mIndex);
                mIndex += pLength.Length;
                pValue.CopyTo(mData, mIndex);
                mIndex += pValue.Length;
            }
            else
            {
                // A null string is stored as a length of -1 with no payload, which ParseString
                // turns back into null.
                byte[] pLength;
                if (value == String.Empty)
                    pLength = TypeConvert.Int2Bytes(0);
                else
                    pLength = TypeConvert.Int2Bytes(-1);
                mSize = mSize + pLength.Length;
                Array.Resize<byte>(ref mData, mSize);
                pLength.CopyTo(mData, mIndex);
                mIndex += pLength.Length;
            }
            return true;
        }

        internal bool ParseString(ref string value)
        {
            if (mData == null)
                return false;
            // A positive length is followed by that many UTF-8 bytes, 0 means an empty string and
            // -1 means null.
            int length = TypeConvert.Bytes2Int(mData, mIndex);
            byte[] pLength = TypeConvert.Int2Bytes(length);
            int size = pLength.Length;
            if (length > 0)
            {
                mIndex += size;
                value = Encoding.UTF8.GetString(mData, mIndex, length);
                mIndex += length;
            }
            else if (length == 0)
            {
                value = string.Empty;
                mIndex += size;
            }
            else if (length == -1)
            {
                value = null;
                mIndex += size;
            }
            // Any other negative length leaves value and mIndex unchanged and still returns true.
            return true;
        }

        /// <summary>
        /// Same layout as AddString: a length prefix then the raw bytes, with -1 for a null array
        /// and 0 with no payload for an empty one.
        /// </summary>
        internal bool AddBinary(byte[] value)
        {
            if (value != null)
            {
                byte[] pLength = TypeConvert.Int2Bytes(value.Length);
                mSize = mSize + value.Length + pLength.Length;
                Array.Resize<byte>(ref mData, mSize);
                pLength.CopyTo(mData, mIndex);
                mIndex += pLength.Length;
                value.CopyTo(mData, mIndex);
                mIndex += value.Length;
            }
            else
            {
                byte[] pLength = TypeConvert.Int2Bytes(-1);
                mSize = mSize + pLength.Length;
                Array.Resize<byte>(ref mData, mSize);
                pLength.CopyTo(mData, mIndex);
                mIndex += pLength.Length;
            }
            return true;
        }

        internal byte[] ParseBinary()
        {
            if (mData == null)
                return null;
            int count = TypeConvert.Bytes2Int(mData, mIndex);
            byte[] pCount = TypeConvert.Int2Bytes(count);
            int size = pCount.Length;
            mIndex += size;
            if (count == -1)
                return null;
            else
            {
                // Throws when the count runs past the buffer end, e.g. mIndex 8 and count 10 in a
                // 12-byte buffer.
                if (mIndex + count > mData.Length)
                {
                    throw new IndexOutOfRangeException(
                        string.Format(
                        "DataTable has invalid buffer length values. mIndex = {0}, count = {1}, mData.Length = {2}",
                        mIndex, count, mData.Length)
                        );
                }
                byte[] result = new byte[count];
                for (int i = 0; i < count; ++i)
                {
                    result[i] = mData[mIndex + i];
                }
                mIndex += count;
                return result;
            }
        }

        /// <summary>
        /// Returns mData itself, not a copy.
        /// </summary>
        internal byte[] GetBytes()
        {
            return mData;
        }

        /// <summary>
        /// Takes the caller's array as the buffer without copying and rewinds the cursor; a null or
        /// empty array is refused and the previous buffer is kept.
        /// </summary>
        public bool SetBytes(byte[] info)
        {
            if (info == null || info.Length <= 0)
                return false;
            mIndex = 0;
            mSize = 0;
            mData = info;
            return true;
        }
    }
}

using System.Collections.Generic;
using System.Text;

namespace DALMEVIA.PCSuit
{
    /// <summary>
    /// A table in the sub-table layout DataProviderParse sends: a header of type, rows and columns,
    /// then every cell, row by row, as a length and its bytes. Cells are added with AddData and
    /// MakeIndex ends the table; a table read from bytes is indexed at once. A table of type -1
    /// is an error from the phone, reported as RawDataTableException.
    /// </summary>
    internal class RawDataTable
    {
        private readonly SerializeAndUnSerialize mWriter;
        private readonly List<string> mCells = new List<string>();

        internal byte[] mData;
        internal int mType;
        internal int mRows;
        internal int mCols;

        internal RawDataTable(int type, int rows, int cols)
        {
            mType = type;
            mRows = rows;
            mCols = cols;
            mWriter = new SerializeAndUnSerialize();
            mWriter.AddSubTableHeader(type, rows, cols);
        }

        internal RawDataTable(byte[] data)
        {
            mData = data;
            SerializeAndUnSerialize reader = new SerializeAndUnSerialize();
            reader.SetBytes(data);
            reader.ParseSubTableHeader(out mType, out mRows, out mCols);
            for (int i = 0; i < mRows * mCols; i++)
            {
                byte[] cell = reader.ParseBinary();
                mCells.Add(cell == null ? null : Encoding.UTF8.GetString(cell));
            }
            if (mType == -1)
                throw new RawDataTableException(GetString(0, 0), mCols > 1 ? GetString(0, 1) : null);
        }

        internal void AddData(string value)
        {
            mWriter.AddString(value);
            mCells.Add(value);
        }

        internal void AddData(byte[] value)
        {
            mWriter.AddBinary(value);
            mCells.Add(value == null ? null : Encoding.UTF8.GetString(value));
        }

        internal void MakeIndex()
        {
            mData = mWriter.GetBytes();
        }

        internal string GetString(int row, int col)
        {
            return mCells[row * mCols + col];
        }
    }
}

/*
 * Packs the arguments of phone database operations (query, partial query, length query, delete,
 * insert, update) into RawDataTable requests, and unpacks one-column replies. Each builder passes
 * a distinct first constructor argument per operation, appends its fields in a fixed order, and
 * calls MakeIndex last. Nested tables such as projection, arguments and types are embedded through
 * their mData. The array and value builders produce those nested tables, while getOneColResults
 * and getOneColResult read column 0 of a reply.
 */
using System;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Data;

namespace DALMEVIA.PCSuit
{
    /// <summary>
    /// 手机数据库的基本数据操作
    /// </summary>
    class DataBaseAdapter
    {
        /// <summary>
        /// Across this class the constructor's second and third arguments multiply to the number of
        /// AddData calls that follow (1 × 6 here). Adding or removing a field means changing both
        /// the count and the order.
        /// </summary>
        internal static RawDataTable makeQueryDataTable(String Uri, RawDataTable Pro, String Sel,
            RawDataTable Arg, String Ord, RawDataTable Types)
        {
            RawDataTable tRes = new RawDataTable(2, 1, 6);

            tRes.AddData(Uri);
            tRes.AddData(Pro.mData);
            tRes.AddData(Sel);
            tRes.AddData(Arg.mData);
            tRes.AddData(Ord);
            tRes.AddData(Types.mData);
            // MakeIndex runs after every AddData, once the table holds all its fields.
            tRes.MakeIndex();

            return tRes;
        }

        internal static RawDataTable makePartQueryDataTable(String Uri, RawDataTable Pro, String Sel,
            RawDataTable Arg, String Ord, RawDataTable Types, Int32 Start, Int32 Length)
        {
            // The same first six fields as makeQueryDataTable, followed by start and length as
            // decimal text; Start 20 and Length 10 become "20" and "10", giving eight fields in
            // all.
            RawDataTable tRes = new RawDataTable(9, 1, 8);

            tRes.AddData(Uri);
            tRes.AddData(Pro.mData);
            tRes.AddData(Sel);
            tRes.AddData(Arg.mData);
            tRes.AddData(Ord);
            tRes.AddData(Types.mData);
            tRes.AddData(Start.ToString());
            tRes.AddData(Length.ToString());

            tRes.MakeIndex();

            return tRes;
        }

        internal static RawDataTable makeLenQueryDataTable(String Uri, RawDataTable Pro, String Sel, RawDataTable Arg)
        {
            // Only four fields: no order and no types.
            RawDataTable tRes = new RawDataTable(8, 1, 4);

            tRes.AddData(Uri);
            tRes.AddData(Pro.mData);
            tRes.AddData(Sel);
            tRes.AddData(Arg.mData);
            tRes.MakeIndex();

            return tRes;
        }

        internal static RawDataTable makeDeleteDataTable(String Uri, String Sel, RawDataTable Arg)
        {
            // A delete carries no projection, order or types, just Uri, selection and arguments.
            RawDataTable tRes = new RawDataTable(3, 1, 3);

            tRes.AddData(Uri);
            tRes.AddData(Sel);
            tRes.AddData(Arg.mData);
            tRes.MakeIndex();

            return tRes;
        }

        internal static RawDataTable makeInsertDataTable(String Uri, RawDataTable Values, RawDataTable Types)
        {
            RawDataTable tRes = new RawDataTable(4, 1, 3);

            tRes.AddData(Uri);
            tRes.AddData(Values.mData);
            tRes.AddData(Types.mData);
            tRes.MakeIndex();

            return tRes;
        }

        internal static RawDataTable makeUpdateDataTable(string Uri, RawDataTable Values,
            string Sel, RawDataTable Arg, RawDataTable Types)
        {
            RawDataTable tRes = new RawDataTable(5, 1, 5);

            tRes.AddData(Uri);
            tRes.AddData(Values.mData);
            tRes.AddData(Sel);
            tRes.AddData(Arg.mData);
            tRes.AddData(Types.mData);
            tRes.MakeIndex();

            return tRes;
        }

        internal static RawDataTable makeArrayDataTable(string[] items)
        {
            // One row whose width is the item count; an empty array gives a table of width 0, and
            // a null array throws before anything is built.
            RawDataTable tRes = new RawDataTable(1, 1, items.Length);
            for (int i = 0; i < items.Length; i++)
            {
                tRes.AddData(items[i]);
            }
            tRes.MakeIndex();

            return tRes;
        }

        internal static RawDataTable makeArrayDataTable(List<string> list)
        {
            RawDataTable tRes = new RawDataTable(1, 1, list.Count);
            foreach(string item in list)
            {
                tRes.AddData(item);
            }
            tRes.MakeIndex();

            return tRes;
        }

        internal static RawDataTable makeValuesDataTable(string[] key, string[] values)
        {
            // Builds key.Length rows of two fields each, so keys {a,b} with values {1,2} give
            // a,1,b,2. Values must be at least as long as key, since values[i] is read for every
            // key; extra values are ignored.
            RawDataTable tRes = new RawDataTable(1, key.Length, 2);

            for (int i = 0; i < key.Length; i++)
            {
                tRes.AddData(key[i]);
                tRes.AddData(values[i]);
            }
            tRes.MakeIndex();

            return tRes;
        }

        internal static RawDataTable makeValuesDataTable(Hashtable table)
        {
            // Hashtable enumeration order is not defined, so the row order may differ from
            // insertion order. The casts throw if a key or value is not a string.
            RawDataTable tRes = new RawDataTable(1, table.Count, 2);
            foreach (DictionaryEntry entry in table)
            {
                tRes.AddData((string)entry.Key);
                tRes.AddData((string)entry.Value);
            }
            tRes.MakeIndex();

            return tRes;
        }

        internal const String ELM_BYTES = "bytes";
        internal const String ELM_STRING = "string";

        /// <summary>
        /// Rebuilds a table from the reply bytes and collects column 0 of each of its mRows rows;
        /// other columns are ignored.
        /// </summary>
        internal static List<string> getOneColResults(byte[] data)
        {
            List<string> tRes = new List<string>();
            RawDataTable tData = new RawDataTable(data);
            for (int i = 0; i < tData.mRows; i++)
            {
                tRes.Add(tData.GetString(i, 0));
            }

            return tRes;
        }

        /// <summary>
        /// Reads only row 0, column 0 and parses it with int.Parse, so a reply whose first cell is
        /// not integer text throws FormatException to the caller.
        /// </summary>
        internal static int getOneColResult(byte[] data)
        {
            RawDataTable tData = new RawDataTable(data);
            return int.Parse(tData.GetString(0, 0));
        }
    }
}

/*
 * Turns data-provider operations (query, paged query, insert, update, delete, SMS, thumbnails,
 * e-books, FTP, APK and system commands) into byte messages built with SerializeAndUnSerialize,
 * and sends finished messages over a TCP connection that ConnectionMgr supplies once, at
 * construction, for the given ITCPReceiver. Each builder starts a fresh serializer in mTable and
 * writes a header through AddHeader, passing the caller's messageID by reference. It then appends
 * string or binary fields in a fixed order, and array or DataTable arguments are first packed by
 * the InitSubTable overloads into nested sub-table blocks. The ParseSubTable overloads read such
 * blocks back in the same order. Builders only return bytes; SendData transmits them through the
 * connection held in mClient. Several builders signal rejected input by setting messageID to -1
 * and returning null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using CoreUtils.Network.TCP;
using System.Net.Sockets;
using DALMEVIA.PCSuit.Network.ConnectionService;
using System.Configuration;


namespace DALMEVIA.PCSuit
{
    /// <summary>
    /// 数据提供者Parse
    /// </summary>
    internal partial class DataProviderParse
    {
        #region 字段
        /// <summary>
        /// Callback object handed to ConnectionMgr when the connection is created. Being readonly,
        /// it is set only in the constructor, and CreateConnection refuses a null value with a
        /// ConnectionException.
        /// </summary>
        private readonly ITCPReceiver mReceiver;

        /// <summary>
        /// Connection used by SendData, StopConnection and Close. It is assigned once in
        /// CreateConnection and never cleared, so after construction succeeds it is non-null, and
        /// SendData relies on that.
        /// </summary>
        private ITCPConnection mClient;

        /// <summary>
        /// Serializer for the message being built. Every builder replaces it with a new instance
        /// before writing, so it holds only the most recent message and nothing carries over
        /// between calls; builders share it and so must not run at the same time on one instance.
        /// </summary>
        private SerializeAndUnSerialize mTable;

        #endregion


        #region 构造函数
        /// <summary>
        ///  该类的构造函数
        /// </summary>
        /// <param name="receiver">CallBack类的对象,必须实现ITCPReceiver接口</param>
        internal DataProviderParse(ITCPReceiver receiver)
        {
            // Any failure while connecting aborts construction. A ConnectionException is rethrown
            // after stopping any connection already assigned, a ConfigurationErrorsException
            // passes through as is, and anything else is replaced by a plain Exception whose
            // message carries the original message and stack trace as text.
            try
            {
                this.mReceiver = receiver;
                // Must come after mReceiver is set, because CreateConnection reads it and throws a
                // ConnectionException when it is null.
                this.CreateConnection();
            }
            catch (ConnectionException)
            {
                if (this.mClient != null)
                {
                    this.mClient.Stop();
                }
                // A plain throw keeps the original ConnectionException and its stack, so callers
                // can still catch that type.
                throw;
            }
            catch (ConfigurationErrorsException)
            {
                // Caught separately so a configuration error reaches the caller with its own type
                // instead of falling into the general handler below.
                throw;
            }
            catch (Exception err)
            {
                if (this.mClient != null)
                {
                    this.mClient.Stop();
                }
                // The new Exception has no inner exception; only the text survives. An exception
                // already wrapped by CreateConnection's general handler is wrapped again here, so
                // its message then holds two "Stack: " sections.
                throw new Exception(err.Message + "Stack: " + err.StackTrace);
            }
        }

        #endregion
        #region 公共方法


        /// <summary>
        /// 断开连接
        /// </summary>
        internal void StopConnection()
        {
            //首先停止实际发送和接收线程
            if (this.mClient == null)
                return;
            // Errors from Stop are logged through TCPLog and swallowed, so this call does not
            // throw. mClient stays set, so a second call stops it again.
            try
            {
                this.mClient.Stop();
            }
            catch (Exception ex)
            {
                TCPLog.e(ex.Message + ex.StackTrace);
            }
        }

        #endregion
        #region
        /// <summary>
        /// 创建通道
        /// </summary>
        private void CreateConnection()
        {
            try
            {
                // Checked first so that ConnectionMgr is never asked for a connection without a
                // callback.
                if (this.mReceiver == null)
                {
                    throw new ConnectionException("UNknown exception");
                }
                // ConnectionMgr is reached through its GetInstance accessor. A null result is
                // treated below as a failed connection.
                this.mClient = ConnectionMgr.GetInstance().GetConnection(this.mReceiver);
                if (this.mClient == null)
                {
                    throw new ConnectionException("Connection Fail");
                }
            }
            catch (ConnectionException)
            {
                // Stop runs only if mClient already holds a connection when the exception arrives.
                // On the null-result path above there is nothing to stop.
                if (this.mClient != null)
                {
                    this.mClient.Stop();
                }
                throw;
            }
            catch (ConfigurationErrorsException)
            {
                // Rethrown untouched, so the constructor's own ConfigurationErrorsException
                // handler sees the same type.
                throw;
            }
            catch (Exception ex)
            {
                if (this.mClient != null)
                {
                    this.mClient.Stop();
                }
                // Replaces the exception with a plain Exception that carries the message and stack
                // trace as text. The constructor's general handler then wraps it once more.
                throw new Exception(ex.Message + "Stack: " + ex.StackTrace);
            }
        }
        /// <summary>
        /// 挂起连接
        /// </summary>
        internal void Close()
        {
            // Unlike StopConnection, this rethrows a failure in Stop, wrapped in an Exception with
            // the original as its inner exception. It does nothing when there is no connection,
            // and mClient is not cleared.
            try
            {
                if (this.mClient != null)
                {
                    this.mClient.Stop();
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message, ex);
            }
        }

        #endregion
        #region 子表内部处理


        /// <summary>
        /// 初始化子表,单列数据
        /// </summary>
        /// <param name="values"></param>
        /// <returns></returns>
        private byte[] InitSubTable(string[] values)
        {
            // A null array yields null rather than an empty block, and callers pass that null
            // straight to AddBinary. An empty array still produces a header with zero fields.
            if (values == null)
                return null;
            SerializeAndUnSerialize st = new SerializeAndUnSerialize();
            // The sub-table header is query type 1, one row, and one field per value. Example:
            // {"a", "b", "c"} becomes header (1, 1, 3) followed by the strings "a", "b", "c" in
            // order.
            int subTableQueryType = 1;
            int subTableRowCount = 1;
            int fieldsLen = values.Length;
            st.AddSubTableHeader(subTableQueryType, subTableRowCount, fieldsLen);
            foreach (string s in values)
            {
                st.AddString(s);
            }
            return st.GetBytes();
        }

        /// <summary>
        /// 初始化字表,双列数据
        /// </summary>
        /// <param name="names"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        private byte[] InitSubTable(string[] names, string[] values)
        {
            // Mismatched lengths yield null instead of truncating, so a name is never sent without
            // its value; the null block then goes to AddBinary.
            if (names == null || values == null || names.Length != values.Length)
                return null;
            SerializeAndUnSerialize st = new SerializeAndUnSerialize();
            int subTableQueryType = 1;
            // Here each pair is a row of two fields. Example: names {"x", "y"} with values {"1",
            // "2"} give header (1, 2, 2) and then "x", "1", "y", "2", with the name before the
            // value in each row.
            int subTableRowCount = values.Length;
            int fieldsLen = 2;
            st.AddSubTableHeader(subTableQueryType, subTableRowCount, fieldsLen);
            for (int i = 0; i < subTableRowCount; ++i)
            {
                st.AddString(names[i]);
                st.AddString(values[i]);
            }
            return st.GetBytes();
        }

        /// <summary>
        /// 解析双列子表
        /// </summary>
        /// <param name="data"></param>
        /// <param name="names"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        private bool ParseSubTable(byte[] data, ref string[] names, ref string[] values)
        {
            // A null block returns false and leaves names and values as the caller passed them.
            if (data == null)
                return false;
            var st = new SerializeAndUnSerialize();
            st.SetBytes(data);
            int subQueryType;
            int subRowCount;
            int fieldsLen;
            // Query type and field count are read to get past the header but are not used. The
            // loop reads exactly rowCount name/value pairs, matching the two-column InitSubTable
            // layout.
            st.ParseSubTableHeader(out subQueryType, out subRowCount, out fieldsLen);
            // The caller's arrays are replaced, not filled, so their previous contents and lengths
            // do not matter.
            names = new string[subRowCount];
            values = new string[subRowCount];

            for (int i = 0; i < subRowCount; ++i)
            {
                st.ParseString(ref names[i]);
                st.ParseString(ref values[i]);
            }
            return true;
        }

        /// <summary>
        /// 解析单列子表
        /// </summary>
        /// <param name="data"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        private bool ParseSubTable(byte[] data, ref string[] values)
        {
            // A null block returns false and leaves values untouched.
            if (data == null)
                return false;
            var st = new SerializeAndUnSerialize();
            st.SetBytes(data);
            int subQueryType;
            int subRowCount;
            int fieldsLen;
            st.ParseSubTableHeader(out subQueryType, out subRowCount, out fieldsLen);
            // Single-column blocks put all values in one row, so the value count comes from the
            // field count, not the row count. This mirrors InitSubTable(string[]), whose header is
            // (1, 1, values.Length).
            values = new string[fieldsLen];

            for (int i = 0; i < fieldsLen; ++i)
            {
                st.ParseString(ref values[i]);
            }
            return true;
        }

        /// <summary>
        /// 数据双列子表初始化
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private byte[] InitSubTable(DataTable dt)
        {
            if (dt == null)
                return null;
            var st = new SerializeAndUnSerialize();
            int subTableQueryType = 1;
            // The header carries the table's row and column counts. Column names and types are not
            // written, only cell data.
            int subTableRowCount = dt.Rows.Count;
            int fieldsLen = dt.Columns.Count;
            st.AddSubTableHeader(subTableQueryType, subTableRowCount, fieldsLen);
            for (int i = 0; i < subTableRowCount; ++i)
            {
                // Cells go out row by row. Example: a 2x3 table gives header (1, 2, 3) and six
                // binary fields in the order r0c0, r0c1, r0c2, r1c0, r1c1, r1c2, each converted by
                // TypeConvert.BinaryObjectToBytes.
                for (int j = 0; j < fieldsLen; ++j)
                {
                    //需要将数据对象序列化为字节进行传送，为了扩展性好，比如支持BLOB等类型
                    st.AddBinary(TypeConvert.BinaryObjectToBytes(dt.Rows[i][j]));
                }
            }
            return st.GetBytes();
        }

        /// <summary>
        /// 解析数据双列子表
        /// </summary>
        /// <param name="data"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        private bool ParseSubTable(byte[] data, ref DataTable dt)
        {
            if (data == null)
                return false;
            var st = new SerializeAndUnSerialize();
            st.SetBytes(data);
            int subQueryType;
            int subRowCount;
            int fieldsLen;
            st.ParseSubTableHeader(out subQueryType, out subRowCount, out fieldsLen);
            // Builds a new table and replaces the caller's reference; the caller's old table is
            // not modified.
            dt = new DataTable();
            // Rows are added first and columns afterwards. DataTable allows this, and each new
            // column's cells take its default value until they are filled below.
            for (int i = 0; i < subRowCount; ++i)
            {
                var dr = dt.NewRow();
                dt.Rows.Add(dr);
            }
            for (int i = 0; i < fieldsLen; ++i)
            {
                // Columns are added with no name or type, so DataTable gives them its generated
                // default names. The original column names are not in the block.
                dt.Columns.Add();
            }
            for (int i = 0; i < subRowCount; ++i)
            {
                // Cells are read in the same row-major order in which InitSubTable(DataTable)
                // writes them. Each cell holds whatever ParseBinary returns, with no further
                // conversion.
                for (int j = 0; j < fieldsLen; ++j)
                {

                    //读出列的对象
                    dt.Rows[i][j] =
                        st.ParseBinary();

                }
            }

            return true;
        }

        #endregion
        #region 发送数据


        /// <summary>
        /// 发送客户端数据给手机端
        /// </summary>
        /// <param name="data">需要发送的数据</param>
        /// <returns>1　成功</returns>
        internal int SendData(byte[] data)
        {
            // A null message throws NoNullAllowedException from System.Data before the connection
            // is touched.
            if (data == null)
            {
                throw new NoNullAllowedException();
            }
            // mClient is taken to be non-null here, because the constructor throws rather than
            // leaving it unset.
            bool ret = this.mClient.Send(data);
            // When the method returns at all, it returns 1. A false result from Send becomes a
            // ConnectionException, so callers detect failure by exception.
            if (ret)
            {
                return 1;
            }
            else
            {
                throw new ConnectionException("Lost of Connection");
            }
        }
        /// <summary>
        /// Query 方法,
        /// 说明:调用方需要设置本级通道的回调参数
        /// </summary>
        /// <param name="uri">URi 这个是用于区分数据内容的uri</param>
        /// <param name="projection">查询列名,为null时查询全部的列,对应多列数据</param>
        /// <param name="selection">查询条件</param>
        /// <param name="args">选择参数,对应多列数据</param>
        /// <param name="order">排序顺序</param>
        /// <param name="dataTypes">数据类型，列出每一列期望的数据返回值类型</param>
        /// <param name="qID">产生的 数据交换流水号</param>
        /// <returns></returns>
        internal byte[] Query(string uri, string[] projection, string selection, string[] args,
                                        string order, string[] dataTypes, ref int qID)
        {
            try
            {
                // Fresh serializer for each message; anything left in mTable from an earlier call
                // is discarded.
                this.mTable = new SerializeAndUnSerialize();
                int messageType = 2;
                int fieldsCount = 6;
                // Header for message type 2: one row of six fields, matching the six Add calls
                // below. qID is passed by reference, so whatever AddHeader leaves in it reaches
                // the caller.
                mTable.AddHeader(ref qID, messageType, 1, fieldsCount);
                mTable.AddString(uri);
                // Each array becomes a single-row sub-table embedded as a binary field; a null
                // array becomes a null field.
                mTable.AddBinary(InitSubTable(projection));
                mTable.AddString(selection);
                mTable.AddBinary(InitSubTable(args));
                mTable.AddString(order);
                mTable.AddBinary(InitSubTable(dataTypes));
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                // Rethrown unchanged so callers can still catch ConnectionException. Every other
                // error is logged with its stack and rethrown as an Exception with the original as
                // its inner exception; every builder below follows the same pattern.
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message,ex);
            }
        }

        /// <summary>
        /// 拉取指定行数的数据，用来分段传输
		/// 说明:调用方需要设置本级通道的回调参数
        /// </summary>
        /// <param name="uri">URi 这个是用于区分数据内容的uri</param>
        /// <param name="projection">查询列名,为null时查询全部的列,对应多列数据</param>
        /// <param name="selection">查询条件</param>
        /// <param name="args">选择参数,对应多列数据</param>
        /// <param name="order">排序顺序</param>
        /// <param name="dataTypes">数据类型，列出每一列期望的数据返回值类型</param>
        /// <param name="qID">产生的 数据交换流水号</param>
        /// <param name="startIndex">起始索引</param>
        /// <param name="length">长度</param>
        /// <returns></returns>
        internal byte[] Query(string uri, string[] projection, string selection, string[] args,
                                        string order,string[] dataTypes, ref int qID,int startIndex,int length)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                // Same layout as Query, but with type 9 and two more fields, eight in all.
                // startIndex and length are sent as strings from ToString; for example, 20 and 50
                // become "20" and "50".
                int messageType = 9;
                int fieldsCount = 8;
                mTable.AddHeader(ref qID, messageType, 1, fieldsCount);
                mTable.AddString(uri);
                mTable.AddBinary(InitSubTable(projection));
                mTable.AddString(selection);
                mTable.AddBinary(InitSubTable(args));
                mTable.AddString(order);
                mTable.AddBinary(InitSubTable(dataTypes));
                mTable.AddString(startIndex.ToString());
                mTable.AddString(length.ToString());
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// 修改动作，datatable实际上就是列名+值
        /// 说明:调用方需要设置本级通道的回调参数
        /// </summary>
        /// <param name="uri">指定的URI</param>
        /// <param name="keysValue">修改列名</param> 
        /// <param name="where">修改条件</param>
        /// <param name="args">修改参数,对应多列数据</param>
        /// <param name="dataTypes">数据类型，列出每一列期望的数据返回值类型</param>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] Update(string uri, DataTable keysValue, string where, DataTable args,
                                            DataTable dataTypes,ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();    
                // Only the empty string is rejected, so a null uri or where passes this check.
                // Rejection sets messageID to -1 and returns null before any header is written,
                // leaving the fresh serializer empty.
                if (uri == string.Empty ||where == string.Empty)
                {
                    messageID = -1;
                    return null;
                }
                // Type 5, one row of five fields: uri, the keysValue block, where, the args block
                // and the dataTypes block. Each DataTable is serialized cell by cell by
                // InitSubTable(DataTable), and a null table becomes a null field.
                mTable.AddHeader(ref messageID, 5, 1, 5);
                mTable.AddString(uri);
                mTable.AddBinary(InitSubTable(keysValue));//内容请求列名+值
                mTable.AddString(where);
                mTable.AddBinary(InitSubTable(args));
                mTable.AddBinary(InitSubTable(dataTypes));
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }
        /// <summary>
        ///  删除动作
        /// 说明:调用方需要设置本级通道的回调参数
        /// </summary>
        /// <param name="uri">URI  指定的URI</param>
        /// <param name="where">Cursor 的删除条件</param>
        /// <param name="selectionArgs">删除参数,对应多列数据</param>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] Delete(string uri, string where,string[] selectionArgs,ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                // Type 3, one row of three fields. There is no empty-string check here, so an
                // empty uri or where is written as is.
                mTable.AddHeader(ref messageID, 3, 1, 3);
                mTable.AddString(uri);
                mTable.AddString(where);
                mTable.AddBinary(InitSubTable(selectionArgs));
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// 参数中 value 为空就会删除该项
        /// </summary>
        /// <param name="keys"></param>
        /// <param name="values"></param>
        /// <param name="dataTypes"></param>
        private void RemoveNullValues(ref string[] keys, ref string[] values, ref string[] dataTypes)
        {
            // Entries are kept or dropped by looking only at values; keys and a non-null dataTypes
            // must each have at least values.Length entries, or the copy below goes out of range.
            int count = 0;
            // Counting first sizes the temporary arrays exactly. A null values array throws a
            // NullReferenceException here. Insert rules that out beforehand, but Update with
            // isRemoveNull set does not, and its general handler then logs and wraps the error.
            foreach (string s in values)
            {
                if (s != null)
                    count++;
            }

            string[] keysTemp = new string[count];
            string[] valuesTemp = new string[count];
            string[] dataTypesTemp = new string[count];

            int sum = 0;

            // Surviving entries keep their original order. Example: keys {a, b, c}, values {"1",
            // null, "3"} and dataTypes {t1, t2, t3} give count 2, keys {a, c}, values {"1", "3"}
            // and dataTypes {t1, t3}. Keys beyond values.Length are dropped.
            for (int i = 0; i < values.Length; ++i)
            {
                if (values[i] != null)
                {
                    keysTemp[sum] = keys[i];
                    valuesTemp[sum] = values[i];
                    if (dataTypes != null)
                        dataTypesTemp[sum] = dataTypes[i];
                    sum++;
                }
            }

            // Resizing through ref gives the caller's variables arrays of the new length. When
            // every value is null, count is 0 and all become empty, which Insert and Update then
            // reject.
            Array.Resize<string>(ref keys, count);
            Array.Resize<string>(ref values, count);
            keysTemp.CopyTo(keys, 0);
            valuesTemp.CopyTo(values, 0);
            // A null dataTypes stays null and is sent as a null sub-table.
            if (dataTypes != null)
            {
                Array.Resize<string>(ref dataTypes, count);
                dataTypesTemp.CopyTo(dataTypes, 0);
            }

            return;
        }

        /// <summary>
        /// 插入动作 插入列名+值
        /// 说明:调用方需要设置本级通道的回调参数
        /// </summary>
        /// <param name="uri">uri 指定的URI</param>
        /// <param name="keys">列名</param>
        /// <param name="values">值</param>
        /// <param name="dataTypes">数据类型，列出每一列期望的数据返回值类型</param>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] Insert(string uri, string[] keys, string[] values, string[] dataTypes, ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                // An empty uri, or missing keys or values, returns null with messageID -1 before
                // anything is written. This test does not catch a null uri.
                if (uri == string.Empty || keys == null || values == null)
                {
                    messageID = -1;
                    return null;
                }
                //如果参数中有null项删除该项
                RemoveNullValues(ref keys, ref values,ref dataTypes);
                //插入后,没有数据可插入
                if (keys == null || keys.Length==0 || values == null || values.Length == 0)
                {
                    // Reached when every value was null, leaving nothing to insert.
                    messageID = -1;
                    return null;
                }
                // Type 4, one row of three fields: uri, the name/value block and the dataTypes
                // block. After RemoveNullValues, keys and values have equal length, so
                // InitSubTable(keys, values) does not return null here.
                mTable.AddHeader(ref messageID, 4, 1, 3);
                mTable.AddString(uri);
                mTable.AddBinary(InitSubTable(keys,values));
                mTable.AddBinary(InitSubTable(dataTypes));
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// 插入动作，插入列名+值
        /// 说明:调用方需要设置本级通道的回调参数
        /// </summary>
        /// <param name="uri">指定的URI</param>
        /// <param name="dt">要插入的列和值</param>
        /// <param name="dataTypes">数据类型，列出每一列期望的数据返回值类型</param>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] Insert(string uri, DataTable dt,DataTable dataTypes, ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                // Only dt must be present; a null dataTypes table becomes a null field.
                if (uri == string.Empty || dt == null)
                {
                    messageID = -1;
                    return null;
                }
                // Same type 4 and field count as the string-array Insert, but the pair block
                // carries every cell of the table as a binary field instead of name and value
                // strings.
                mTable.AddHeader(ref messageID, 4, 1, 3);
                mTable.AddString(uri);
                mTable.AddBinary(InitSubTable(dt));
                mTable.AddBinary(InitSubTable(dataTypes));
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// 发送修改动作 key和values 均为string的列名+值
        /// 说明:调用方需要设置本级通道的回调参数
        /// </summary>
        /// <param name="uri">指定的URI</param>
        /// <param name="keys">修改列的列名</param> 
        /// <param name="values">修改列的值</param> 
        /// <param name="where">修改条件</param>
        /// <param name="selectionArgs">修改参数,对应多列数据</param>
        /// <param name="dataTypes">数据类型，列出每一列期望的数据返回值类型</param>
        /// <param name="messageID">传出的流水号</param>
        /// <param name="isRemoveNull">如果参数中有null项删除该项的标志</param>
        /// <returns></returns>
        internal byte[] Update(string uri,string[] keys, string[] values,string where, string[] selectionArgs,
                                    string[] dataTypes, ref int messageID,bool isRemoveNull)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                // Same empty-string rule as the DataTable Update: a null uri or where is not
                // rejected here.
                if (uri == string.Empty || where == string.Empty)
                {
                    messageID = -1;
                    return null;
                }
                //如果参数中有null项删除该项
                if (isRemoveNull)
                {
                    // Without isRemoveNull, null values are sent as given. If keys and values then
                    // differ in length, InitSubTable(keys, values) yields a null block for the
                    // pair field.
                    RemoveNullValues(ref keys, ref values, ref dataTypes);
                }
                //更新后,没有数据可更新
                if (keys == null || keys.Length == 0 || values == null || values.Length == 0)
                {
                    messageID = -1;
                    return null;
                }
                // Same type 5, five-field layout as the DataTable Update, with keys and values as
                // a two-column string block.
                mTable.AddHeader(ref messageID, 5, 1, 5);
                mTable.AddString(uri);
                mTable.AddBinary(InitSubTable(keys, values));//内容请求列名+值
                mTable.AddString(where);
                mTable.AddBinary(InitSubTable(selectionArgs));
                mTable.AddBinary(InitSubTable(dataTypes));
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }
        /// <summary>
        /// system notification
        /// 说明:调用方需要设置本级通道的回调参数
        /// </summary>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] SendSystemNotification(ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                // Type 0, one row with a single fixed string field; only messageID varies between
                // calls.
                mTable.AddHeader(ref messageID, 0, 1, 1);
                mTable.AddString("system connection");
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }
        /// <summary>
        /// request system info
        /// 说明:调用方需要设置本级通道的回调参数
        /// </summary>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] RequestSystemInfo(ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                // Header only, with zero rows and zero fields; the message has no payload.
                mTable.AddHeader(ref messageID, 10000, 0, 0);
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }
        /// <summary>
        /// 发送停止服务命令
        /// 说明:调用方需要设置本级通道的回调参数
        /// </summary>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] SendServicesStopCommand(ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                // Like RequestSystemInfo, a header with no rows or fields; only the type, 100000,
                // differs.
                mTable.AddHeader(ref messageID, 100000, 0, 0);
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }
        /// <summary>
        /// send apk install command
        /// 说明:调用方需要设置本级通道的回调参数
        /// </summary>
        /// <param name="path">the path of apk</param>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] SendApkInstallCommand(string path , ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                // Type 801, one row holding only the path string. The path is not checked, so a
                // null or empty value goes to AddString as is.
                mTable.AddHeader(ref messageID, 801, 1, 1);
                mTable.AddString(path);
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }
        /// <summary>
        /// send apk uninstall command
        /// 说明:调用方需要设置本级通道的回调参数
        /// </summary>
        /// <param name="packageName">the name of package</param>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] SendApkUnInstallCommand(string packageName, ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                // Mirrors the install command, with type 802 and the package name as the single
                // field.
                mTable.AddHeader(ref messageID, 802, 1, 1);
                mTable.AddString(packageName);
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }
        /// <summary>
        /// 扫描SD卡上的文件
        /// </summary>
        /// <param name="filePath">文件的路径</param>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] ScanSDCardFile(string filePath, ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                // Type 400, with the file path as the only string field; there is no input check.
                mTable.AddHeader(ref messageID, 400, 1, 1);
                mTable.AddString(filePath);
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// 设置壁纸
        /// </summary>
        /// <param name="path">壁纸的路径</param>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] SetWallpaper(string path , ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                // Type 602, with the path as the single field.
                mTable.AddHeader(ref messageID, 602, 1, 1);
                mTable.AddString(path);
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// 获取视频缩略图
        /// </summary>
        /// <param name="ids">视频的id</param>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] GetVideoThumbnail(string[] ids, ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                // ids must be non-null: a null array throws here, and the general handler logs and
                // wraps the error. The header declares one row with one field per id; for example,
                // three ids give (1, 3), and an empty array gives a header with no fields.
                int length = ids.Length;
                mTable.AddHeader(ref messageID, 401, 1,length);
                
                foreach (string id in ids)
                {
                    mTable.AddString(id);
                }
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// 获取图片缩略图
        /// </summary>
        /// <param name="ids">图片的id</param>
        /// <param name="paths">图片的路径</param>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] GetImageThumbnail(string[] ids,string[] paths, ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                int length = ids.Length;
                // Unlike the video request, each id/path pair is its own row: the header declares
                // ids.Length rows of two fields. Example: two ids and two paths give (2, 2), then
                // id0, path0, id1, path1.
                mTable.AddHeader(ref messageID, 601,
                                length, 2);

                // The loop stops at the end of the shorter array, so no index goes out of range
                // when paths has fewer entries than ids.
                for (int i = 0; i < ids.Length && i < paths.Length; i++)
                {
                    mTable.AddString(ids[i]); 
                    mTable.AddString(paths[i]); 
                }
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="address">收件人号码</param>
        /// <param name="body">正文</param>
        /// <param name="date">时间</param>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] SMSSend(string address, string body, DateTime date, ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                // Only an empty address is rejected; body is not checked.
                if (address == string.Empty)
                {
                    messageID = -1;
                    return null;
                }
                mTable.AddHeader(ref messageID, 10, 1, 3);
                mTable.AddString(address);
                mTable.AddString(body);
                // The send time travels as milliseconds relative to
                // TypeConvert.GetStandardLocalTime(). Example: a date 1.5 s after that reference
                // gives 1500, and a date before it gives a negative value. The double is formatted
                // with ToString in the current culture, so fractions may appear.
                TimeSpan ts = date - TypeConvert.GetStandardLocalTime();
                mTable.AddString(ts.TotalMilliseconds.ToString());
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// 重发短信
        /// </summary>
        /// <param name="id">短信ID</param>
        /// <param name="address">收件人号码</param>
        /// <param name="body">正文</param>
        /// <param name="date">时间</param>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] SMSReSend(string id, string address, string body,DateTime date, ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                if (address == string.Empty)
                {
                    messageID = -1;
                    return null;
                }
                // Type 12, one row of four fields: the id of the message being resent comes first,
                // then the same address, body and time fields as in SMSSend.
                mTable.AddHeader(ref messageID, 12, 1, 4);
                mTable.AddString(id); 
                mTable.AddString(address);
                mTable.AddString(body);
                TimeSpan ts = date- TypeConvert.GetStandardLocalTime();
                // Same time encoding as SMSSend: the millisecond offset from GetStandardLocalTime,
                // as a string.
                mTable.AddString(ts.TotalMilliseconds.ToString());
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// set the contact's photo
        /// 说明:调用方需要设置本级通道的回调参数
        /// </summary>
        /// <param name="peopleId">联系人的ID</param>
        /// <param name="photo">头像的数据</param>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] SetPhoto(string peopleId, Byte[] photo, ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                // Type 80, one row of two fields. The photo bytes go in as a raw binary field, not
                // wrapped in a sub-table.
                mTable.AddHeader(ref messageID, 80, 1, 2);
                mTable.AddString(peopleId);
                mTable.AddBinary(photo);
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Get the existing e-books in the scan directory
        /// 说明:调用方需要设置本级通道的回调参数
        /// </summary>
        /// <param name="scanDirectory">Scan directory</param>
        /// <param name="extensions">Scan file extensions</param>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] GetEBooks(string[] scanDirectory, string[] extensions, ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                int fieldLength = 2;
                // Type 701, two fields, each a single-row sub-table; a null array gives a null
                // field.
                mTable.AddHeader(ref messageID, 701, 1, fieldLength);
                mTable.AddBinary(InitSubTable(scanDirectory));
                mTable.AddBinary(InitSubTable(extensions));
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Edit the e-book item
        /// 说明:调用方需要设置本级通道的回调参数
        /// </summary>
        /// <param name="sourPath">Sour path</param>
        /// <param name="newPath">New path</param>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] EditEBookItem(string sourPath, string newPath, ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                int fieldLength = 2;
                // Type 702, one row of two fields, with the source path written before the new
                // path.
                mTable.AddHeader(ref messageID, 702, 1, fieldLength);
                mTable.AddString(sourPath);
                mTable.AddString(newPath);
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Start FTP Server
        /// 说明:调用方需要设置本级通道的回调参数
        /// </summary>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] StartFtpServer(ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                int fieldLength = 0;
                // Header only, type 901, with no rows or fields.
                mTable.AddHeader(ref messageID, 901, 0, fieldLength);
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }

        /// <summary>
        /// Stop FTP Server
        /// 说明:调用方需要设置本级通道的回调参数
        /// </summary>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] StopFtpServer(ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                int fieldLength = 0;
                // Same empty header as StartFtpServer, with type 902.
                mTable.AddHeader(ref messageID, 902, 0, fieldLength);
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }
        
        /// <summary>
        /// Delete the e-book items
        /// 说明:调用方需要设置本级通道的回调参数
        /// </summary>
        /// <param name="sourPath">Sour path</param>
        /// <param name="messageID">传出的流水号</param>
        /// <returns></returns>
        internal byte[] DeleteEBookItem(string[] sourPath, ref int messageID)
        {
            try
            {
                this.mTable = new SerializeAndUnSerialize();
                // sourPath must be non-null. As in GetVideoThumbnail, the paths form one row with
                // one string field per path, not a sub-table; for example, two paths give header
                // (1, 2) followed by both strings.
                int length = sourPath.Length;
                mTable.AddHeader(ref messageID, 703,
                                    1, length);
                foreach (string path in sourPath)
                {
                    mTable.AddString(path);
                }
                return mTable.GetBytes();
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[Provider]", ex.Message + " stack:" + ex.StackTrace);
                throw new Exception(ex.Message, ex);
            }
        }
        #endregion


    }
}

/*
 * Talks to a remote peer over a TCP connection that is obtained once, at construction, sending
 * stream commands and unpacking the frames that come back. A request (RemoteWriteStream or
 * RemoteReadStream) increments the message id and stores the error callback. It then queues a pool
 * thread that frames the command in SendStreamCmd and sends it through SendData. Send failures are
 * logged and reported through OnError. Incoming frames reach OnData, because this object is handed
 * to ConnectionMgr as the receiver; they are decoded in the same field order and dispatched by
 * type. Write-stream frames open a file and append to it, and Close stops the connection and
 * releases that file.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;

using CoreUtils.Network.TCP;

using DALMEVIA.PCSuit.Network.ConnectionService;
using List = System.Collections.ArrayList;
using Dic = System.Collections.Hashtable;

namespace DALMEVIA.PCSuit
{


    internal class StreamProviderParse : ITCPReceiver
    {
        /// <summary>
        /// Frame type codes; OnData acts only on these two values.
        /// </summary>
        private const int TYPE_READ_STREAM = 104;
        private const int TYPE_WRITE_STREAM = 103;
        //=============================================================
        private ITCPConnection mClient = null;
        /// <summary>
        /// Target of incoming write-stream frames. A frame with total 0 or less opens it, and it
        /// stays open across frames until the next such frame or Close.
        /// </summary>
        private FileStream mWritefile = null;
        /// <summary>
        /// Message id put in each outgoing command. Each request adds one before queuing, and the
        /// queued thread sends whatever value the field holds when it runs.
        /// </summary>
        private int mCurrentmessageId = 0;
        /// <summary>
        /// Only the latest request's callback is kept, so every later failure, including ones from
        /// incoming frames, goes to whoever asked last.
        /// </summary>
        private ErrorCallback mErrorcallback = null;
        //=============================================================
        internal StreamProviderParse()
        {
            // CreateConnection throws when no connection is obtained, so a constructed instance
            // always has a non-null mClient.
            CreateConnection();
        }

        ~StreamProviderParse()
        {
            // Stops the connection and closes any open write file when the object is collected
            // without an explicit Close.
            Close();
        }
        //=============================================================
        internal bool RemoteWriteStream(ErrorCallback errcallback)
        {
            mCurrentmessageId++;
            mErrorcallback = errcallback;
            // Returns true as soon as the work is queued; whether the send succeeds is known only
            // through the error callback.
            ThreadPool.QueueUserWorkItem(new WaitCallback(RemoteWriteStreamThread));
            return true;
        }

        private void RemoteWriteStreamThread(object obj)
        {
            try
            {
                // The request carries total and current 0, a one-space path and one zero byte as
                // data; any reply arrives separately through OnData.
                SendStreamCmd(mCurrentmessageId, TYPE_WRITE_STREAM, 0, 0, " ", new byte[1]);
            }
            catch (Exception e)
            {
                LogEx.TRACE("[Provider]", "RemoteWriteStream Exception:" + e.Message);
                // ConnectionException from SendData and the rewrapped errors from SendStreamCmd
                // both end here as SEND_ERROR.
                OnError(ErrorCodes.SEND_ERROR);
            }
        }

        private void OnWriteStream(int msgid, int total, int current, string remotefile, byte[] filedatabytes)
        {
            try
            {
                // A frame with total 0 or less starts a file: any file still open is closed, the
                // frame's path is created or truncated (FileMode.Create), and the frame's own data
                // is then written too.
                if (total <= 0)
                {
                    if (mWritefile != null)
                    {
                        mWritefile.Close();
                    }
                    mWritefile = File.Open(remotefile, FileMode.Create);
                }
                // Frames that arrive before any starting frame, or after Close, are dropped.
                if (mWritefile == null)
                {
                    return;
                }
                mWritefile.Write(filedatabytes, 0, filedatabytes.Length);
                // Flushed after every frame, so the file holds all data received so far without
                // waiting for Close.
                mWritefile.Flush();
            }
            catch (Exception e)
            {
                LogEx.TRACE("[Provider]", "OnWriteStream Exception:" + e.Message);
                OnError(ErrorCodes.ERROR_IN_ONDATA);
            }
        }

        //=============================================================

        internal bool RemoteReadStream(ErrorCallback errcallback)
        {
            mCurrentmessageId++;
            mErrorcallback = errcallback;
            ThreadPool.QueueUserWorkItem(new WaitCallback(RemoteReadStreamThread));
            return true;
        }

        private void RemoteReadStreamThread(object obj)
        {
            try
            {
                SendStreamCmd(mCurrentmessageId, TYPE_READ_STREAM, 0, 0, " ", new byte[1]);
            }
            catch (Exception e)
            {
                LogEx.TRACE("[Provider]", "RemoteReadStream Exception:" + e.Message);
                OnError(ErrorCodes.SEND_ERROR);
            }
        }

        private void OnReadStream(int msgid, int total, int current, string remotefile, byte[] filedatabytes)
        {
        }
        //=============================================================
        private int SendStreamCmd(int id, int type, int total, int current, string remotefile, byte[] filedata)
        {
            try
            {
                // Sizes are summed first so the buffer is allocated once. For the requests'
                // one-space path and one-byte data, if Int2Bytes yields n bytes the frame is 6n +
                // 2 bytes.
                int size = 0;
                byte[] idBytes = TypeConvert.Int2Bytes(id);
                size += idBytes.Length;

                byte[] typeBytes = TypeConvert.Int2Bytes(type);
                size += typeBytes.Length;

                byte[] totalBytes = TypeConvert.Int2Bytes(total);
                size += totalBytes.Length;

                byte[] currentBytes = TypeConvert.Int2Bytes(current);
                size += currentBytes.Length;

                // The path length field counts UTF-8 bytes, not characters; a path "é" gives
                // length 2.
                byte[] pathBytes = Encoding.UTF8.GetBytes(remotefile);
                size += pathBytes.Length;

                byte[] pathLengthBytes = TypeConvert.Int2Bytes(pathBytes.Length);
                size += pathLengthBytes.Length;

                byte[] dataLengthBytes = TypeConvert.Int2Bytes(filedata.Length);
                size += dataLengthBytes.Length;

                size += filedata.Length;


                // The copy order is the wire order that OnData reads back, with each length placed
                // before its bytes; the different order of the size sums above does not matter.
                int pos = 0;
                byte[] data = new byte[size];
                idBytes.CopyTo(data, pos);
                pos += idBytes.Length;
                typeBytes.CopyTo(data, pos);
                pos += typeBytes.Length;
                totalBytes.CopyTo(data, pos);
                pos += totalBytes.Length;
                currentBytes.CopyTo(data, pos);
                pos += currentBytes.Length;
                pathLengthBytes.CopyTo(data, pos);
                pos += pathLengthBytes.Length;
                pathBytes.CopyTo(data, pos);
                pos += pathBytes.Length;
                dataLengthBytes.CopyTo(data, pos);
                pos += dataLengthBytes.Length;
                filedata.CopyTo(data, pos);
                pos += filedata.Length;

                // SendData returns 1 or throws, so this method has no other return value.
                return SendData(data);
            }
            catch (ConnectionException)
            {
                // Rethrown unchanged, so callers can tell a lost connection apart from other
                // failures.
                throw;
            }
            catch (Exception e)
            {
                LogEx.TRACE("[Provider]", e.Message + "SendStreamCmd stack:" + e.StackTrace);
                // Any other failure is logged with its stack and rethrown as a plain Exception
                // wrapping the original.
                throw new Exception(e.Message, e);
            }
        }
        //=============================================================

        internal void Close()
        {
            try
            {
                // The connection is stopped before the file is closed. mClient stays set, so a
                // second Close calls Stop again.
                if (mClient != null)
                {
                    mClient.Stop();
                }
                if (mWritefile != null)
                {
                    mWritefile.Close();
                    // Cleared so that data frames received afterwards are dropped until a new
                    // starting frame arrives.
                    mWritefile = null;
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message, e);
            }
        }
        //=============================================================
        //=============================================================
        private void CreateConnection()
        {
            try
            {
                // This object is passed in as the ITCPReceiver; a null result becomes an exception
                // that the catch below handles.
                mClient = ConnectionMgr.GetInstance().GetConnection(this);
                if (mClient == null)
                {
                    throw new Exception("StreamProviderParse Connection Fail!");
                }
            }
            catch (ConnectionException)
            {
                // A connection obtained before the failure is stopped before the exception leaves,
                // whichever catch handles it.
                if (mClient != null)
                {
                    mClient.Stop();
                }
                throw;
            }
            catch (Exception e)
            {
                if (mClient != null)
                {
                    mClient.Stop();
                }
                // Message and stack are folded into the new text, and the original is not kept as
                // the inner exception, unlike in SendStreamCmd.
                throw new Exception(e.Message + "Stack: " + e.StackTrace);
            }
        }

        private int SendData(byte[] data)
        {
            // A false result from Send counts as a lost connection.
            bool ret = mClient.Send(data);
            if (true == ret)
            {
                return 1;
            }
            else
            {
                throw new ConnectionException("Lost of Connection");
            }
        }

        #region ITCPReceiver 成员

        public void OnData(byte[] data)
        {
            //msg_id
            //msg_id|type|total|current|pathlen|path|datalen|datas
            int pos = 0;
            // The field width comes from the length Int2Bytes gives for an int, so decoding steps
            // by the same width the sender used for every int field.
            int msg_id = TypeConvert.Bytes2Int(data, pos);
            byte[] idBytes = TypeConvert.Int2Bytes(msg_id);
            int size = idBytes.Length;
            pos += size;
            int type = TypeConvert.Bytes2Int(data, pos);
            pos += size;
            int total = TypeConvert.Bytes2Int(data, pos);
            pos += size;
            int current = TypeConvert.Bytes2Int(data, pos);
            pos += size;

            int len_remotefile = TypeConvert.Bytes2Int(data, pos);
            pos += size;
            // Lengths come from the frame unchecked. A negative length makes the allocation throw,
            // and one reaching past the end of data makes BlockCopy throw; OnData has no catch of
            // its own.
            byte[] bytes_remotefile = new byte[len_remotefile];
            Buffer.BlockCopy(data, pos, bytes_remotefile, 0, len_remotefile);
            pos += len_remotefile;
            string remotefile = Encoding.UTF8.GetString(bytes_remotefile);

            int len_filedata = TypeConvert.Bytes2Int(data, pos);
            pos += size;
            // Any bytes after the declared data length are ignored.
            byte[] bytes_filedata = new byte[len_filedata];
            Buffer.BlockCopy(data, pos, bytes_filedata, 0, len_filedata);


            // Unknown type codes are ignored without reporting an error.
            switch (type)
            {
                case TYPE_WRITE_STREAM:
                    OnWriteStream(msg_id, total, current, remotefile, bytes_filedata);
                    break;
                case TYPE_READ_STREAM:
                    OnReadStream(msg_id, total, current, remotefile, bytes_filedata);
                    break;
                default:
                    return;
            }

        }

        public void OnError(int ErrorCode)
        {
            // Without a callback from an earlier request, errors are dropped.
            if (mErrorcallback != null)
            {
                mErrorcallback((int)ErrorCode);
            }
        }
        #endregion
    }
}

/*
 * Moves files between the PC and a connected device in chunks over a message connection, keeping
 * one transfer context per file in a map keyed by message id. PullFile and PushFile register a
 * context and send the first frame on a thread-pool thread. Each reply frame reaches OnData, which
 * parses the header and dispatches by type to OnPullFile or OnPushFile. A pull keeps one id and
 * asks for the next chunk before writing the one just received. A push takes a fresh id for every
 * chunk and reads its local file from the offset the reply names. Outcomes are reported through
 * the callbacks stored in each context.
 */
namespace DALMEVIA.PCSuit
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Threading;
    using CoreUtils.Common;
    using CoreUtils.Network.TCP;
    using PCSuitLibary.Cache;
    using PCSuitLibary.Network;
    using Utils;
    using DALMEVIA.PCSuit.Network.ConnectionService;
    using DALMEVIA.PCSuit.Network.ConnectionService.SD;

    internal class FileProviderParse : AdapterParent
    {
        /// <summary>
        /// Upper bound on the push buffer, and so on the bytes sent in one push chunk; smaller
        /// files get a buffer of their own length.
        /// </summary>
        private const int PUSH_BUF_LENGTH = 0x80000; //512KB
        /// <summary>
        /// Milliseconds CheckTransTimeOut allows between sending the first push chunk and getting
        /// its reply.
        /// </summary>
        private const int TRANS_TIME_OUT = 15000;
        /// <summary>
        /// Frame type values written by SendTransFile and matched by OnData; frames carrying any
        /// other type are dropped.
        /// </summary>
        private const int TYPE_PULL_FILE = 0x66;
        private const int TYPE_PUSH_FILE = 0x65;
        private static FileProviderParse _instance;
        /// <summary>
        /// Maps message id to transfer context and is guarded by locking on itself. A pull context
        /// is stored under one id. A push context is stored again under each new chunk id and stays
        /// under all of them until it finishes or is stopped.
        /// </summary>
        private readonly Dictionary<int, PCSuitTransContext> _contextMap;
        private readonly object _lock;
        /// <summary>
        /// Last id handed out by GetMessegeIdGenerator, which changes it only under _lock.
        /// </summary>
        private volatile int _currentmessageId;

        internal FileProviderParse()
        {
            _contextMap = new Dictionary<int, PCSuitTransContext>();
            _lock = new object();
            try
            {
                // Registers this instance with AdapterWatcher; a failure is rethrown with the
                // stack trace folded into the message text.
                AdapterWatcher.GetInstance().AddAdapterItem(this);
            }
            catch (Exception e)
            {
                throw new Exception(e.Message + "Stack: " + e.StackTrace);
            }
        }

        public override void OnDataReceived(byte[] data)
        {
            this.OnData(data);
        }

        public override void OnDataReceivedError(int messageId)
        {
            this.CancelAllCallBack();
        }

        /// <summary>
        /// A sent chunk waits for its reply. A receive or send error fails all pending transfers
        /// with a disconnect status, not just the one for messageId.
        /// </summary>
        public override void OnDataSent(int messageId)
        {
        }

        public override void OnDataSendError(int messageId)
        {
            this.CancelAllCallBack();
        }

        public override void DoNetworkTaskCancellation()
        {
        }

        /// <summary>
        /// Callbacks are gathered under the map lock and invoked after it is released, so a
        /// callback never runs while the map is held. The contexts stay in the map and are not
        /// disposed here.
        /// </summary>
        private void CancelAllCallBack()
        {
            var callbackList = new List<ErrorCallback>();
            lock (this._contextMap)
            {
                foreach (var item in this._contextMap.Values)
                {
                    if (item.ErrorCallback != null)
                    {
                        callbackList.Add(item.ErrorCallback);
                    }
                }
            }
            foreach (ErrorCallback cb in callbackList)
            {
                cb(ConnectionStatus.E_CONNDISCON);
            }
        }

        /// <summary>
        /// Parses one frame in the layout SendTransFile writes: id, type, total, current and name
        /// length as ints, then the UTF-8 name, a data-length int and the data. Any frame too short
        /// for its declared lengths is dropped without a callback.
        /// </summary>
        public void OnData(byte[] data)
        {
            int seek = 0;
            if (data == null || data.Length < sizeof(int))
            {
                return;
            }
            //消息ID 整数
            int messageId = TypeConvert.Bytes2Int(data, seek);
            // The field width is taken from the length of an encoded int rather than from a
            // constant, so parsing matches how Int2Bytes writes it.
            byte[] idBytes = TypeConvert.Int2Bytes(messageId);
            var sizeOf4Bytes = idBytes.Length;
            seek += sizeOf4Bytes;

            // Four more int fields must follow the id: type, total, current and name length.
            if (data.Length - seek < sizeOf4Bytes * 4)
            {
                return;
            }

            //文件类型 长整数
            int type = TypeConvert.Bytes2Int(data, seek);
            seek += sizeOf4Bytes;
            //文件总大小 长整数
            int total = TypeConvert.Bytes2Int(data, seek);
            seek += sizeOf4Bytes;
            /////本次数据在文件中的位置 长整
            int current = TypeConvert.Bytes2Int(data, seek);
            seek += sizeOf4Bytes;
            /////文件名长度 整数
            int nameLen = TypeConvert.Bytes2Int(data, seek);
            seek += sizeOf4Bytes;

            // Leaves room for the name and the data-length int after it. With a width of 4 and a
            // 40-byte frame, seek is 20 here, so nameLen may be at most 16.
            if (nameLen < 0 || nameLen > data.Length - seek - sizeOf4Bytes)
            {
                return;
            }

            ///文件名
            var namebyte = new byte[nameLen];
            Buffer.BlockCopy(data, seek, namebyte, 0, nameLen);
            seek += nameLen;

            var filename = Encoding.UTF8.GetString(namebyte);

            /// 数据长度
            int dataLen = TypeConvert.Bytes2Int(data, seek);
            seek += sizeOf4Bytes;

            // The data must fit in what remains; any bytes after it are ignored.
            if (dataLen < 0 || dataLen > data.Length - seek)
            {
                return;
            }

            ///数据
            var datastream = new byte[dataLen];
            Buffer.BlockCopy(data, seek, datastream, 0, dataLen);

            switch (type)
            {
                case TYPE_PUSH_FILE:
                    this.OnPushFile(messageId, total, current, filename, datastream);
                    break;
                case TYPE_PULL_FILE:
                    this.OnPullFile(messageId, total, current, filename, datastream);
                    break;
            }
        }

        /// <summary>
        /// Lazily creates the single instance on first use.
        /// </summary>
        internal static FileProviderParse GetInstance()
        {
            if (_instance == null)
            {
                _instance = new FileProviderParse();
            }
            return _instance;
        }

        /// <summary>
        /// Unregisters from AdapterWatcher and fires the error callback of every context still
        /// mapped, with the same disconnect status CancelAllCallBack uses.
        /// </summary>
        ~FileProviderParse()
        {
            AdapterWatcher.GetInstance().RemoveAdapterItem(this);
            var callbackList = new List<ErrorCallback>();
            lock (this._contextMap)
            {
                foreach (var item in this._contextMap.Values)
                {
                    if (item.ErrorCallback != null)
                    {
                        callbackList.Add(item.ErrorCallback);
                    }
                }
            }
            foreach (ErrorCallback cb in callbackList)
            {
                cb(ConnectionStatus.E_CONNDISCON);
            }
        }

        /// <summary>
        /// Ids run from 1 upward. When the counter reaches 2147483646 it is reset to 1, so that
        /// value is never returned. For example, a previous id of 2147483645 makes the next one 1.
        /// </summary>
        private int GetMessegeIdGenerator()
        {
            int currentmessageId;
            lock (this._lock)
            {
                this._currentmessageId++;
                if (this._currentmessageId == 2147483646)
                {
                    this._currentmessageId = 1;
                }
                currentmessageId = this._currentmessageId;
            }
            return currentmessageId;
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key, so an id still mapped when the counter wraps
        /// around to it would fail here.
        /// </summary>
        private void InsertContext(PCSuitTransContext context)
        {
            lock (this._contextMap)
            {
                this._contextMap.Add(context.MsgId, context);
            }
        }

        private static bool IsSdDeviceValid
        {
            get
            {
                // Any status other than Disconnected counts as usable.
                return !(CacheMultiDeviceStatus.GetInstance().GetConnectedStatus() == DeviceConnectionStatus.Disconnected);
            }
        }

        /// <summary>
        /// Returns false without creating a context when no device is connected. Otherwise it
        /// returns true at once, and the result arrives later through the callbacks.
        /// </summary>
        internal bool PullFile(string localfile, string remotefile, TransFileCallback callback, TransFileProgress progress,
            ErrorCallback errcallback)
        {

            if (!IsSdDeviceValid) return false;

            var context = new PCSuitPullContext
                {
                    MsgId = this.GetMessegeIdGenerator(),
                    LocalFileName = localfile,
                    TransCallback = callback,
                    TransProgress = progress,
                    ErrorCallback = errcallback,
                    Remotefile = remotefile,
                };
            this.InsertContext(context);

            ThreadPool.QueueUserWorkItem(this.StartPullFile, context);
            return true;
        }

        private void StartPullFile(object data)
        {
            //处理pull
            var context = data as PCSuitPullContext;
            try
            {
                // The first request has total 0 and current 0 and asks for the file by its remote
                // name; the device's reply carries the real total.
                this.SendTransFile(context.MsgId, TYPE_PULL_FILE, 0, 0, context.Remotefile, new byte[1]);
            }
            catch (Exception e)
            {
                LogEx.ERROR("[Provider]", "Error in pullthread.Abort(): " + e.Message);
                // The context stays in the map after this failure report.
                context.TransCallback(context.LocalFileName, context.Remotefile,
                    (FileTransferStatusCode) Convert.ToInt32("FFFFFF99", 16));
            }
        }

        /// <summary>
        /// Cancels and closes every pull context. Push contexts are left alone. The contexts are
        /// closed after the map lock is released, since OnPullFile calls this while it holds a
        /// context's lock.
        /// </summary>
        public void StopPullFile()
        {
            List<int> keyList;
            var stopped = new List<PCSuitTransContext>();
            lock (this._contextMap)
            {
                keyList = new List<int>();
                foreach (var pair in this._contextMap)
                {
                    if (pair.Value is PCSuitPullContext)
                    {
                        keyList.Add(pair.Key);
                        stopped.Add(pair.Value);
                    }
                }
                foreach (var i in keyList)
                {
                    this._contextMap.Remove(i);
                }
            }
            foreach (var context in stopped)
            {
                context.Dispose();
            }
        }

        /// <summary>
        /// Handles one reply chunk for a pull. The id must map to a pull context that has not been
        /// cancelled.
        /// </summary>
        private void OnPullFile(int messageId, int total, int current, string filename, byte[] datastream)
        {
            PCSuitPullContext context;

            lock (this._contextMap)
            {
                if (!this._contextMap.ContainsKey(messageId))
                {
                    return;
                }

                // Ids belonging to a push context give null here and are dropped.
                context = this._contextMap[messageId] as PCSuitPullContext;
                if (context == null)
                {
                    return;
                }
                if (context.Cancel)
                {
                    return;
                }
            }

            try
            {
                // A total of zero or less is reported as a failure code, and nothing is written.
                if (total <= 0)
                {
                    context.TransCallback(context.LocalFileName, filename,
                        (FileTransferStatusCode) Convert.ToInt32("FFFFFF9B", 16));
                }
                else
                {
                    // If the local file already exists at exactly the total length, success is
                    // reported without writing. For example, a 2048-byte file with total 2048 ends
                    // here.
                    if (File.Exists(context.LocalFileName))
                    {
                        var fi = new FileInfo(context.LocalFileName);

                        if (fi.Length == total)
                        {
                            context.TransCallback(context.LocalFileName, filename, (FileTransferStatusCode) Convert.ToInt32("0", 16));
                            return;
                        }
                    }

                    // Position just past this chunk. For example, current 0 with 400 data bytes
                    // gives next 400.
                    int next = current + datastream.Length;
                    // The next chunk is requested before this one is written, so the device can
                    // send while the disk write runs. If the device is gone, the received chunk is
                    // neither written nor reported.
                    if (next < total)
                    {
                        if (!IsSdDeviceValid)
                        {
                            return;
                        }
                        this.SendTransFile(context.MsgId, TYPE_PULL_FILE, total, next, filename, new byte[1]);
                    }

                    // Locks the context, as Dispose does, so the stream cannot be closed
                    // mid-write; Cancel is rechecked because a stop may have run since the check
                    // under the map lock.
                    lock (context)
                    {
                        if (context.Cancel)
                        {
                            return;
                        }
                        if (context.LocalFileStream == null)
                        {
                            try
                            {
                                // The stream is opened on the first chunk that arrives;
                                // FileMode.Create truncates any existing file.
                                context.LocalFileStream = File.Open(context.LocalFileName, FileMode.Create);
                            }
                            catch (UnauthorizedAccessException e)
                            {
                                // Opening the file failed, so every pull context is stopped and
                                // disposed, not only this one, before this failure is reported.
                                this.StopPullFile();
                                LogEx.TRACE("[Provider]", "PullFileThread Exception: failed to open local file:" + e.Message);
                                context.TransCallback(context.LocalFileName, filename,
                                                      (FileTransferStatusCode)Convert.ToInt32("FFFFFED4", 16));
                                LogEx.TRACE("[Provider]", "OnPullFile Exception:" + e.Message);
                                return;
                            }
                            catch (IOException e)
                            {
                                this.StopPullFile();
                                context.TransCallback(context.LocalFileName, filename,
                                                  (FileTransferStatusCode)Convert.ToInt32("FFFFFF99", 16));
                                LogEx.TRACE("[Provider]", "OnPullFile Exception:" + e.Message);
                                LogEx.TRACE("[Provider]", "PullFileThread Exception: failed to open local file:" + e.Message);
                                return;
                            }
                        }
                        context.LocalFileStream.Write(datastream, 0, datastream.Length);
                    }

                    // Finishes once the received data reaches or passes the total.
                    if (next >= total)
                    {
                        // The finished pull leaves the map, and Dispose flushes and closes its file.
                        lock (this._contextMap)
                        {
                            this._contextMap.Remove(context.MsgId);
                        }
                        context.Dispose();
                        context.TransCallback(context.LocalFileName, filename,
                                              (FileTransferStatusCode) Convert.ToInt32("0", 16));
                        return;
                    }

                    // For example, next 400 of total 1000 gives 40.
                    double p = Convert.ToDouble(next)*100/Convert.ToDouble(total);
                    context.TransProgress(context.LocalFileName, filename, (int) p);

                }
            }
            catch (UnauthorizedAccessException e)
            {
                // Any failure in this handler stops every pull before reporting a code chosen by
                // the exception type: access denied, other I/O, or anything else.
                this.StopPullFile();
                context.TransCallback(context.LocalFileName, filename,
                                      (FileTransferStatusCode) Convert.ToInt32("FFFFFED4", 16));
                LogEx.TRACE("[Provider]", "OnPullFile Exception:" + e.Message);
            }
            catch (IOException e)
            {
                this.StopPullFile();
                context.TransCallback(context.LocalFileName, filename,
                                      (FileTransferStatusCode) Convert.ToInt32("FFFFFF9A", 16));
                LogEx.TRACE("[Provider]", "OnPullFile Exception:" + e.Message);
            }
            catch (Exception e)
            {
                this.StopPullFile();
                context.TransCallback(context.LocalFileName, filename,
                                      (FileTransferStatusCode) Convert.ToInt32("FFFFFF99", 16));
                LogEx.TRACE("[Provider]", "OnPullFile Exception:" + e.Message);
            }
        }

        /// <summary>
        /// Same contract as PullFile: false when no device is connected, otherwise true with the
        /// result delivered through the callbacks.
        /// </summary>
        internal bool PushFile(string localfile, string remotefile, 
            TransFileCallback callback, TransFileProgress progress, 
            ErrorCallback errcallback)
        {

            if (!IsSdDeviceValid) return false;

            var context = new PCSuitPushContext
                {
                    MsgId = this.GetMessegeIdGenerator(),
                    LocalFileName = localfile,
                    TransCallback = callback,
                    TransProgress = progress,
                    ErrorCallback = errcallback,
                    Remotefile = remotefile,
                };
            this.InsertContext(context);

            ThreadPool.QueueUserWorkItem(this.StartPushFile, context);
            return true;
        }

        /// <summary>
        /// Sends the first chunk of a push. The file's length becomes the total, and the first read
        /// fills the buffer from offset 0.
        /// </summary>
        private void StartPushFile(object data)
        {
            var context = data as PCSuitPushContext;
            LogEx.TRACE("[Provider]", "StartPushFile : " + context.LocalFileName);
            // A missing local file is reported with its own code, and the context stays mapped.
            if (!File.Exists(context.LocalFileName))
            {
                context.TransCallback(context.LocalFileName, context.Remotefile,
                                      (FileTransferStatusCode) Convert.ToInt32("FFFFFF94", 16));
                return;
            }
            //处理push
            try
            {
                int sendTotal;
                // The timer, stream and buffer are set up under the context lock that Dispose also
                // takes, so a concurrent stop sees either none or all of them.
                lock (context)
                {
                    // CheckTransTimeOut first runs 5000 ms after start and then every 5000 ms.
                    context.StateTimer = new Timer(
                        this.CheckTransTimeOut, context, 5000, 5000);

                    context.LocalFileStream = File.OpenRead(context.LocalFileName);
                    // The length is cast to int because every size field in the frame is an int.
                    sendTotal = (int) context.LocalFileStream.Length;

                    // For example, a 100 KB file gets a 102400-byte buffer, and a 2 MB file gets
                    // 524288 bytes. An empty file gets a zero-length buffer and sends no data with
                    // total 0.
                    context.Buffer = new byte[Math.Min(sendTotal, PUSH_BUF_LENGTH)];
                    LogEx.TRACE("[Provider]", "LocalFileStream Read : " + 0 + " Length : " + context.Buffer.Length);
                    context.LocalFileStream.Read(context.Buffer, 0, context.Buffer.Length);
                }
                // Arms the timeout check with the current time in milliseconds (100-ns ticks
                // divided by 10000).
                context.LastTranstime = DateTime.Now.Ticks/10000;

                LogEx.TRACE("[Provider]", "SendTransFile total : " + sendTotal + " current : " + 0);

                this.SendTransFile(context.MsgId, TYPE_PUSH_FILE, sendTotal, 0, context.Remotefile, context.Buffer);
            }
            catch (Exception e)
            {
                // A push already stopped, and so cancelled, is not reported.
                if (!context.Cancel)
                {
                    context.TransCallback(context.LocalFileName, context.Remotefile,
                                          (FileTransferStatusCode) Convert.ToInt32("FFFFFF98", 16));
                }
                LogEx.TRACE("[Provider]", "PushFileThread Exception:" + e.Message);
            }
        }

        /// <summary>
        /// Disposes every push context while holding the map lock, which sets Cancel, closes its
        /// file and stops its timer. It then removes each id the context holds.
        /// </summary>
        internal void StopPushFile()
        {
            List<int> keyList;
            lock (this._contextMap)
            {
                keyList = new List<int>();
                foreach (var pair in this._contextMap)
                {
                    if (pair.Value is PCSuitPushContext)
                    {
                        keyList.Add(pair.Key);
                        pair.Value.Dispose();
                    }
                }
                foreach (var i in keyList)
                {
                    this._contextMap.Remove(i);
                }
            }
        }

        /// <summary>
        /// Handles the device's reply to a push chunk. Here current is the offset the device
        /// reports, and it decides whether to fail, finish or send the next chunk.
        /// </summary>
        private void OnPushFile(int messageId, int total, int current, string filename, byte[] datastream)
        {
            PCSuitPushContext context;

            lock (this._contextMap)
            {
                if (!this._contextMap.ContainsKey(messageId))
                {
                    LogEx.WARN("[Provider]", "OnPushFile msgId is removed: " + messageId);
                    return;
                }

                context = this._contextMap[messageId] as PCSuitPushContext;

                if (context == null)
                {
                    LogEx.WARN("[Provider]", "OnPushFile wrong context type! " + messageId);
                    return;
                }

                // When the device is gone, the reply is dropped without a callback.
                if (!IsSdDeviceValid) return;
            }

            if (context.Cancel)
            {
                return;
            }

            try
            {
                // Zero disables CheckTransTimeOut for this context, so the timeout covers only the
                // wait for the first reply.
                context.LastTranstime = 0;
                // Later chunks are sent under the name the device returns.
                context.Remotefile = filename;
                // Zero and negative offsets are reported with different failure codes, and the
                // context stays mapped.
                if (current <= 0)
                {
                    LogEx.TRACE("[Provider]", "OnPushFile write file failed : " + current);
                    context.TransCallback(context.LocalFileName, context.Remotefile,
                                          current == 0
                                              ? (FileTransferStatusCode) Convert.ToInt32("FFFFFF99", 16)
                                              : (FileTransferStatusCode) Convert.ToInt32("FFFFFF95", 16));
                }
                else if (current >= total)
                {
                    LogEx.TRACE("[Provider]", "OnPushFile finish total : " + total + " current : " + current);
                    // The finished push leaves the map under all its chunk ids; Dispose closes its
                    // file and stops its timer.
                    lock (this._contextMap)
                    {
                        foreach (var key in new List<int>(this._contextMap.Keys))
                        {
                            if (this._contextMap[key] == context)
                            {
                                this._contextMap.Remove(key);
                            }
                        }
                    }
                    context.Dispose();
                    context.TransCallback(context.LocalFileName, context.Remotefile,
                                          (FileTransferStatusCode) Convert.ToInt32("0", 16));
                }
                else
                {
                    //需要在下面数据传输之前生成一个新的ID，用于下一次事物传输
                    var newid = this.GetMessegeIdGenerator();

                    // The new id is mapped before the chunk goes out so that its reply finds this
                    // context; earlier ids stay mapped until the push finishes.
                    lock (this._contextMap)
                    {
                        this._contextMap.Add(newid, context);
                    }

                    int nread;
                    lock (context)
                    {
                        if (context.Cancel)
                        {
                            return;
                        }

                        // After a full first chunk the stream sits at 524288, so a reply of 524288
                        // needs no seek, while a smaller offset moves the read back to where the
                        // device says it is.
                        if (context.LocalFileStream.Position != current)
                        {
                            LogEx.WARN("[Provider]", string.Format("reseeking {0} from {1} to {2}", context.LocalFileName, context.LocalFileStream.Position, current));
                            context.LocalFileStream.Seek(current, SeekOrigin.Begin);
                        }

                        LogEx.TRACE("[Provider]", "OnPushFile Read ");
                        // Reads at most one buffer. For example, a 1200000-byte file at offset
                        // 1048576 reads 151424 bytes.
                        nread = context.LocalFileStream.Read(context.Buffer, 0, context.Buffer.Length);
                        LogEx.TRACE("[Provider]", "OnPushFile Read nread : " + nread);
                        if (nread > 0)
                        {
                            LogEx.TRACE("[Provider]", "OnPushFile SendTransFile total : " + total + " current :" + current);
                            // Only the nread bytes read are sent; the last chunk is shorter.
                            byte[] chunk = context.Buffer;
                            if (nread < chunk.Length)
                            {
                                chunk = new byte[nread];
                                Array.Copy(context.Buffer, chunk, nread);
                            }
                            this.SendTransFile(newid, TYPE_PUSH_FILE, total, current, context.Remotefile, chunk);
                            LogEx.TRACE("[Provider]", "OnPushFile SendTransFile finish total : " + total + " current :" + current);
                        }
                        else
                        {
                            LogEx.WARN("[Provider]", "OnPushFile file read 0 bytes! " + current);
                        }
                    }

                    // Progress is reported from the offset the device confirmed, and only while
                    // data remains. For example, 524288 of 1200000 gives 43.
                    if (current + nread < total)
                    {
                        double p = Convert.ToDouble(current)*100/Convert.ToDouble(total);
                        context.TransProgress(context.LocalFileName, context.Remotefile, (int) p);
                    }
                }
            }
            catch (Exception)
            {
                // The failure is reported, but the context stays mapped and is not disposed.
                context.TransCallback(context.LocalFileName, context.Remotefile,
                                          (FileTransferStatusCode) Convert.ToInt32("FFFFFF98", 16));
                return;
            }
        }

        /// <summary>
        /// Timer callback for one push context. It reports a timeout when more than TRANS_TIME_OUT
        /// ms have passed since LastTranstime. For example, a start at 10000 ms and a tick at 26000
        /// ms gives 16000, which is over 15000.
        /// </summary>
        private void CheckTransTimeOut(object state)
        {
            var context = (PCSuitPushContext) state;
            var lastTime = context.LastTranstime;
            // Zero means the check is disabled, which OnPushFile sets on the first reply.
            if (lastTime == 0)
            {
                return;
            }
            var currentms = DateTime.Now.Ticks/10000;
            if (currentms - lastTime > TRANS_TIME_OUT)
            {
                LogEx.ERROR("[Provider]", "translate time out " + context.LocalFileName);

                if (context.StateTimer != null)
                {
                    // Clearing StateTimer makes later ticks skip the report, so the timeout is
                    // reported once.
                    context.StateTimer = null;
                    context.TransCallback(context.LocalFileName, context.Remotefile,
                                          (FileTransferStatusCode) Convert.ToInt32("FFFFFF93", 16));
                }
            }
        }

        /// <summary>
        /// Builds a frame in the layout OnData parses: id, type, total, current, name length, UTF-8
        /// name, data length and data. It then returns the result of SendData.
        /// </summary>
        private bool SendTransFile(int messageId, int messageType, int total, int current, string remotepath, byte[] datastream)
        {
            try
            {
                byte[] data;
                using (var ms = new MemoryStream())
                {
                    WriteUpdate(ms, TypeConvert.Int2Bytes(messageId));

                    //4,消息类型 FILE_PUSH FILE_PULL
                    WriteUpdate(ms, TypeConvert.Int2Bytes(messageType));
                    //文件总大小
                    WriteUpdate(ms, TypeConvert.Int2Bytes(total));
                    //本次数据在文件中的位置
                    WriteUpdate(ms, TypeConvert.Int2Bytes(current));

                    var pathBytes = Encoding.UTF8.GetBytes(remotepath);

                    WriteUpdate(ms, TypeConvert.Int2Bytes(pathBytes.Length));

                    //文件名
                    WriteUpdate(ms, pathBytes);

                    WriteUpdate(ms, TypeConvert.Int2Bytes(datastream.Length));
                    //数据
                    WriteUpdate(ms, datastream);
                    data = ms.ToArray();
                }
                return this.SendData(data);
            }
            catch (ConnectionException)
            {
                throw;
            }
            catch (Exception e)
            {
                LogEx.TRACE("[Provider]", e.Message + "SendTransFile stack:" + e.StackTrace);
                throw new Exception(e.Message, e);
            }
        }

        private static void WriteUpdate(Stream ms, byte[] data)
        {
            ms.Write(data, 0, data.Length);
        }

        /// <summary>
        /// State for one transfer, shared by the sending thread and the reply handlers. Those
        /// handlers lock the context itself around file access.
        /// </summary>
        private class PCSuitTransContext
        {
            public volatile bool Cancel;
            public ErrorCallback ErrorCallback;
            public string LocalFileName;
            public volatile int MsgId;
            public string Remotefile;
            public TransFileCallback TransCallback;
            public TransFileProgress TransProgress;

            public FileStream LocalFileStream;

            /// <summary>
            /// Sets Cancel and closes the stream under the context lock, so a handler holding the
            /// lock finishes its read or write first. A second call finds the stream null and does
            /// nothing more, and close errors are swallowed.
            /// </summary>
            public virtual void Dispose()
            {
                lock (this)
                {
                    this.Cancel = true;
                    if (this.LocalFileStream != null)
                    {
                        try
                        {
                            this.LocalFileStream.Flush();
                            this.LocalFileStream.Close();
                            this.LocalFileStream = null;
                        }
                        catch (Exception)
                        {
                            //ignore
                        }
                    }
                }
            }

            /// <summary>
            /// Runs Dispose when the context is collected without having been disposed.
            /// </summary>
            ~PCSuitTransContext()
            {
                this.Dispose();
            }
        }

        private class PCSuitPullContext : PCSuitTransContext
        {
        }

        private class PCSuitPushContext : PCSuitTransContext
        {
            public Timer StateTimer;

            /// <summary>
            /// Base Dispose first marks the push cancelled and closes its file; the timeout timer
            /// is then stopped, if one is still set.
            /// </summary>
            public override void Dispose()
            {
                lock (this)
                {
                    base.Dispose();
                    if (this.StateTimer != null)
                    {
                        this.StateTimer.Dispose();
                    }
                }
            }

            /// <summary>
            /// Milliseconds when the first chunk was sent, or zero once a reply has arrived;
            /// CheckTransTimeOut reads it.
            /// </summary>
            public long LastTranstime;
            //pc 端push
            public byte[] Buffer;
        }

        #region AdapterParent 成员

        public override void Refresh()
        {

        }

        #endregion
    }

}

/*
 * Collects user action log items in memory, keeps them in an encrypted file between runs, and
 * uploads them to a log server. The constructor starts a background thread that passes the shared
 * LogStruct to UserActionLog, merges any items left in the log file into it, and then deletes the
 * file. AddLog appends items; past OPERATIONCOUNT items, or on request, it starts a background
 * upload that serializes, encrypts and clears the buffer, then posts it up to TRYTIMES times.
 * ForceFlushBufferToFile, which the finalizer also runs, merges the file's items with the buffer
 * and rewrites the file. mIsExited makes AddLog and SendDataToServer refuse input after Exit or
 * ApplicationQuit, until Start clears it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using CoreUtils.Common;
using CoreUtils.DeviceMgr.Utility;
using CoreUtils.Network.Protocols;
using Newtonsoft.Json;
using PCSuitLibary.Properties;
using PCSuitLibary.UserLog;
using PCSuitLibary.UserLog.Data;

namespace PCSuitLibary.CloudServer
{
    // **************************************************************************
    // Summary: 日志处理类
    // **************************************************************************
    internal class LogProcess
    {
        /// <summary>
        /// Size of the read buffer for the log file: each load reads at most this many bytes
        /// (1,048,576).
        /// </summary>
        private const int BUFFERMAXSIZE = 1048576;
        /// <summary>
        /// AddLog starts an upload once the buffer holds more than this many items, so the 51st
        /// item triggers it.
        /// </summary>
        private const int OPERATIONCOUNT = 50;
        /// <summary>
        /// Number of upload attempts per round; a one-second pause follows each failed attempt.
        /// </summary>
        private const int TRYTIMES = 3;

        /// <summary>
        /// Set by Exit and ApplicationQuit and cleared by Start; while it is set, AddLog and
        /// SendDataToServer return without storing or sending anything.
        /// </summary>
        private bool mIsExited;
        private static readonly string mPath;
        private static readonly string LogFilePath;
        /// <summary>
        /// The shared buffer: its logPair list receives items from AddLog and from the old file,
        /// and the buffer object itself is the lock target for every change to that list.
        /// </summary>
        private LogStruct mLogAction;

        public LogProcess()
        {
            try
            {
                mLogAction = new LogStruct();
                // Loading runs off the caller's thread, so file reading and decryption do not
                // block construction; the thread receives the buffer as its state argument.
                var t = new Thread(LoadOldLog) { IsBackground = true };
                t.Start(mLogAction);
            }
            catch (Exception Ex)
            {
                LogEx.ERROR("[General]",
                            "Exception found in UserActionLog.cs while loading old log. Message: " + Ex.Message + "; Stack: " + Ex.StackTrace);
            }
        }


        /// <summary>
        /// Writes whatever is still buffered to the log file so that a later LoadOldLog can merge
        /// it back in.
        /// </summary>
        ~LogProcess()
        {
            ForceFlushBufferToFile();            
        }
        
        private void LoadOldLog(object state)
        {
            // Passes the buffer to UserActionLog before any file access that could throw.
            UserActionLog.SetUserLogItems(state);
            try
            {
                if (File.Exists(LogFilePath))
                {
                    var buffer = new byte[BUFFERMAXSIZE];
                    using (FileStream fs = new FileStream(LogFilePath, FileMode.Open))
                    {
                        using (BinaryReader br = new BinaryReader(fs, Encoding.UTF8))
                        {
                            // A single Read call fills at most BUFFERMAXSIZE bytes, and only the
                            // readLength bytes actually read are decrypted.
                            int readLength = br.Read(buffer, 0, BUFFERMAXSIZE);
                            if (readLength > 0)
                            {
                                // AesDecrypt returns null when decryption fails; the next line
                                // then throws, and the outer catch ends the load without deleting
                                // the file.
                                byte[] plain = AesDecrypt(buffer, readLength);
                            
                                string json = Encoding.UTF8.GetString(plain, 0, plain.Length);
                                LogStruct localLogAction = JsonConvert.DeserializeObject<LogStruct>(json);
                                // When no buffer exists, a new one is created and registered with
                                // UserActionLog, as in the first step.
                                if (mLogAction == null)
                                {
                                    mLogAction = new LogStruct();
                                    UserActionLog.SetUserLogItems(mLogAction);
                                }
                                if (localLogAction != null)
                                {
                                    lock (mLogAction)
                                    {
                                        if (mLogAction.logPair == null)
                                        {
                                            mLogAction.logPair = new List<LogDataItem>();
                                        }
                                        // Old items are appended after any that AddLog added in
                                        // the meantime, under the lock, so those newer items are
                                        // kept.
                                        foreach (LogDataItem logPair in localLogAction.logPair)
                                        {
                                            mLogAction.logPair.Add(logPair);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The file is deleted only after a successful merge, so the same items are not
                    // loaded again on the next start.
                    FileUtil.SafeFileDelete(LogFilePath);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Loads the log file into someLogStruct and deletes the file. someLogStruct keeps its
        /// incoming value when the file is missing, empty or cannot be decrypted; in that last case
        /// the exception is traced and the file is left in place.
        /// </summary>
        private void ReadLogPair(ref LogStruct someLogStruct)
        {
            try
            {
                if (File.Exists(LogFilePath))
                {
                    var buffer = new byte[BUFFERMAXSIZE];
                    using (FileStream fs = new FileStream(LogFilePath, FileMode.Open))
                    {
                        using (BinaryReader br = new BinaryReader(fs, Encoding.UTF8))
                        {
                            int readLength = br.Read(buffer, 0, BUFFERMAXSIZE);
                            if (readLength > 0)
                            {
                                byte[] plain = AesDecrypt(buffer, readLength);
                                string json = Encoding.UTF8.GetString(plain, 0, plain.Length);
                                someLogStruct = JsonConvert.DeserializeObject<LogStruct>(json);
                            }
                        }
                    }
                    File.Delete(LogFilePath);
                }
            }
            catch (Exception E)
            {
                LogEx.TRACE("[LOG]", "ReadLogPair__" + E.Message);
            }
        }

        /// <summary>
        /// Serializes the whole buffer (guid, phone fields and items) to JSON, encrypts it and
        /// empties the item list, all under the lock, so a concurrently added item lands either in
        /// this payload or in the next one. Returns null when there is no buffer or no items.
        /// </summary>
        private byte[] GetEncryptedLogContent()
        {
            if (mLogAction != null)
            {
                byte[] data = null;
                lock (mLogAction)
                {
                    if ((mLogAction.logPair != null) && (mLogAction.logPair.Count > 0))
                    {
                        string json = JsonConvert.SerializeObject(mLogAction);
                        data = Encoding.UTF8.GetBytes(json);
                        AesEncrypt(ref data);
                        // Items leave the buffer here, before any upload attempt is made.
                        mLogAction.logPair.Clear();                        
                        mLogAction.logPair = new List<LogDataItem>();
                    }
                }
                return data;
            }
            return null;
        }


        /// <summary>
        /// Writes the whole buffer as JSON, encrypted when isEncrypted is true, over any existing
        /// file at path (FileMode.Create truncates it), then empties the item list.
        /// </summary>
        private void FlushBufferToFile(string path, bool isEncrypted)
        {
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Create))
                {
                    using (BinaryWriter bw = new BinaryWriter(fs, Encoding.UTF8))
                    {
                        string json = JsonConvert.SerializeObject(mLogAction);
                        byte[] bytes = Encoding.UTF8.GetBytes(json);
                        if (isEncrypted)
                        {
                            AesEncrypt(ref bytes);
                        }
                        bw.Write(bytes, 0, bytes.Length);
                        mLogAction.logPair.Clear();                        
                        mLogAction.logPair = new List<LogDataItem>();
                    }
                }
            }
            catch (Exception E)
            {
                LogEx.TRACE("[LOG]", "FlushBufferToFile__" + E.Message);
            }
        }

        /// <summary>
        /// Encrypts data in place with AES in CBC mode using the default PKCS7 padding; the
        /// ciphertext length is the plain length rounded up to the next multiple of 16, with a full
        /// extra block when it is already a multiple (20 bytes become 32, 32 become 48). On failure
        /// data keeps its plain bytes and only a trace is written.
        /// </summary>
        private void AesEncrypt(ref byte[] data)
        {
            try
            {
                byte[] IV = new byte[16];
                byte[] key = Encoding.UTF8.GetBytes("KEY_PLACEHOLDER_");
                SymmetricAlgorithm aes = Rijndael.Create();
                aes.Mode = CipherMode.CBC;
                aes.BlockSize = 128;
                aes.Key = key;
                aes.IV = IV;
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(data, 0, data.Length);
                        cryptoStream.FlushFinalBlock();
                        // ToArray is called after FlushFinalBlock so that the padded last block is
                        // included.
                        data = memoryStream.ToArray();
                    }
                }
            }
            catch (Exception)
            {
                LogEx.EXCEPT("[General]", "AESEncrypt Fail");
            }
        }

        /// <summary>
        /// Reverses AesEncrypt with the same key, IV and mode over the first readLength bytes of
        /// data; returns null when those bytes are not valid ciphertext, for example a length that
        /// is not a multiple of 16 or bad padding.
        /// </summary>
        private byte[] AesDecrypt(byte[] data, int readLength)
        {
            try
            {
                byte[] IV = new byte[16];
                byte[] key = Encoding.UTF8.GetBytes("KEY_PLACEHOLDER_");
                SymmetricAlgorithm aes = Rijndael.Create();
                aes.Mode = CipherMode.CBC;
                aes.BlockSize = 128;
                aes.Key = key;
                aes.IV = IV;
                byte[] decrypted;
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    using (CryptoStream cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(data, 0, readLength);
                        cryptoStream.FlushFinalBlock();
                        decrypted = memoryStream.ToArray();
                    }
                }
                return decrypted;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Runs one upload round on the calling thread: sets the GUID once, packs the buffer and
        /// posts it up to TRYTIMES times.
        /// </summary>
        private void SendLogToServer()
        {
            try
            {
                // The GUID is stored on the buffer, so every later payload carries it.
                if (mLogAction.guid == null)
                {
                    mLogAction.guid = Config.GetGUIDValue();
                }
                byte[] content = GetEncryptedLogContent();
                if (content == null)
                {
                    return;
                }
                for (int i = 0; i < TRYTIMES; i++)
                {
                    int result = UploadLogContent(content);
                    // 200 ends the loop, and so does 400: that payload is not retried.
                    if (result.Equals((int) UploadStatus.Success) || result.Equals((int) UploadStatus.Bad_Encry))
                    {
                        break;
                    }
                    else if (result.Equals((int) UploadStatus.Apache_Unable) ||
                             result.Equals((int) UploadStatus.Services_Unable) || result.Equals((int) UploadStatus.Error_Unknowed))
                    {
                        // Server failures (502, 503) and -1 wait a second before the next attempt;
                        // any other code gets the same wait below.
                        Thread.Sleep(1000);
                    }
                    else
                    {
                        Thread.Sleep(1000);
                    }
                }
            }
            catch (Exception Ex)
            {
                LogEx.ERROR("[General]", "Exception from UserActionLog.cs: " + Ex.Message + "; Trace: " + Ex.StackTrace);
            }
        }

        /// <summary>
        /// Posts content to ResourceLibary.LogUploadAddress, or to UserActionLog's address when
        /// that is null, and returns the service's status code; any exception becomes -1, the
        /// Error_Unknowed value.
        /// </summary>
        private int UploadLogContent(byte[] content)
        {
            try
            {
                int err = HttpService.UploadActionLogContent(content,
                                                             ResourceLibary.LogUploadAddress ??
                                                             UserActionLog.GetActionLogAddress());
                return err;
            }
            catch (Exception)
            {
                LogEx.TRACE("[LOG]", "catch the error when in the sendlogtoServer");
                return -1;
            }
        }

        /// <summary>
        /// Appends one item and returns true, or returns false when logging is stopped or an
        /// exception occurs; a null item is ignored but still returns true.
        /// </summary>
        public bool AddLog(LogDataItem information, bool isTrigToSend)
        {
            try
            {
                if (mIsExited)return false;
                if (information != null)
                {
                    if (mLogAction == null){mLogAction = new LogStruct();}
                    lock (mLogAction)
                    {
                        if (mLogAction.logPair == null)
                        {
                            mLogAction.logPair = new List<LogDataItem>();
                        }
                        mLogAction.logPair.Add(information);
                    }
                    if (mLogAction != null)
                    {
                        if (mLogAction.logPair != null)
                        {
                            // Example: adding the 51st item makes Count 51, above OPERATIONCOUNT,
                            // and starts a background upload; isTrigToSend sends at once whatever
                            // the count.
                            if (mLogAction.logPair.Count > OPERATIONCOUNT || isTrigToSend)
                            {
                                ForceSendLogtoServer();
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception Ex)
            {
                LogEx.ERROR("[General]", "Exception from UserActionLog.cs: " + Ex.Message + "; Trace: " + Ex.StackTrace);
                LogEx.TRACE("[LOG]", "addlog__" + Ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Makes the log file hold everything not yet uploaded: the existing file's items come
        /// first, then the buffered ones. The merged struct becomes the buffer, is written back
        /// encrypted, and has its list cleared.
        /// </summary>
        public void ForceFlushBufferToFile()
        {
            try
            {
                LogStruct localLogStruct = null;
                ReadLogPair(ref localLogStruct); 
                if (localLogStruct != null)
                {
                    if (localLogStruct.logPair == null) localLogStruct.logPair = new List<LogDataItem>();
                    if (mLogAction != null && mLogAction.logPair != null)
                    {
                        foreach (LogDataItem item in mLogAction.logPair)
                        {
                            localLogStruct.logPair.Add(item);
                        }
                    }
                    // Adopting the file's struct also takes its guid and phone fields in place of
                    // the current ones.
                    mLogAction = localLogStruct;
                }
                if (mLogAction != null && mLogAction.logPair != null)
                {
                    // Nothing is written when the merged list is empty, so the file stays deleted.
                    if(mLogAction.logPair.Count>0)
                    {
                        FlushBufferToFile(LogFilePath, true);
                    }
                    
                }
            }
            catch (Exception Ex)
            {
                LogEx.ERROR("[General]", Ex.Message+Ex.StackTrace);
                LogEx.TRACE("[LOG]", "ForceFlushBuffertoFile__" + Ex.Message);
            }
        }

        /// <summary>
        /// Stops new items and uploads what remains on a background thread, returning at once.
        /// </summary>
        public void Exit()
        {
            mIsExited = true;
            ForceSendLogtoServer();
        }

        /// <summary>
        /// Stops new items and uploads on the calling thread, so it returns only after the attempts
        /// finish, which can mean up to three one-second waits plus upload time.
        /// </summary>
        public void ApplicationQuit()
        {
            mIsExited = true;
            SendLogToServer();
        }

        public void Start()
        {
            mIsExited = false;
        }

        /// <summary>
        /// Each call gets its own thread. When calls overlap, packing under the lock gives the
        /// items to one of them, and the other finds the list empty and returns.
        /// </summary>
        public void ForceSendLogtoServer()
        {
            var t = new Thread(SendLogToServer) { IsBackground = true };
            t.Start();
        }

        /// <summary>
        /// Copies the device fields into the buffer, which must already exist; later payloads carry
        /// them.
        /// </summary>
        public void SetPhoneOS(DeviceLog deviceSys)
        {
            mLogAction.phoneOS = deviceSys.osVersion;
            mLogAction.phoneType = deviceSys.modal;
            mLogAction.phoneBrand = deviceSys.brand;
            LogEx.TRACE("[LOG]", "SetPhoneOS");
        }

        /// <summary>
        /// Uploads one data record at once, encrypted as the action logs are, to the address the
        /// sender gave, with the same retries.
        /// </summary>
        public void SendDataToServer(DataContentItem content, string serverAddress)
        {
            // The record is serialized and encrypted on the caller's thread; only the upload runs
            // in the background.
            if (mIsExited || content == null) return;
            byte[] data = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(content));
            AesEncrypt(ref data);
            new Thread(() =>
            {
                // The loop stops at the first 200. Unlike SendLogToServer, it also retries on 400,
                // making at most TRYTIMES attempts with a one-second wait after each failure.
                for (int i = 0; i < TRYTIMES && HttpService.UploadActionLogContent(data, serverAddress) != (int)UploadStatus.Success; i++)
                {
                    Thread.Sleep(1000);
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Fixes both paths once per process: UserLog.log inside the external app data folder.
        /// </summary>
        static LogProcess()
        {
            mPath = Config.GetExternalAppDataPath() + "\\";
            LogFilePath = mPath + "UserLog.log";
        }

        /// <summary>
        /// Status codes from the upload service; -1 is also what UploadLogContent returns when an
        /// exception occurs.
        /// </summary>
        private enum UploadStatus
        {
            Success = 200,
            Bad_Encry = 400,
            Apache_Unable = 502,
            Services_Unable = 503,
            Error_Unknowed = -1
        }

        /// <summary>
        /// Holds a name and a result string; only the name can be read back.
        /// </summary>
        private class TestCaseItem
        {
            private String Name;
            private String Content;

            public TestCaseItem(String TestCaseName, String TestCaseResult)
            {
                Name = TestCaseName;
                Content = TestCaseResult;
            }

            public String GetName()
            {
                return this.Name;
            }
        }
    }
}

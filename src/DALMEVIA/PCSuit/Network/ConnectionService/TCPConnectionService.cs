using System;
using System.Collections.Generic;
using CoreUtils.Network.TCP;

namespace DALMEVIA.PCSuit.Network.ConnectionService
{
    /// <summary>
    /// IConnectionService over one TCPConnectionClient, opened on the first send and again after
    /// the link is lost. A request waits, by its message id, for one reply.
    /// </summary>
    internal class TCPConnectionService : IConnectionService, ITCPReceiver
    {
        private class Request
        {
            public IConnectionService.DataTransferStatusCallbak Callback;
            public byte[] Data;
        }

        private readonly object mLock = new object();
        private readonly Dictionary<int, Request> mWaiting = new Dictionary<int, Request>();
        private TCPConnectionClient mClient;

        public bool SendData(byte[] data, IConnectionService.DataTransferStatusCallbak callback)
        {
            if (data == null || data.Length < 4)
                return false;
            int messageId = TypeConvert.Bytes2Int(data, 0);
            TCPConnectionClient client;
            lock (mLock)
            {
                if (mClient == null)
                {
                    TCPConnectionClient created = TCPConnectionClient.Create();
                    if (created.Start(this) == 1)
                        mClient = created;
                }
                client = mClient;
                if (client != null)
                    mWaiting[messageId] = new Request { Callback = callback, Data = data };
            }
            if (client != null && client.Send(data))
                return true;

            lock (mLock)
            {
                mWaiting.Remove(messageId);
            }
            if (callback != null)
                callback(IConnectionService.DataTransferStatus.SendError, data);
            return false;
        }

        public void Stop(IConnectionService.DataTransferStatusCallbak callback)
        {
            lock (mLock)
            {
                List<int> ids = new List<int>();
                foreach (KeyValuePair<int, Request> pair in mWaiting)
                {
                    if (Equals(pair.Value.Callback, callback))
                        ids.Add(pair.Key);
                }
                ids.ForEach(id => mWaiting.Remove(id));
            }
        }

        public void OnData(byte[] data)
        {
            if (data == null || data.Length < 4)
                return;
            int messageId = TypeConvert.Bytes2Int(data, 0);
            Request request;
            lock (mLock)
            {
                if (mWaiting.TryGetValue(messageId, out request))
                    mWaiting.Remove(messageId);
            }
            if (request == null)
            {
                TCPLog.d("reply to no request: " + messageId);
                return;
            }
            if (request.Callback != null)
                request.Callback(IConnectionService.DataTransferStatus.ReceiveSuccess, data);
        }

        public void OnError(int ErrorCode)
        {
            List<Request> lost;
            lock (mLock)
            {
                mClient = null;
                lost = new List<Request>(mWaiting.Values);
                mWaiting.Clear();
            }
            foreach (Request request in lost)
            {
                if (request.Callback != null)
                    request.Callback(IConnectionService.DataTransferStatus.ReceiveError, request.Data);
            }
        }
    }
}

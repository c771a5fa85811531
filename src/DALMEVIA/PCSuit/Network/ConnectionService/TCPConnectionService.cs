/*
 * Sends request messages to the phone over one TCP client and hands each reply to the callback of
 * the request it answers. SendData reads the message id from the first four bytes, creates the
 * client if there is none, queues the request under that id and sends it. OnData, called through
 * ITCPReceiver, takes the oldest request queued under the reply's id. OnError drops the client, so
 * the next SendData opens a new one, and reports every waiting request as ReceiveError. mLock
 * guards the client and the queue, and mSendLock keeps queuing and sending together.
 */
using System;
using System.Collections.Generic;
using CoreUtils.Network.TCP;

namespace DALMEVIA.PCSuit.Network.ConnectionService
{
    /// <summary>
    /// IConnectionService over one TCPConnectionClient, opened on the first send and again after
    /// the link is lost. A request waits, by its message id, for one reply. The agent answers in
    /// the order it was asked, so requests that share an id get their replies oldest first.
    /// </summary>
    internal class TCPConnectionService : IConnectionService, ITCPReceiver
    {
        /// <summary>
        /// Stop sets Callback to null. Data is kept so that a lost request can be reported with its
        /// own bytes.
        /// </summary>
        private class Request
        {
            public IConnectionService.DataTransferStatusCallbak Callback;
            public byte[] Data;
        }

        private readonly object mLock = new object();
        private readonly object mSendLock = new object();
        private readonly Dictionary<int, List<Request>> mWaiting = new Dictionary<int, List<Request>>();
        private TCPConnectionClient mClient;

        public bool SendData(byte[] data, IConnectionService.DataTransferStatusCallbak callback)
        {
            // A message shorter than four bytes has no id. It is refused without calling back.
            if (data == null || data.Length < 4)
                return false;
            int messageId = TypeConvert.Bytes2Int(data, 0);
            TCPConnectionClient client;
            Request request = new Request { Callback = callback, Data = data };
            bool sent;
            // Requests are queued and sent in one order, so the replies match the queue.
            lock (mSendLock)
            {
                lock (mLock)
                {
                    if (mClient == null)
                    {
                        TCPConnectionClient created = TCPConnectionClient.Create();
                        // Only a Start result of 1 keeps the client. Otherwise mClient stays null,
                        // this send fails with SendError, and the next call tries to connect
                        // again.
                        if (created.Start(this) == 1)
                            mClient = created;
                    }
                    client = mClient;
                    if (client != null)
                    {
                        // Requests that share an id go into one list in the order they were sent.
                        if (!mWaiting.ContainsKey(messageId))
                            mWaiting[messageId] = new List<Request>();
                        mWaiting[messageId].Add(request);
                    }
                }
                // Send runs outside mLock, so OnData can still match replies during it, but inside
                // mSendLock, so a second sender cannot slip its request in between.
                sent = client != null && client.Send(data);
            }
            if (sent)
                return true;

            // A failed send takes its own request back out of the queue so that no reply is
            // matched to it. SendError is then reported with the original bytes, outside the lock.
            lock (mLock)
            {
                Remove(messageId, request);
            }
            if (callback != null)
                callback(IConnectionService.DataTransferStatus.SendError, data);
            return false;
        }

        public void Stop(IConnectionService.DataTransferStatusCallbak callback)
        {
            lock (mLock)
            {
                // A stopped request keeps its place, so its reply is dropped and not handed on.
                foreach (List<Request> requests in mWaiting.Values)
                    requests.FindAll(r => Equals(r.Callback, callback)).ForEach(r => r.Callback = null);
            }
        }

        private void Remove(int messageId, Request request)
        {
            List<Request> requests;
            // An empty list is removed, so mWaiting holds only ids that still have a request
            // waiting.
            if (mWaiting.TryGetValue(messageId, out requests) && requests.Remove(request) && requests.Count == 0)
                mWaiting.Remove(messageId);
        }

        public void OnData(byte[] data)
        {
            if (data == null || data.Length < 4)
                return;
            int messageId = TypeConvert.Bytes2Int(data, 0);
            Request request = null;
            lock (mLock)
            {
                List<Request> requests;
                if (mWaiting.TryGetValue(messageId, out requests))
                {
                    // The oldest request under this id takes the reply.
                    request = requests[0];
                    Remove(messageId, request);
                }
            }
            if (request == null)
            {
                // A reply that no request is waiting for is logged and dropped.
                TCPLog.d("reply to no request: " + messageId);
                return;
            }
            // The callback runs outside mLock, so it can call SendData again without blocking on
            // the lock.
            if (request.Callback != null)
                request.Callback(IConnectionService.DataTransferStatus.ReceiveSuccess, data);
        }

        public void OnError(int ErrorCode)
        {
            List<Request> lost;
            lock (mLock)
            {
                // The waiting requests are collected under the lock, and their callbacks run after
                // it is released. Each callback gets ReceiveError with the request's own data, not
                // a reply.
                mClient = null;
                lost = new List<Request>();
                foreach (List<Request> requests in mWaiting.Values)
                    lost.AddRange(requests);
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

/*
 * Connects to a service on loopback port 10101 and exchanges framed packets with it. Each packet
 * starts with a 4-byte big-endian length that counts itself, the payload and a trailing one-byte
 * end marker. Send frames a payload and writes it synchronously. Receiving runs on asynchronous
 * callbacks that pass every read through ConsumeData, which keeps its progress in one SocketState
 * so that header, payload and marker can be assembled across reads; each complete payload is
 * handed to the ITCPReceiver. Instances come from Create, which registers them in a static list
 * for StopAllClients, and receive failures go through OnError, which stops a connected client and
 * reports COMMUNICATION_FAILED.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace DALMEVIA.PCSuit {
    internal class TCPConnectionClient {

        [Flags]
        private enum InternetConnectionState_e : int {
            INTERNET_CONNECTION_PROXY = 0x4
        }

        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        static extern bool InternetGetConnectedState(ref InternetConnectionState_e lpdwFlags, int dwReserved);

        /// <summary>
        /// Asks WinINet for the machine's connection flags and returns true only when the proxy bit
        /// is set. The flags start at 0, so if nothing is written the result is false.
        /// </summary>
        public static bool IsConnectingThroughProxy()
        {
            InternetConnectionState_e state = 0;
            InternetGetConnectedState(ref state, 0);
            bool is_proxy = false;
            if ((state & InternetConnectionState_e.INTERNET_CONNECTION_PROXY) != 0)
            {
                is_proxy = true;                
            }
            return is_proxy;
        }

        #region static methods

        /// <summary>
        /// Registry of created clients, which also serves as its own lock. Create adds to it, and
        /// Stop removes a client whose socket was still connected.
        /// </summary>
        private static readonly List<TCPConnectionClient> mClients = new List<TCPConnectionClient>();

        /// <summary>
        /// Private, so every instance goes through Create and is registered.
        /// </summary>
        private TCPConnectionClient()
        {
        }

        public static TCPConnectionClient Create()
        {
            lock (mClients)
            {
                TCPConnectionClient client = new TCPConnectionClient();
                mClients.Add(client);
                return client;
            }
        }

        /// <summary>
        /// Stop also takes the mClients lock (re-entrant on the same thread) and removes itself
        /// from the list, so the clients are stopped from a copy; Clear afterwards empties the
        /// list either way.
        /// </summary>
        public static void StopAllClients()
        {
            lock (mClients)
            {
                new List<TCPConnectionClient>(mClients).ForEach(x => x.Stop());
                mClients.Clear();
            }
        }

        #endregion

        /// <summary>
        /// Log number given by Start: the shared counter's value after this client started
        /// successfully.
        /// </summary>
        private int mConnectionIndex;
        private const int PORT = 10101;
        private const int TCP_BUF_SIZE = 1048576;
        private const int TAIL_SIZE = 1;
        /// <summary>
        /// End-of-packet marker byte, written after every sent payload and required after every
        /// received one.
        /// </summary>
        private const byte TERM_FLAG = 94;
        /// <summary>
        /// Shared by all instances. Each successful Start increments it, so the first client
        /// started is number 1.
        /// </summary>
        private static int mConnectionCount = 0;

        private bool mConnected = false;
        private Socket mSocket = null;
        private int mWorkPort;
        private ITCPReceiver mReceiver;

        #region APIs for requester

        /// <summary>
        /// Returns 1 when the socket connects and the first asynchronous read is posted, and -1
        /// otherwise. The receiver is stored before connecting, so a callback that fires right away
        /// already has a target.
        /// </summary>
        internal int Start(ITCPReceiver rcv)
        {
            mReceiver = rcv;
            mConnected = Connect();
            if (mConnected)
            {
                if (!Receive(this))
                    return -1;

                mConnectionCount++;
                mConnectionIndex = mConnectionCount;

                TCPLog.d(" ############# the " + mConnectionIndex + "'th tcp client started #############");

                return 1;
            } else
                return -1;            
        }

        /// <summary>
        /// Returns at once unless connected, so a repeated call only logs. mConnected is cleared
        /// before the socket is closed; the pending receive that then completes finds the client
        /// already stopped and reports no error.
        /// </summary>
        internal void Stop()
        {
            TCPLog.d(" ############# the " + mConnectionIndex + "'th tcp client stopped !!!!! #############");

            if (!mConnected)
                return;

            mConnected = false;

            if (mSocket != null)
            {
                try
                {
                    // Only a socket that is still connected is shut down, closed and unregistered.
                    // A socket that has already disconnected is just dropped.
                    if (mSocket.Connected)
                    {
                        mSocket.Shutdown(SocketShutdown.Both);
                        mSocket.Close();
                        lock (mClients)
                        {
                            mClients.Remove(this);
                        }
                    }
                    mSocket = null;
                }
                catch (Exception)
                {
                    TCPLog.e("exception caught when stopping tcp");
                }
            }
        }

        /// <summary>
        /// Returns false without sending unless the client is started and the socket shows no
        /// pending error. Example: a 10-byte payload goes out as 15 bytes: 00 00 00 0F, then the
        /// payload, then TERM_FLAG. Only SocketException is caught; any other exception reaches the
        /// caller.
        /// </summary>
        internal bool Send(byte[] data)
        {
            TCPLog.d(" Enter Send");
            if (!(mConnected == true && IsConnected(mSocket)))
            {
                TCPLog.e(" ##Connection is not established or lost, but try to send data !!");
                return false;
            }

            try
            {
                int size = data.Length;
                byte[] lenBytes = IntToByteArray(size + SocketState.HEADER_SIZE + TAIL_SIZE); //4 bytes length, data, 1 byte packet closure
                byte[] allData = new byte[size + SocketState.HEADER_SIZE + TAIL_SIZE];
                Array.Copy(lenBytes, 0, allData, 0, SocketState.HEADER_SIZE);
                Array.Copy(data, 0, allData, SocketState.HEADER_SIZE, size);
                allData[allData.Length - 1] = TERM_FLAG;

                int remained = size + SocketState.HEADER_SIZE + TAIL_SIZE;
                int nSentIndex = 0;
                // Socket.Send may accept fewer bytes than offered, so sending repeats from the
                // advanced index until the whole frame is out.
                while (remained > 0)
                {
                    int sent = this.mSocket.Send(allData, nSentIndex, remained, SocketFlags.None);
                    remained -= sent;
                    TCPLog.d(" ##### " + sent + " bytes sent, " + remained + " bytes remained");
                    nSentIndex += sent;
                }
                return true;
            }
            catch (SocketException ex)
            {
                TCPLog.e("exception rasied with send  -> " + ex.Message + "Error code: " + ex.ErrorCode);
                return false;
            }
        }

        #endregion

        #region private methods

        private bool Connect()
        {
            try
            {
                // Both buffers are sized before connecting, with the receive buffer five times the
                // send buffer.
                mSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                mSocket.SendBufferSize = TCP_BUF_SIZE;
                mSocket.ReceiveBufferSize =  TCP_BUF_SIZE * 5;
            }
            catch (SocketException e)
            {
                TCPLog.e(e.Message);
                return false;
            }

            IPAddress ipAddress = IPAddress.Parse("127.0.0.1");
            mWorkPort = PORT;
            IPEndPoint ipEnd;
            try
            {
                ipEnd = new IPEndPoint(ipAddress, mWorkPort);

                mSocket.Connect(ipEnd);
                TCPLog.d("Connection has been established on port:" + mWorkPort);
                return true;
            }
            catch (Exception e)
            {
                // Closes the failed socket; Start then returns -1.
                mSocket.Close();
                TCPLog.d("Connected but error happed. #"+e.Message);
                return false;
            }
        }

        private int Receive()
        {
            Receive(this);
            return 1;
        }

        /// <summary>
        /// Receive state of one connection, kept across reads. Buffer holds one socket read of up
        /// to BUFFER_SIZE bytes, Header collects the 4 length bytes and Data collects the payload.
        /// DataReceived counts the header and payload bytes of the current packet, and PkgLen stays
        /// 0 until the length has been decoded.
        /// </summary>
        private class SocketState
        {
            internal const int HEADER_SIZE = 4;
            internal const int BUFFER_SIZE = 66560;

            internal SocketState() {
                Header = new byte[HEADER_SIZE];
                Buffer = new byte[BUFFER_SIZE];
                Reset();
            }

            internal byte[] Header { get; private set; }
            internal byte[] Buffer { get; private set; }
            internal byte[] Data { get; set; }
            internal int DataReceived { get; set; }
            internal int PkgLen { get; set; }

            internal TCPConnectionClient TcpClient { get; set; }
            internal Socket WorkSocket { get; set; }

            /// <summary>
            /// Runs after each dispatched packet and after errors. Data is set to null instead of
            /// being cleared, so the array handed to the receiver is never written again and the
            /// next packet gets a new array.
            /// </summary>
            internal void Reset()
            {
                Header[0] = 0;
                Header[1] = 0;
                Header[2] = 0;
                Header[3] = 0;

                PkgLen = 0;
                DataReceived = 0;
                Data = null;
            }
        } //SocketState

        /// <summary>
        /// Creates the single SocketState for this connection. ReceiveCallback passes the same
        /// object to every later read, which is what lets a packet split across reads be assembled.
        /// Returns false if posting the read throws.
        /// </summary>
        private bool Receive(TCPConnectionClient tc)
        {
            try
            {
                SocketState ss = new SocketState();
                ss.WorkSocket = tc.mSocket;
                ss.TcpClient = tc;
                #region Receive something from server
                tc.mSocket.BeginReceive(ss.Buffer, 0, SocketState.BUFFER_SIZE, SocketFlags.None, new AsyncCallback(ReceiveCallback), ss);
                #endregion
                return true;
            }
            catch (Exception e)
            {
                TCPLog.e(e.ToString());
                return false;
            }
        }

        /// <summary>
        /// Returns false when the client is stopped, the socket is null, Poll throws or an error is
        /// pending on the socket. Poll waits at most 1 microsecond.
        /// </summary>
        private bool IsConnected(System.Net.Sockets.Socket socket)
        {
            if (!mConnected)
            {
                return false;
            }

            try
            {
                if (socket == null)
                {
                    return false;
                }

                bool poll = socket.Poll(1, SelectMode.SelectError);

                if (poll == true)
                {
                    TCPLog.e("socket.Poll return true. there is error with the socket. ");
                    return false;
                }

                return true;
            }
            catch (Exception exc)
            {
                TCPLog.e("Error: exception happened in IsConnected. " + exc.StackTrace);
                return false;
            }
        }

        #region utilities

        /// <summary>
        /// Big-endian: 300 gives 00 00 01 2C.
        /// </summary>
        private static byte[] IntToByteArray(int value)
        {

            byte[] intBytes = new byte[] {
		(byte)((value >>24) & 0xFF),
		(byte)((value >> 16) & 0xFF),
		(byte)((value >>  8) & 0xFF),
		(byte)((value >>  0) & 0xFF),
	    };
            return intBytes;
        }

        /// <summary>
        /// Reverse of IntToByteArray. A first byte of 0x80 or more yields a negative value, which
        /// ConsumeData rejects as a length.
        /// </summary>
        private static int ByteArrayToInt(byte[] arr, int pos)
        {
            int val = 0;
            val |= arr[pos] << 24;
            val |= arr[pos + 1] << 16;
            val |= arr[pos + 2] << 8;
            val |= arr[pos + 3];
            return val;
        }

        /// <summary>
        /// Exceptions from the receiver are logged here, so they cannot reach ReceiveCallback,
        /// whose catch would stop the connection.
        /// </summary>
        private static void DispatchData(ITCPReceiver receiver, byte[] data)
        {
            if (receiver != null)
            {
                try
                {
                    TCPLog.d("dispatching " + data.Length + " bytes to the receiver.. #1  ");
                    receiver.OnData(data);
                }
                catch (Exception e)
                {
                    TCPLog.e("Error happened in DispatchData: " + e.Message);
                    TCPLog.e("Call stack: " + e.StackTrace);
                }
            }
            else
            {
                TCPLog.e("no receiver specified");
            }
        }

        /// <summary>
        /// Grows Data to hold at least needed bytes. The new size is the largest of needed,
        /// BUFFER_SIZE and twice the current size, capped at total, the payload length. Because of
        /// the cap, the array that is dispatched is exactly the payload length. Example: a
        /// 200000-byte payload that arrives in chunks of 66556, 66560, 66560 and 324 bytes grows
        /// Data to 66560, then 133120, then 200000.
        /// </summary>
        private static void EnsureDataCapacity(SocketState ss, int needed, int total)
        {
            int current = ss.Data == null ? 0 : ss.Data.Length;
            if (current >= needed)
            {
                return;
            }
            // long arithmetic keeps current * 2 from overflowing before the cap is applied.
            long size = Math.Max((long)needed, Math.Max((long)SocketState.BUFFER_SIZE, (long)current * 2));
            size = Math.Min(size, (long)total);
            byte[] grown = new byte[(int)size];
            if (ss.Data != null)
            {
                Buffer.BlockCopy(ss.Data, 0, grown, 0, current);
            }
            ss.Data = grown;
        }

        /// <summary>
        /// Handles one packet in stages: header bytes, then the length (decoded once), then
        /// payload, then the end marker, dispatching and resetting when the marker matches. Returns
        /// the number of bytes of ss.Buffer used from start, or -1 for a length of 4 or less or a
        /// wrong marker. It finishes at most one packet per call; ReceiveCallback calls it again
        /// for the rest of the read.
        /// </summary>
        private static int ConsumeData(SocketState ss, int leftover, int start)
        {
            TCPLog.d(string.Format("ConsumeData: {0} leftover, starting at {1}", leftover, start));
            int chunk;
            int consumed = 0;
            if (ss.DataReceived < SocketState.HEADER_SIZE)
            {
                chunk = Math.Min(leftover, SocketState.HEADER_SIZE - ss.DataReceived);
                Buffer.BlockCopy(ss.Buffer, start, ss.Header, ss.DataReceived, chunk);
                leftover -= chunk;
                ss.DataReceived += chunk;
                consumed += chunk;
                start += chunk;
            }

            // With the header complete but nothing left in this read, PkgLen is still 0, so the
            // length is decoded on the next call.
            if (ss.DataReceived < SocketState.HEADER_SIZE || leftover <= 0)
            {
                return consumed;
            }

            if (ss.PkgLen == 0)
            {
                ss.PkgLen = ByteArrayToInt(ss.Header, 0);
                if (ss.PkgLen <= SocketState.HEADER_SIZE)
                {
                    return -1; // invalid package given
                }
                TCPLog.d(string.Format("ConsumeData: pkgLen = {0}", ss.PkgLen));
            }

            // Payload bytes already stored, which is also the write offset into Data.
            int leftHVal = ss.DataReceived - SocketState.HEADER_SIZE;

            // Trace: header 00 00 00 0F with nothing stored gives 15 - 4 - 1 - 0 = 10 payload
            // bytes still needed.
            int dataRequired = ss.PkgLen - SocketState.HEADER_SIZE - TAIL_SIZE - leftHVal;

            if (dataRequired > 0)
            {
                if (ss.Data == null)
                {
                    TCPLog.d(string.Format("ConsumeData: dataRequired = {0}", dataRequired));
                }
                chunk = Math.Min(leftover, dataRequired);

                EnsureDataCapacity(ss, leftHVal + chunk, ss.PkgLen - SocketState.HEADER_SIZE - TAIL_SIZE);
                Buffer.BlockCopy(ss.Buffer, start, ss.Data, leftHVal, chunk);
                ss.DataReceived += chunk;
                leftover -= chunk;
                consumed += chunk;
                start += chunk;
            }

            // The marker is checked only once the whole payload is in and this read still has a
            // byte left; otherwise it comes from a later read.
            if ((ss.DataReceived + TAIL_SIZE) == ss.PkgLen && leftover >= TAIL_SIZE)
            {
                byte term = ss.Buffer[start];
                if (term != TERM_FLAG)
                {
                    TCPLog.d(string.Format("ConsumeData: data is corrupt!"));
                    return -1; // package data is corrupt
                }
                // start is not advanced for the marker because the method returns right after.
                consumed++; // consume the term flag
                DispatchData(ss.TcpClient.mReceiver, ss.Data);
                ss.Reset();
            }
            return consumed;
        } // ConsumeData

        #endregion

        /// <summary>
        /// Loops ConsumeData until every byte of the read is used, so one read may complete several
        /// packets and one packet may span several reads. On a bad packet, both the partial packet
        /// and the rest of that read are discarded. The read is re-posted with the same SocketState
        /// only while the socket is connected. After Stop closes the socket, the pending read still
        /// completes here, but OnError does nothing because mConnected is already false.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            TCPLog.d("ReceiveCallback: data received");
            SocketState ss = (SocketState)ar.AsyncState;
            Socket s = ss.WorkSocket;
            
            if (!s.Connected)
            {
                TCPLog.d("ReceiveCallback: socket is disconnected");
                OnError();
                return;
            }

            try
            {
                int bytesRead = s.EndReceive(ar);
                TCPLog.d("#< received: " + bytesRead + " bytes data");
                if (bytesRead > 0)
                {
                    int offset = 0;
                    int leftover = bytesRead;
                    do
                    {
                        int consumed = ConsumeData(ss, leftover, offset);
                        if (consumed < 0)
                        {
                            OnError();//the last package is not within the FINISH signal
                            ss.Reset();
                            break;
                        }
                        offset += consumed;
                        leftover = bytesRead - offset;
                        TCPLog.d(string.Format("ReceiveCallback: {0} bytes consumed, {1} leftover", consumed, leftover));
                    } while (leftover > 0);
                }
                else // bytesRead == 0
                {
                    OnError();//Socket was closed or no bytes ready in blocking model.
                    ss.Reset();
                }

                if (s.Connected)
                {
                    s.BeginReceive(ss.Buffer, 0, ss.Buffer.Length, SocketFlags.None, new AsyncCallback(ReceiveCallback), ss);
                }
            }
            catch (Exception e)
            {
                TCPLog.e("ERROR type: " + e.GetType() + " err:" + e);
                OnError();
            }
        }

        /// <summary>
        /// Stop runs before the receiver is told, so mConnected is already false and later errors
        /// on this client are not reported again.
        /// </summary>
        private void OnError()
        {
            if (mConnected)
            {
                Stop();

                TCPLog.e(" @@OnError invoked");

                if (mReceiver != null)
                {
                    mReceiver.OnError((int)ReceiverErrCode_e.COMMUNICATION_FAILED);
                }
            }
        }

        #endregion
    }
}

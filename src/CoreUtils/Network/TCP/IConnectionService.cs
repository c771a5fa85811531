namespace CoreUtils.Network.TCP
{
    /// <summary>
    /// The link to the agent app on the phone. A request's first 4 bytes are its message id; the
    /// reply carrying that id goes to the callback the request was sent with, as ReceiveSuccess. A
    /// send that fails is reported as SendError, and requests still waiting when the link is lost
    /// as ReceiveError, each with the request's own bytes. A request that was sent is not
    /// reported again (the adapters wait for its reply).
    /// </summary>
    public interface IConnectionService
    {
        enum DataTransferStatus
        {
            ReceiveSuccess,
            ReceiveError,
            SendSuccess,
            SendError,
        }

        delegate void DataTransferStatusCallbak(DataTransferStatus status, byte[] data);

        bool SendData(byte[] data, DataTransferStatusCallbak callback);

        /// <summary>
        /// Forgets the requests sent with this callback; their replies are dropped.
        /// </summary>
        void Stop(DataTransferStatusCallbak callback);
    }
}

namespace DALMEVIA.PCSuit
{
    /// <summary>
    /// What TCPConnectionClient reports to its receiver's OnError, as an ErrorCodes value.
    /// </summary>
    internal enum ReceiverErrCode_e
    {
        COMMUNICATION_FAILED = ErrorCodes.CONNECTION_LOST,
    }
}

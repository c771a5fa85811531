namespace DALMEVIA.PCSuit.Network.ConnectionService.SD
{
    /// <summary>
    /// Codes an ErrorCallback of a file transfer receives.
    /// </summary>
    internal static class ConnectionStatus
    {
        /// <summary>
        /// The link to the phone went down.
        /// </summary>
        internal const int E_CONNDISCON = ErrorCodes.CONNECTION_LOST;
    }
}

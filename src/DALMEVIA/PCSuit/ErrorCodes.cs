/*
 * Integer error codes for connection, send and receive failures, plus 100 for unknown errors.
 */
namespace DALMEVIA.PCSuit
{
    static class ErrorCodes
    {
        /// <summary>
        /// Zero is a real error code here, so a zero value cannot be read as success.
        /// </summary>
        internal const int NOT_CONNECTED = 0;
        internal const int NOT_BINDED = 1;
        internal const int SEND_ERROR = 2;
        internal const int RECEIVE_FAILED = 3;
        internal const int CONNECTION_LOST = 4;
        internal const int ERROR_IN_ONDATA = 5;
        internal const int UNKNOWN_ERRO = 100;
        
    }
}

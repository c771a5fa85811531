/*
 * Contract for receiving raw byte data and integer error codes as callbacks.
 */
namespace DALMEVIA.PCSuit
{
    internal interface ITCPReceiver
    {
        void OnData(byte[] data);
        void OnError(int ErrorCode);
    }
}

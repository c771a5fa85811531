/*
 * Outcomes a call-log query can report: success, failed or invalid.
 */
namespace DALMEVIA.PCSuit.Adapter.CallLog
{
    internal enum CallLogsQueryState
    {
        Success = 0,
        Failed = 1,
        Invalid = 2,
    }
}

/*
 * Sends TCP client log messages to LogEx under the "[TCP]" tag: e as errors, d as trace.
 */
namespace DALMEVIA.PCSuit {
    /// <summary>
    /// 功能描述: Log
    /// </summary>
    internal static class TCPLog {

        public static void e(string msg) {
            LogEx.ERROR("[TCP]", msg);
        }

        public static void d(string msg) {
            LogEx.TRACE("[TCP]", msg);
        }
    }
}

using System.Net;

namespace StubServer
{
    /// <summary>
    /// The answers the remote servers compute, by host and path.
    /// </summary>
    internal static class Routes
    {
        internal static bool Answer(HttpListenerRequest request, byte[] body, HttpListenerResponse response)
        {
            return false;
        }
    }
}

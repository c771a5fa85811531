using System.Net.NetworkInformation;

namespace DALMEVIA.PCSuit.Network
{
    /// <summary>
    /// utility methods for Internet actions
    /// </summary>
    internal static class InternetUtils
    {

        /// <summary>
        /// check whether a network connection is available or not.
        /// </summary>
        public static bool IsNetworkAvailable()
        {       
            // True if any interface is up; this does not prove internet reachability.
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}

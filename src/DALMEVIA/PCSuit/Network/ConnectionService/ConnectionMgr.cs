using CoreUtils.Network.ConnectionService;
using CoreUtils.Network.TCP;

namespace DALMEVIA.PCSuit.Network.ConnectionService
{
    /// <summary>
    /// Hands out the parts of the phone link: the shared connection service the adapters send
    /// through, the request builders, a connection of its own for a receiver, and the device
    /// monitor (DeviceManagerEx).
    /// </summary>
    internal class ConnectionMgr
    {
        private static readonly ConnectionMgr mInstance = new ConnectionMgr();
        private readonly TCPConnectionService mConnectionService = new TCPConnectionService();
        private readonly DataProviderParse mBuilder = new DataProviderParse();

        internal static ConnectionMgr GetInstance()
        {
            return mInstance;
        }

        internal IConnectionService GetConnectionService()
        {
            return mConnectionService;
        }

        internal ICmdDataTableBuildService GetCmdBuildService()
        {
            return mBuilder;
        }

        internal ISQLDataTableBuildService GetSQLBuildService()
        {
            return mBuilder;
        }

        /// <summary>
        /// A new connection to the agent for the receiver, or null when the agent cannot be reached.
        /// </summary>
        internal ITCPConnection GetConnection(ITCPReceiver receiver)
        {
            TCPConnectionClient client = TCPConnectionClient.Create();
            return client.Start(receiver) == 1 ? client : null;
        }

        internal IDeviceMonitor GetDeviceMonitor()
        {
            return DeviceManagerEx.GetInstance();
        }
    }
}

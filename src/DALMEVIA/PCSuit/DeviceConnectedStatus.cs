/*
 * Lists six device connection states, numbered consecutively from zero to five.
 */
namespace DALMEVIA.PCSuit
{
    internal enum DeviceConnectedStatus
    {
        SDMount2Phone = 0,
        SDMount2PC = 1,
        PurePhone = 2,
        PureDiskMode = 3,
        Offline = 4,
        Invalid = 5
    }
}

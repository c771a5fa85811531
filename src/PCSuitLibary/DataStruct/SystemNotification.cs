namespace PCSuitLibary.DataStruct
{
    /// <summary>
    /// A notification the phone sends, handed to NormalSystemNotificationCallBack.
    /// </summary>
    public class SystemNotification
    {
    }
}

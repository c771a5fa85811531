using PCSuitLibary.CloudServer;
using PCSuitLibary.UserLog;
using PCSuitLibary.UserLog.Data;
using ThreadMessaging;

namespace NorviTecHelper
{
    /// <summary>
    /// The helper program UserActionLog.StartLog starts: it reads what UserActionLog posts to the
    /// mailbox and hands each message to LogProcess, which batches, encrypts and uploads.
    /// </summary>
    static class Program
    {
        static void Main()
        {
            LogProcess process = new LogProcess();
            MailBox mailBox = MailBox.GetInstance();
            while (true)
            {
                ProgressPara para = mailBox.RunReader(1000) as ProgressPara;
                if (para == null)
                    continue;
                switch (para.functionName)
                {
                    case "Start": process.Start(); break;
                    case "AddLog": process.AddLog((LogDataItem)para.paraContent, para.paraIsTrigtoSend); break;
                    case "SendDataToServer": process.SendDataToServer((DataContentItem)para.paraContent, para.serverAddress); break;
                    case "SetPhoneOS": process.SetPhoneOS((DeviceLog)para.paraContent); break;
                    case "Exit": process.Exit(); break;
                }
            }
        }
    }
}

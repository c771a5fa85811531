/*
 * Log entry with no fields; its class name is RestoreViaVcardLog.
 */
using System;
namespace PCSuitLibary.UserLog.Action
{
    public class RestoreViaVcardLog : UserLogBase
    {
    }
}

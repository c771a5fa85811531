/*
 * Records a backup or restore run and how it ended; with no override, its class name is BRLog.
 */
using System;
namespace PCSuitLibary.UserLog.Action
{
    public class BRLog : UserLogBase
    {
        public enum Type
        {
            Backup,
            Restore
        }

        public enum Status
        {
            SUCCESS,
            CANCEL,
            PULLZIPERROR,
            TIMEOUT,
            EXCEPTION,
            TRANSERROR,
            PROGRESSERROR,
            ZIPFAILED,
            UNZIPFAILED,
            NOSPACE,
            APPUNZIPFAILED,
            JSONERROR,
            /// <summary>
            /// SUCCESS through JSONERROR take 0 to 11, while STOP is set apart at 100.
            /// </summary>
            STOP = 100
        }
        public Type type;
        public Status status;
    }
}

/*
 * Defines exception types with fixed messages. Connection failures share the base
 * ConnectionException, whose message is passed straight through. The two adb.exe types derive from
 * Exception directly, so a catch of ConnectionException doesn't see them.
 */
using System;


namespace DALMEVIA.PCSuit
{
    class ConnectionException : Exception
    {
        internal ConnectionException(string err)
            : base(err)
        {

        }

    };

    class ConnectionLostException : ConnectionException
    {
        internal ConnectionLostException() : base("the connection is lost")
        {
        }
    };

    class AdbNotExist : ConnectionException
    {
        internal AdbNotExist()
            : base("adb.exe can not be found")
        {

        }
    };

    class DeviceOffLine : ConnectionException
    {
        internal DeviceOffLine()
            : base("the device is offline")
        { }

    }

    class NoAvailableDevice : ConnectionException
    {
        internal NoAvailableDevice()
            : base("no devices available")
        {

        }
    };

    class BadCommand : ConnectionException
    {
        /// <summary>
        /// The message ends with the command text as given, e.g. "the command can not be
        /// executed:devices".
        /// </summary>
        internal BadCommand(string cmd)
            : base("the command can not be executed:" + cmd)
        {
        }
    }

    class ADBProblem : Exception
    {
        internal ADBProblem()
            : base("adb.exe wrote more than 100 lines")
        {
        }
    }


    class ADBTimeOut : Exception
    {
        internal ADBTimeOut()
            : base("adb.exe time out")
        {

        }
    }
}

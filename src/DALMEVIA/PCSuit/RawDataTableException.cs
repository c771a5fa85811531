/*
 * Exception carrying an error code and an error message as two strings, both set by the
 * constructor and read-only outside the class.
 */
using System;

namespace DALMEVIA.PCSuit
{
    internal class RawDataTableException : Exception
    {
        internal RawDataTableException(string errCode, string errMessage)
        {
            this.ErrCode = errCode;
            this.ErrMessage = errMessage;
        }

        internal string ErrCode
        {
            get;
            private set;
        }

        internal string ErrMessage
        {
            get;
            private set;
        }
    }
}

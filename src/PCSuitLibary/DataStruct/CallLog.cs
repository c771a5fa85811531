/*
 * Describes one call log entry.
 */
using System;

namespace PCSuitLibary.DataStruct
{
    internal class CallLog
    {
        public string ID;
        public string Name;
        public string NumberLabel;
        public Contact.Phone.Type NumberType;
        public DateTime Date;
        public string Duration;
        public string IsNew;
        public string Number;
        public CallLogsType Type;

        /// <summary>
        /// Number type, date and call type start as NOTSET or DateTime.MinValue, so fields that
        /// were never filled can be told from real values.
        /// </summary>
        public CallLog()
        {
            NumberType = Contact.Phone.Type.NOTSET;
            Date = DateTime.MinValue;
            Type = CallLogsType.NOTSET;
        }

        /// <summary>
        /// NOTSET is -1, so it cannot clash with the direction codes 1 to 3.
        /// </summary>
        public enum CallLogsType
        {
            INCOMING = 1,
            OUTGOING = 2,
            MISSED = 3,
            NOTSET = -1
        }
    }
}

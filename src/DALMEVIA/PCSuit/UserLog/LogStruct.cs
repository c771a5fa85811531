/*
 * Defines the shapes of uploaded log batches. LogBase holds the phone, PC and client details that
 * each batch shares. LogStruct adds a list of typed text items, and LogDataStruct adds a list of
 * content items tagged with a category.
 */
using System;
using System.Collections.Generic;

namespace DALMEVIA.PCSuit.UserLog
{
    public class LogDataItem {

        public LogDataItem(string type, string value) {
            this.type = type;
            this.value = value;
            // The timestamp is taken at construction and formatted with the current culture's
            // default date and time pattern.
            time = String.Format("{0}", DateTime.Now);
        }
        public string type;

        public string value;

        public string time;
    }

    public class LogBase {
        public string guid;
        public string phoneOS;
        public string phoneType;
        public string phoneBrand;
        public string pcOS;
        public string pcOSBits;
        public string pcScreen;
        public string clientVersion;
        public string source;
        public string ipAddress;
    }

    public class LogStruct : LogBase
    {
        public List<LogDataItem> logPair;
    }

    public class LogDataStruct : LogBase {
        public List<DataContentItem> logPair;
    }

    public class DataContentItem
    {
        public DataType type;
        public string content;

        public enum DataType
        {
            Notset = 0,
            App = 100,
            Video = 200,
            Music = 300,
            Ebook = 400,
        };
    }
}

/*
 * Declares a nested enum of integer codes, grouped by comment into areas such as system, SMS,
 * apps, photos, e-books, file handling, heartbeat and stop. A member without an explicit value
 * takes the previous member's value plus one.
 */
using System;

namespace DALMEVIA.PCSuit
{
    static class DataTableHeaderType
    {
        internal enum Type
        {

            Exception = -1,
            // System
            SystemNotification = 0x00,
            Data,
            Query,
            Delete,
            Insert,
            Update,
            /// <summary>
            /// This block restarts numbering, so InsertProgress, UpdateProgress and DeleteProgress
            /// are 0x32, 0x33 and 0x34, while Data through Update above are 0x01 to 0x05.
            /// </summary>
            InsertProgress = 0x32,
            UpdateProgress,
            DeleteProgress,
            QueryPartData = 0x09,

            // SMS SendSMS
            SMSSend = 0x0a,
            SMSReceive,
            SMSReSend,

            //APP
            GetAppList = 0x14,
            AppList,

            //Photo
            SetPhoto = 0x50,
            MediaScan = 0x190,
            VideoThumbnail,
            ImageScan = 0x258,
            ImageThumbnail,
            ImageSetWallpaper,

            EbookQuery = 0x2bd,
            EbookEdit = 0x2be,
            EbookDelete = 0x2bf,

            // FileEx
            ApkInstall = 0x321,
            ApkUnInstall,

            // FileExplore
            FEStart = 0x385,
            FEStop = 0x386,

            // System
            SystemInfo = 0x2710,

            //HeartBeat
            HeartBeat = 0x2711,

            // Stop
            ServicesStop = 0x186a0
        }
    }
}

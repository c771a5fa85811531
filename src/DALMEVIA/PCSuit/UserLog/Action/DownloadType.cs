/*
 * Defines download kinds as integer codes; only the first three members have values set
 * explicitly.
 */
using System;

namespace DALMEVIA.PCSuit.UserLog.Action
{
    public enum DownloadType
    {
        Video = 1,
        Music = 2,
        EBook = 3,
        /// <summary>
        /// Unassigned members count on from EBook, so this is 4 and DOWNLOAD_UPDATE is 10;
        /// inserting or reordering members here shifts every later value.
        /// </summary>
        DOWNLOAD_ANDROID_CLIENT,
        DOWNLOAD_MUSICBOX,
        DOWNLOAD_MUSIC,
        DOWNLOAD_APP,
        DOWNLOAD_APPMARKET,
        DOWNLOAD_EXT,
        DOWNLOAD_UPDATE,
    }

}

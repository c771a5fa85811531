/*
 * Media kinds a download can be, numbered from 1; 0 matches no member.
 */
using System;

namespace PCSuitLibary.UserLog.Action
{
    public enum DownloadType
    {
        Video = 1,
        Music = 2,
        EBook = 3,
        Ringtone = 4,
        Photo = 5
    }
}

/*
 * Operation kinds for performance logs, numbered in bands: list queries 1 to 8, adds and transfers
 * 21 to 29, backup and restore 101 and 102. Numbers between bands, such as 9, name no member.
 */
using System;

namespace PCSuitLibary.UserLog.Action.Performance
{
    public enum OpreationType
    {
        GetContactList      = 1,
        GetSmsList          = 2,
        GetMusicList        = 3,
        GetVideoList        = 4,
        GetPhotoList        = 5,
        GetEBookList        = 6,
        GetAppList          = 7,
        GetAppUpdateList    = 8,

        AddContact = 21,
        ImportContact       = 22,
        SendSms             = 23,
        TransVideo          = 24,
        TransEBook          = 25,
        InstallApp          = 26,
        TransMusic          = 27,
        TransPhoto          = 28,
        TransApp            = 29,

        BackUp              = 101, 
        Restore             = 102

    }
}

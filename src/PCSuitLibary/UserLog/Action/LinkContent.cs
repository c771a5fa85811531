/*
 * Link and button targets for click logs; NO_BACKUP and HAS_BACKUP reuse the values 0 and 1 of the
 * first two names, so they compare equal to them.
 */
using System;

namespace PCSuitLibary.UserLog.Action
{
    public enum LinkContent
    {
        NONEDEVICE = 0,
        CANCELAUTOCONNECT = 1,

        NO_BACKUP = 0,
        HAS_BACKUP = 1,
        VIDEO = 2,
        PHOTO = 3,
        MUSIC = 4,
        EBOOK = 5,
        KNOW = 6,
        SETTING_ACCOUNT_BUTTON = 7,
        SETTING_ACCOUNT_LINK = 8
    }
}

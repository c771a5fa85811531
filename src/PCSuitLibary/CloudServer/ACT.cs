/*
 * Numbered client actions, from opening the client and its tabs to clicking backup or restore;
 * values start at 1, so default 0 matches no member.
 */
namespace PCSuitLibary.CloudServer
{
    internal enum ACT
    {
        CLIENT_OPEN = 1,
        TODAY_FIRST_OPEN = 2,
        CREATE_GUID = 3,
        CONTACT_TAB_OPEN = 4,
        SMS_TAB_OPEN = 5,
        APP_TAB_OPEN = 6,
        MUSIC_TAB_OPEN = 7,
        VIDEO_TAB_OPEN = 8,
        EBOOK_TAB_OPEN = 9,
        PHOTO_TAB_OPEN = 10,
        BACKUP_BTN_CLICK = 11,
        RESTORE_BTN_CLICK = 12,
    }
}

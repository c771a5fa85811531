/*
 * Flags combine owner, group and other read, write and execute bits; for example rwxr-xr-x is
 * 256+128+64+32+8+4+1 = 493.
 */
using System;

namespace PCSuitLibary.PhoneFileSystem
{
    [Flags]
    public enum PhonePermission
    {
        OWNER_READ = 256,
        OWNER_WRITE = 128,
        OWNER_EXECUTE = 64,
        OWNER_GROUP_READ = 32,
        OWNER_GROUP_WRITE = 16,
        OWNER_GROUP_EXECUTE = 8,
        OTHER_READ = 4,
        OTHER_WRITE = 2,
        OTHER_EXECUTE = 1,
    }
}

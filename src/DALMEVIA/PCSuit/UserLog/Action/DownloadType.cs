using System;

namespace DALMEVIA.PCSuit.UserLog.Action
{
    /// <summary>
    /// Values start at 1, so a default zero matches no download kind.
    /// </summary>
    public enum DownloadType
    {
        Video = 1,
        Music = 2,
        EBook = 3
    }

}

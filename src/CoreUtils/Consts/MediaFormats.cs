namespace CoreUtils.Consts
{
    /// <summary>
    /// File kinds by extension, and the phone folders each kind is looked for in (as the phone
    /// names them; on a card mounted on the PC, "/sdcard" is the card's root).
    /// </summary>
    public static class MediaFormats
    {
        public static class Audio
        {
            public static readonly string[] value = { ".mp3", ".wma", ".wav", ".aac", ".ogg", ".m4a", ".amr", ".mid", ".flac" };
        }

        public static class Video
        {
            public static readonly string[] value = { ".mp4", ".3gp", ".avi", ".rmvb", ".flv", ".wmv", ".mkv", ".mov" };
        }

        public static class EBook
        {
            public static readonly string[] extensions = { ".txt", ".pdf", ".epub", ".umd", ".chm" };
            public static readonly string[] allScanDir = { "/sdcard/ebook", "/sdcard/Books", "/sdcard/Download" };
        }

        public static class Photo
        {
            public static readonly string[] extensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif" };
            public static readonly string[] cameraScanDirectories = { "/sdcard/DCIM" };
            public static readonly string[] albumScanDirectories = { "/sdcard/Pictures", "/sdcard/album" };
            public static readonly string[] currentScanDirectories = { "/sdcard/DCIM", "/sdcard/Pictures", "/sdcard/album" };
        }
    }
}

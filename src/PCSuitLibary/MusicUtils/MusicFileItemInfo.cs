/*
 * Plain record for one song that the playlist importers fill; duration and filesize are numbers
 * and the rest are strings.
 */
namespace PCSuitLibary.MusicUtils
{
    public class MusicFileItemInfo
    {
        public string album;
        public string alpic;
        public string artist;
        public long duration;
        public long filesize;
        public string format;
        public string size;
        public string songid;
        public string title;
        public string url;
    }
}

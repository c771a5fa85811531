/*
 * Plain data holder for one music file's details, such as title, artist, album, duration and size
 * as a number and as text.
 */
namespace DALMEVIA.PCSuit.Music
{
    public class MusicFileItemInfo
    {
        public string alpic;
        public string album;
        public long duration;
        public string format;
        public long filesize;
        public string size;
        public string songid;
        public string title;
        public string artist;
        public string url;

    }
}

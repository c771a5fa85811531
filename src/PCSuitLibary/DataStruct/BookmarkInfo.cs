/*
 * One bookmark row, with one field per column in BookmarkConstant.ColNames; only favicon holds raw
 * bytes.
 */
namespace PCSuitLibary.DataStruct
{
    public class BookmarkInfo
    {
        public string _id;
        public string title;

        public string url;

        public string visits;
        public string date;
        public string created;
        public string description;
        public string bookmark;
        public byte[] favicon;
    }
}

/*
 * Holds the content URI for browser bookmarks and the column names used to query it.
 */
namespace PCSuitLibary.DataStruct
{
    public class BookmarkConstant
    {
        public const string uri = @"content://mBrowser/bookmarks";

        /// <summary>
        /// Each column name matches a field of the same name in BookmarkInfo.
        /// </summary>
        public class ColNames
        {
            public const string _id = "_id";
            public const string title = "title";
            public const string url = "url";
            public const string visits = "visits";
            public const string date = "date";
            public const string created = "created";
            public const string description = "description";
            public const string bookmark = "bookmark";
            /// <summary>
            /// Unlike the other columns, favicon maps to a byte array field.
            /// </summary>
            public const string favicon = "favicon";
        }
    }
}

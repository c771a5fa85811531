using System;

namespace CoreUtils.Consts.AndroidDataTables
{
    /// <summary>
    /// Kinds of table a request is about, and the type a reply carries (-1 for an exception,
    /// whose first row holds the error type and text).
    /// </summary>
    public enum Type
    {
        Exception = -1,
        General = 0,
        Thumbnail = 1,
        SysApp = 2,

        // Contact tables, by Android version: People, Group, Organization, ContactMethods,
        // GroupMembership, Phones and PhotosMime before 2.0; RawContacts, Groups and Data after.
        People = 10,
        Group,
        Groups,
        RawContacts,
        Data,
        Organization,
        ContactMethods,
        GroupMembership,
        Phones,
        PhotosMime,
    }

    /// <summary>
    /// The phone's image table (MediaStore images).
    /// </summary>
    public static class ImageList
    {
        public const string URI = "content://media/external/images/media";

        /// <summary>
        /// The columns a list query asks for, in the order ImageListHandleAdapter reads them.
        /// </summary>
        public static readonly string[] QueryProjection =
        {
            "_id", "_display_name", "mime_type", "_size", "title", "datetaken", "description", "_data",
            "latitude", "longitude", "orientation", "date_added", "date_modified",
        };

        public static readonly string[] QueryProjectionTypes = Array.ConvertAll(QueryProjection, c => "string");

        /// <summary>
        /// The columns an edit writes, in the order of the values ImageListHandleAdapter sends.
        /// </summary>
        public static readonly string[] InsertUpdateContents = { "_display_name", "title", "_data", "date_modified", "description" };

        public static readonly string[] InsertUpdateContentTypes = Array.ConvertAll(InsertUpdateContents, c => "string");
    }

    /// <summary>
    /// Google contact groups that are not imported (Android shows starred contacts by a flag).
    /// </summary>
    public static class UnHandleGroupName
    {
        private static readonly string[] mNames = { "Starred in Android" };

        public static bool Contains(string name)
        {
            return name != null && Array.IndexOf(mNames, name) >= 0;
        }
    }
}

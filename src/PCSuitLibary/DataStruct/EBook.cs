/*
 * Holds one e-book's listing data as public fields, with a type flag that marks the book as not
 * set or recent.
 */
using System;

namespace PCSuitLibary.DataStruct
{
    /// <summary>
    /// the ebook model to be used in PC Suite
    /// </summary>
    public class EBook : IDAttribute
    {
        public enum Type
        {
            NotSet = 0,
            Recent = 1,
        }

        public String displayName; 
        public String title;
        public String extension;
        public String size;
        public long sizeLong;
        public String date_taken;
        public String date_modified;
        public String path;
        public Type type;

        public EBook()
        {
            // long.MinValue marks the numeric size as not yet filled in; it is set apart from the
            // text size field.
            sizeLong = long.MinValue;
        }
    }
}

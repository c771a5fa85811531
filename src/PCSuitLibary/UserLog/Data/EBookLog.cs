/*
 * Summarises e-books as a total count plus a table with one row for each file extension and its
 * count.
 */
using System.Collections.Generic;

namespace PCSuitLibary.UserLog.Data
{
    public class EBookLog : UserLogBase
    {
        public int count;
        /// <summary>
        /// Stays null until filled, and DataLogHelper only fills it when it is given a non-null
        /// list.
        /// </summary>
        public List<BookItem> table;

        public override string GetClassName()
        {
            return "EBookLog";
        }

        public class BookItem
        {
            public string extension;
            public int count;
        }
    }
}

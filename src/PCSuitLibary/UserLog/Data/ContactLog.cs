/*
 * Summarises contacts with a total count and, for each of seven contact fields, a zero/one/more
 * histogram of how many items contacts hold in that field. The constructor creates every
 * histogram, so callers can increment buckets without null checks. It is reported as
 * "ContactsLog".
 */
using PCSuitLibary.DataStruct;

namespace PCSuitLibary.UserLog.Data
{
    public class ContactLog : UserLogBase
    {
        public int count;
        public ItemCount company;
        public ItemCount phone;
        public ItemCount email;
        public ItemCount address;
        public ItemCount im;
        public ItemCount photo;
        public ItemCount member;

        public override string GetClassName()
        {
            return "ContactsLog";
        }

        public ContactLog()
        {
            company = new ItemCount();
            phone = new ItemCount();
            email = new ItemCount();
            address = new ItemCount();
            im = new ItemCount();
            photo = new ItemCount();
            member = new ItemCount();
        }

        /// <summary>
        /// Each value counts contacts with no items, exactly one item, or two or more items in a
        /// field.
        /// </summary>
        public class ItemCount
        {
            public int zero;
            public int one;
            public int more;
        }
    }
}

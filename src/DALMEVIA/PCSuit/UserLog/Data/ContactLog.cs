/*
 * A user log record that counts contacts and records, for each kind of contact detail, how many
 * contacts have none, one or more of it. It reports itself as ContactsLog.
 */
using DALMEVIA.PCSuit.Model;
using PCSuitLibary.UserLog;


namespace DALMEVIA.PCSuit.UserLog.Data
{ 
    public class ContactLog : UserLogBase
    {
        public class ItemCount
        {
            public int zero;

            public int one;

            public int more;
        };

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

        /// <summary>
        /// All seven counters are created here, so each starts non-null with every count at zero.
        /// </summary>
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
    }
}

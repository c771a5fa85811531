/*
 * Holds an SMS summary: the total message count plus two eight-bucket histograms, one counting
 * messages per sender and one counting messages per calendar day. The constructor creates both
 * histograms, so callers can increment buckets straight away.
 */
using PCSuitLibary.UserLog;

namespace DALMEVIA.PCSuit.UserLog.Data
{
    public class SMSLog : UserLogBase
    {
        public int count;
        public ItemCount person;
        public ItemCount date;

        public override string GetClassName()
        {
            return "SMSLog";
        }

        public SMSLog()
        {
            person = new ItemCount();
            date = new ItemCount();
        }

        /// <summary>
        /// Each field counts senders or days whose message total falls in one range, as filled by
        /// DataLogHelper: zero, one and two are exact, five is 3–5, ten 6–10, fifty 11–50, hundred
        /// 51–100, and more is anything above 100.
        /// </summary>
        public class ItemCount
        {
            public int zero;
            public int one;
            public int two;
            public int five;
            public int ten;
            public int fifty;
            public int hundred;
            public int more;
        }
    }
}

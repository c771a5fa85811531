/*
 * User-log entry for music that carries one args string, set by the constructor and reported under
 * the name "Music".
 */
using PCSuitLibary.UserLog;

namespace DALMEVIA.PCSuit.UserLog.Data
{
    public class MusicLogCommon : UserLogBase
    {
        public string args;
        /// <summary>
        /// A nested set of int counters. This class neither fills nor reads them, and only args is
        /// stored on the log entry itself.
        /// </summary>
        public class MusicLogStruct
        {
            public int m_scnt, m_fcnt, m_rcnt, m_lcnt, m_acnt, m_bcnt;
            public int m_2ina, m_5ina, m_10ina, m_20ina, m_50ina, m_nina, m_minina, m_maxina;
            public int m_2inb, m_5inb, m_10inb, m_20inb, m_50inb, m_ninb, m_mininb, m_maxinb;
            public int m_2inl, m_5inl, m_10inl, m_20inl, m_50inl, m_ninl, m_mininl, m_maxinl;
            public int m_noti, m_noar, m_noal, m_nodu, m_nopic, m_nolrc;
        }
 
        public override string GetClassName()
        {
            return "Music";
        }
        public MusicLogCommon(string args)
        {
            this.args = args;
        }
    }
}

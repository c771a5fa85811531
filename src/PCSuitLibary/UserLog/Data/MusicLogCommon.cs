/*
 * Reports a music log as one caller-supplied args string under the name "Music". Its nested
 * MusicLogStruct groups int counters under the existing music cost, album, artist, lyrics and
 * notification headings.
 */
using System;
using Newtonsoft.Json;

namespace PCSuitLibary.UserLog.Data
{
    public class MusicLogCommon : UserLogBase
    {
        public String args;

        public override string GetClassName()
        {
            return "Music";
        }

        public MusicLogCommon(string args)
        {
            this.args = args;
        }

        /// <summary>
        /// The album, artist and lyrics groups each have six fields whose names step through 2, 5,
        /// 10, 20, 50 and n, followed by a min field and a max field. Every counter starts at zero.
        /// </summary>
        public class MusicLogStruct
        {
            public int m_scnt;
            public int m_fcnt;
            public int m_rcnt;
            public int m_lcnt;

            // music cost
            public int m_acnt;
            public int m_bcnt;

            // music/album
            public int m_2ina;
            public int m_5ina;
            public int m_10ina;
            public int m_20ina;
            public int m_50ina;
            public int m_nina;

            public int m_minina;
            public int m_maxina;

            // artist
            public int m_2inb;
            public int m_5inb;
            public int m_10inb;
            public int m_20inb;
            public int m_50inb;
            public int m_ninb;

            public int m_mininb;
            public int m_maxinb;

            // lyrics
            public int m_2inl;
            public int m_5inl;
            public int m_10inl;
            public int m_20inl;
            public int m_50inl;
            public int m_ninl;

            public int m_mininl;
            public int m_maxinl;

            // notification
            public int m_noti;
            public int m_noar;
            public int m_noal;
            public int m_nodu;
            public int m_nopic;
            public int m_nolrc;


        }
    }
}

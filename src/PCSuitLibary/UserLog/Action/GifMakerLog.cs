/*
 * Records a GIF maker mode, RECORD or MANUAL, plus two integer fields.
 */
using System;
namespace PCSuitLibary.UserLog.Action
{
    class GifMakerLog : UserLogBase
    {
        public enum GifMode { RECORD, MANUAL}

        public GifMode mode;
        public int weibo;
        public int delete;
    }
}

/*
 * Five named sources numbered 0 to 4; the default value 0 is the first.
 */
using System;

namespace PCSuitLibary.UserLog.Action
{
    /// <summary>
    /// 抵挡酒来源
    /// </summary>
    public enum RivalName
    {
        QQ = 0,
        QIHU = 1,
        ND91 = 2,
        MOLO = 3,
        MOLO2 = 4

    }
}

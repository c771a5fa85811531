/*
 * Holds two logs about competing products: how long one ran and in what RuntimeState, and which
 * ones an install step reported.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;


namespace PCSuitLibary.UserLog.Action
{
    /// <summary>
    /// 记录竞品进程的驻留时间时间
    /// </summary>
    public class RivalRuntimeLog : UserLogBase
    {
        public RivalName Corp; 
        public int UsageTime;
        public RuntimeState RuntimeState;
    }

    /// <summary>
    /// 记录安装竞品的结果
    /// </summary>
    public class RivalInstallLog : UserLogBase
    {
        public List<RivalName> Corp; 

        public void SetCorpResult(List<RivalName> flags)
        {
            // Stores the caller's list reference itself, so later changes to that list also show
            // in this log.
            Corp = flags;
        }
    }
}

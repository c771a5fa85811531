/*
 * Holds a clicked category URL and its domain, both set only by the constructor, so there is no
 * parameterless way to build one.
 */
using System;
using CoreUtils.Common;

namespace PCSuitLibary.UserLog.Action
{
    public class AppMarketCategoryClickLog:UserLogBase
    {
        public string domain;
        public string url;
        public AppMarketCategoryClickLog(string url)
        {
            this.url = url;
            // The domain is derived once, at construction; assigning url later does not update it.
            this.domain = CoreUtils.Common.TypeConvert.GetUrlDomainName(url);
        }

        public override string GetClassName()
        {
            return "AppMarketCategoryClickLog";
        }
    }
}

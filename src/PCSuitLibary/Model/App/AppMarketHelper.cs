/*
 * Fetches market ratings and per-app recommendation lists for the apps on a connected device and
 * keeps them in static dictionaries keyed by package name, shared by all callers.
 * RetrieveRateScore asks the server only for packages not yet cached. UpdateAppsScore later copies
 * the cached rates onto app items as percentage strings and one-to-five ratings.
 * RefreshItemRecommend records the installed package names, saves them in user settings and
 * removes installed apps from cached recommendations. RetrieveItemRecommend returns a cached list,
 * or downloads one and prunes it the same way. Server replies are JSON arrays deserialized with
 * Json.NET.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using CoreUtils.Common;
using CoreUtils.Network.Protocols;
using Newtonsoft.Json;
using PCSuitLibary.Cache;
using PCSuitLibary.DataStruct;
using PCSuitLibary.Properties;
using PCSuitLibary.UserLog;
using Convert = System.Convert;
using ExpHandler = CoreUtils.Common.ExpHandler;

namespace PCSuitLibary.Model.App
{
    public class AppMarketHelper
    {
        private const string _APP_TAG = "[APP]";
        /// <summary>
        /// The score cache. This class only ever adds entries and skips packages already present,
        /// so a package keeps the first score fetched for it.
        /// </summary>
        private static Dictionary<string, MarketScoreItem> mScoresList;
        /// <summary>
        /// Recommendation lists keyed by the package they were fetched for. Lists are pruned in
        /// place once their apps are installed, so a list already handed out shrinks as well.
        /// </summary>
        private static Dictionary<string, List<MarketRecommandItem>> mItemRecommendsList;
        /// <summary>
        /// Package names from the last non-null AppManInfo given to RefreshItemRecommend; null
        /// until then.
        /// </summary>
        private static List<string> mInstalledPackageNamesList;
        public class MarketScoreItem
        {
            public string packageName;
            public string rateUninstall;
            public string rateHot;
        }
        public class MarketRecommandItem
        {
            public string packageName;
            public string title;
            public string downloadUrl;
            public string iconPath;
            public string detailUrl;
        }
        /// <summary>
        /// Gathers non-null package names from both the user and system lists, drops those already
        /// in the score cache, and fetches the rest. Returns false for a null info or on an
        /// exception, and otherwise returns the fetch result.
        /// </summary>
        public static bool RetrieveRateScore(AppManInfo info)
        {
            try
            {
                if (null == info)
                {
                    return false;
                }

                List<string> packageNames = new List<string>();
                if (info.userAppList != null)
                {
                    foreach (var item in info.userAppList)
                    {
                        if (item.packageName != null)
                        {
                            packageNames.Add(item.packageName);
                        }
                    }
                }

                if (info.sysAppList != null)
                {
                    foreach (var item in info.sysAppList)
                    {
                        if (item.packageName != null)
                        {
                            packageNames.Add(item.packageName);
                        }
                    }
                }
                if (mScoresList != null && mScoresList.Count > 0 && packageNames != null)
                {
                    try
                    {
                        for (int i = 0; i < packageNames.Count; i++)
                        {
                            if (mScoresList.ContainsKey(packageNames[i]))
                            {
                                // Stepping i back after RemoveAt keeps the next name from being
                                // skipped. Removing index 1 of [a,b,c] shifts c into index 1,
                                // which is then checked next.
                                packageNames.RemoveAt(i);
                                i--;
                            }
                        }
                    }
                    catch (Exception exce)
                    {
                        LogEx.WARN(_APP_TAG, exce.Message + exce.StackTrace);
                    }
                }
                return RetrieveRateScore(packageNames);
            }
            catch(Exception e)
            {
                LogEx.TRACE(_APP_TAG, e.Message + e.StackTrace);
            }
            
            return false;
        }
        /// <summary>
        /// Joins the names with a trailing comma, so ["a","b"] becomes "a,b,". It posts them as
        /// "packagenames" with the installation GUID in the URL, then adds each returned item whose
        /// package is not cached yet. Returns true also for an empty list or a null reply; only an
        /// exception gives false.
        /// </summary>
        private static bool RetrieveRateScore(List<string> appPackageNames)
        {
            try
            {
            if (null != appPackageNames && appPackageNames.Count > 0)
            {
                string packageNames = null;

                foreach (var item in appPackageNames)
                {
                    packageNames += item + ",";
                }
                NameValueCollection nvc = new NameValueCollection();
                nvc.Add("packagenames", packageNames);
                string result = HttpService.GetHttpPostResponseContent(ResourceLibary.App_Score_Url + "&guid=" + Config.GetGUIDValue(), nvc);

                if (null != result)
                {
                    List<MarketScoreItem> newList = JsonConvert.DeserializeObject<List<MarketScoreItem>>(result);
                    if (null != newList && newList.Count > 0)
                    {
                        if (mScoresList == null)
                        {
                            mScoresList = new Dictionary<string, MarketScoreItem>();
                        }
                        foreach (MarketScoreItem item in newList)
                        {
                            if (null != item && null != item.packageName)
                            {
                                lock (mScoresList)
                                {
                                    if (!mScoresList.ContainsKey(item.packageName))
                                    {
                                        mScoresList.Add(item.packageName, item);
                                    }
                                }
                            }
                        }
                    }
                    return true;
                }
            }
            return true;
            }
            catch(Exception e)
            {
                LogEx.TRACE(_APP_TAG, e.Message + e.StackTrace);
            }
            return false;
        }
        /// <summary>
        /// Overwrites rateHot, rateUninstall, uninstallRateInt and helth on every item, so an item
        /// with no cached or parsable score ends with nulls and zeros. Does nothing if the list is
        /// empty or no scores have been fetched yet.
        /// </summary>
        public static void UpdateAppsScore(ref List<AppItemInfo> appsList)
        {
            if (null == appsList || appsList.Count == 0||mScoresList==null)
            {
                return;
            }
            try
            {
                string hotdegree = null;
                string rateUninstall = null;
                int health = 0;
                int uninstallRateInt = 0;
                foreach (var item in appsList)
                {
                    hotdegree = null;
                    rateUninstall = null;
                    health = 0;
                    uninstallRateInt = 0;
                    lock (mScoresList)
                    {
                        if (null != mScoresList && mScoresList.ContainsKey(item.packageName))
                        {
                            MarketScoreItem scoreItem = mScoresList[item.packageName];
                            if (scoreItem != null)
                            {
                                float uninstallRate;
                                float hotdegreeRate;
                                if (float.TryParse(scoreItem.rateUninstall, out uninstallRate))
                                {
                                    // P1 formats the fraction as a percentage with one decimal in
                                    // the current culture, so 0.05 shows as 5.0 percent.
                                    rateUninstall = String.Format("{0:P1}", uninstallRate);
                                    // Maps the uninstall rate in steps of 0.2 to ratings from 5
                                    // down to 1, with a lower rate scoring higher: 0.05 gives 5,
                                    // 0.45 gives 3 and 0.9 gives 1.
                                    if (uninstallRate <= 0.2f)
                                    {
                                        uninstallRateInt = 5;
                                    }
                                    else if (uninstallRate <= 0.4f)
                                    {
                                        uninstallRateInt = 4;
                                    }
                                    else if (uninstallRate <= 0.6f)
                                    {
                                        uninstallRateInt = 3;
                                    }
                                    else if (uninstallRate <= 0.8f)
                                    {
                                        uninstallRateInt = 2;
                                    }
                                    else
                                    {
                                        uninstallRateInt = 1;
                                    }

                                    // The health rating uses uneven bounds of 0.03, 0.063, 0.15
                                    // and 0.5: 0.05 gives 4, 0.45 gives 2, and anything above 0.5
                                    // gives 1.
                                    if (uninstallRate <= 0.03)
                                    {
                                        health = 5;
                                    }
                                    else if (uninstallRate <= 0.063f)
                                    {
                                        health = 4;
                                    }
                                    else if (uninstallRate <= 0.15f)
                                    {
                                        health = 3;
                                    }
                                    else if (uninstallRate <= 0.5f)
                                    {
                                        health = 2;
                                    }
                                    else
                                    {
                                        health = 1;
                                    }
                                }
                                // The hot rate is only formatted and never rated; an unparsable
                                // value leaves it null.
                                if (float.TryParse(scoreItem.rateHot, out hotdegreeRate))
                                {
                                    hotdegree = String.Format("{0:P1}", hotdegreeRate);
                                }
                            }
                        }
                    }

                    item.rateHot = hotdegree;
                    item.rateUninstall = rateUninstall;
                    item.uninstallRateInt = uninstallRateInt;
                    item.helth = health;
                }
            }
            catch (Exception exce)
            {
                LogEx.WARN(_APP_TAG, exce.Message + exce.StackTrace);
            }
        }
        /// <summary>
        /// Rebuilds the installed list from both app lists, saves it as a JSON array under
        /// InstalledApps and refreshes the user recommendation cache. A null info leaves the
        /// previous list and settings untouched.
        /// </summary>
        private static void UpdateInstalledPackageNames(AppManInfo info)
        {
            if (info!=null)
            {
                mInstalledPackageNamesList = new List<string>();
                if (null != info.userAppList)
                {
                    foreach (AppItemInfo app in info.userAppList)
                    {
                        mInstalledPackageNamesList.Add(app.packageName);
                    }
                }
                if (null != info.sysAppList)
                {
                    foreach (AppItemInfo app in info.sysAppList)
                    {
                        mInstalledPackageNamesList.Add(app.packageName);
                    }
                }
                UserSettings.SetKeyValue(UserSettings.Type.InstalledApps, JsonConvert.SerializeObject(mInstalledPackageNamesList));
                //更新本地的推荐列表
                AppUserRecommendHelper.UpdateUserRecommendAppsCache();
            }
        }
        /// <summary>
        /// Prunes the cached recommendations of each installed package; returns without work when
        /// no installed list has ever been recorded.
        /// </summary>
        public static void RefreshItemRecommend(AppManInfo info)
        {
            UpdateInstalledPackageNames(info);//一个包含已安装列表
            if (mInstalledPackageNamesList == null)
            {
                return;
            }

            foreach (string key in mInstalledPackageNamesList)
            {
                UpdateItemRecommend(key);//更新推荐列表
            }
        }
        /// <summary>
        /// Removes from the cached list for key every recommendation whose package is installed. If
        /// no installed list exists yet, it first builds one from the cached device app list
        /// through RefreshItemRecommend, which calls back here for each installed package.
        /// </summary>
        private static void UpdateItemRecommend(string key)
        {
            if (mInstalledPackageNamesList == null)
            {
                RefreshItemRecommend(CacheAppsSyn.GetInstance().GetAppList());
            }
            if (mItemRecommendsList != null && mInstalledPackageNamesList != null)
            {
                lock (mItemRecommendsList)
                {
                    if (mItemRecommendsList.ContainsKey(key))
                    {
                        List<MarketRecommandItem> recommends = mItemRecommendsList[key];
                        if (recommends != null)
                        {
                            for (int i = 0; i < recommends.Count; i++)
                            {
                                if (mInstalledPackageNamesList.Contains(recommends[i].packageName))
                                {
                                    // Steps the index back after removal, as in RetrieveRateScore,
                                    // so the item shifted into this slot is still checked.
                                    recommends.RemoveAt(i);
                                    i--;
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the cached list for a package whenever one exists, even one pruned to empty.
        /// Otherwise it downloads the list with the package and GUID in the URL. A non-empty reply
        /// is cached unless a list for that package was added meanwhile, the cached list is then
        /// pruned of installed apps, and the reply itself is returned. An empty reply is returned
        /// without caching; a null reply or a null package gives null.
        /// </summary>
        public static List<MarketRecommandItem> RetrieveItemRecommend(string packageName)
        {
            if (packageName == null)
            {
                return null;
            }
            bool hasRecommend = false;
            List<MarketRecommandItem> recommendList = null;
            if (mItemRecommendsList != null)
            {
                lock (mItemRecommendsList)
                {
                    if (mItemRecommendsList.ContainsKey(packageName))
                    {
                        hasRecommend = true;
                        recommendList = mItemRecommendsList[packageName];
                    }
                }
            }
            if (hasRecommend)
            {
                return recommendList;
            }
            string result = HttpService.GetHttpResponseContent(ResourceLibary.App_Recommend_Item_Url + packageName + "&guid=" + Config.GetGUIDValue());
            if (null != result)
            {
                List<MarketRecommandItem> recommends = JsonConvert.DeserializeObject<List<MarketRecommandItem>>(result);
                if (null != recommends && recommends.Count > 0)
                {
                    if (mItemRecommendsList == null)
                    {
                        mItemRecommendsList = new Dictionary<string, List<MarketRecommandItem>>();
                    }
                    lock (mItemRecommendsList)
                    {
                        if (!mItemRecommendsList.ContainsKey(packageName))
                        {
                            mItemRecommendsList.Add(packageName, recommends);
                        }
                    }
                    UpdateItemRecommend(packageName);
                }
                return recommends;
            }
            return null;
        }
    }
}

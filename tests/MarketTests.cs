/*
 * Checks the app-market helpers against an HttpStub whose market.json lists three apps, com.a,
 * com.b and com.c. Each test calls one group of helpers with small AppItemInfo lists: scores, item
 * recommendations, user recommendations, or upgrades with recovery and security. It then asserts
 * the result or the request the stub received. The helpers keep static state such as installed
 * packages, user settings and the device cache, so tests reset or restore it around their calls.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using DALMEVIA.PCSuit;
using PCSuitLibary.Cache;
using PCSuitLibary.DataStruct;
using PCSuitLibary.Model;
using PCSuitLibary.Model.App;
using Xunit;

namespace PCSuit.Tests
{
    public class MarketTests
    {
        /// <summary>
        /// Every test here reads its market answers from the market.json written into this stub's
        /// Root, and disposes the stub through using.
        /// </summary>
        private static HttpStub MarketStub()
        {
            HttpStub http = new HttpStub();
            // com.a recommends com.b and com.c and is flagged for recovery, com.b carries the high
            // uninstall rate, and only com.c has security results: one vendor with result 1 and
            // one with -1.
            File.WriteAllText(Path.Combine(http.Root, "market.json"), @"{""apps"": [
                {""packageName"": ""com.a"", ""title"": ""A"", ""versionCode"": ""5"", ""rateUninstall"": ""0.1"", ""rateHot"": ""0.5"", ""recommend"": [""com.b"", ""com.c""], ""recovery"": true},
                {""packageName"": ""com.b"", ""title"": ""B"", ""versionCode"": ""9"", ""rateUninstall"": ""0.7"", ""rateHot"": ""0.2""},
                {""packageName"": ""com.c"", ""title"": ""C"", ""versionCode"": ""2"",
                 ""security"": [{""vendor"": {""name"": ""V1""}, ""result"": 1}, {""vendor"": {""name"": ""V2""}, ""result"": -1}]}]}");
            return http;
        }

        /// <summary>
        /// The label is the package name, and versionCode defaults to "1".
        /// </summary>
        private static AppItemInfo App(string package, string versionCode = "1")
        {
            return new AppItemInfo { packageName = package, labelName = package, versionCode = versionCode };
        }

        [Fact]
        public void ScoresAreFetchedThenAppliedToTheApps()
        {
            using (HttpStub http = MarketStub())
            {
                // Scores must be fetched before UpdateAppsScore can apply them; com.z is absent
                // from the market.
                Assert.True(AppMarketHelper.RetrieveRateScore(new AppManInfo { userAppList = new List<AppItemInfo> { App("com.a"), App("com.z") }, sysAppList = new List<AppItemInfo> { App("com.b") } }));
                List<AppItemInfo> apps = new List<AppItemInfo> { App("com.a"), App("com.b"), App("com.z") };

                AppMarketHelper.UpdateAppsScore(ref apps);

                // Traced from market.json: com.a's uninstall rate 0.1 gives 5 and health 3,
                // com.b's 0.7 gives 2 and 1, and com.z, unknown to the market, keeps 0, 0 and a
                // null rateHot.
                Assert.Equal(new[] { 5, 2, 0 }, apps.Select(a => a.uninstallRateInt));
                Assert.Equal(new[] { 3, 1, 0 }, apps.Select(a => a.helth));
                Assert.Null(apps[2].rateHot);
            }
        }

        [Fact]
        public void ItemRecommendationsLeaveOutInstalledApps()
        {
            using (HttpStub http = MarketStub())
            {
                // No installed list yet and no app list: nothing to prune.
                typeof(AppMarketHelper).GetField("mInstalledPackageNamesList", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                AppMarketHelper.RefreshItemRecommend(null);
                // With com.a and com.b installed, com.a's recommendations com.b and com.c are
                // pruned to com.c alone.
                AppMarketHelper.RefreshItemRecommend(new AppManInfo { userAppList = new List<AppItemInfo> { App("com.a"), App("com.b") } });

                Assert.Equal(new[] { "com.c" }, AppMarketHelper.RetrieveItemRecommend("com.a").Select(r => r.packageName));
                Assert.Contains(http.Requests(), r => r.Contains("getItemRecommend.php?packageName=com.a"));
            }
        }

        [Fact]
        public void RemovedUserRecommendationIsGoneFromTheList()
        {
            using (HttpStub http = MarketStub())
            {
                // Both omit lists are emptied so items removed in an earlier run do not hide any
                // of the three apps.
                UserSettings.SetKeyValue(UserSettings.Type.APP_MARKET_USER_RECOMMEND_OMIT_LIST, "[]");
                UserSettings.SetKeyValue(UserSettings.Type.APP_MARKET_USER_RECOMMEND_OMIT_LIST_OMIT_HOME, "[]");
                AppUserRecommendHelper.RetrieveUserRecommend();
                Assert.Equal(new[] { "com.a", "com.b", "com.c" }, AppUserRecommendHelper.GetUserRecommendList().Select(r => r.packageName));

                // Kept to show that removal does not shrink a list already handed out: it still
                // holds 3 items afterwards.
                List<AppMarketHelper.MarketRecommandItem> before = AppUserRecommendHelper.GetUserRecommendList();
                AppMarketHelper.MarketRecommandItem removed = null;
                System.EventHandler<AppUserRecommendHelper.UserRecommendAppsArgs> handler = (s, e) => removed = e.RemovedUserRecommendItem;
                AppUserRecommendHelper.UserRecommendAppsRemovedEvent += handler;
                try
                {
                    // Index 1 is com.b, passed in its JSON form; the removal event arrives later,
                    // so WaitFor polls until the handler has seen it.
                    AppUserRecommendHelper.RemoveUserRecommendItem(JsonConvert.SerializeObject(AppUserRecommendHelper.GetUserRecommendList()[1]), "[Welcome]");
                    TestPaths.WaitFor(() => removed != null);
                }
                finally
                {
                    // The handler is unsubscribed and the home omit list emptied even on failure,
                    // so later tests see all three recommendations.
                    AppUserRecommendHelper.UserRecommendAppsRemovedEvent -= handler;
                    UserSettings.SetKeyValue(UserSettings.Type.APP_MARKET_USER_RECOMMEND_OMIT_LIST_OMIT_HOME, "[]");
                }
                Assert.Equal("com.b", removed.packageName);
                Assert.Equal(3, before.Count);
                Assert.Equal(new[] { "com.a", "com.c" }, AppUserRecommendHelper.GetUserRecommendList().Select(r => r.packageName));
            }
        }

        [Fact]
        public void UpgradesRecoveryAndSecurityComeFromTheMarket()
        {
            using (HttpStub http = MarketStub())
            {
                // Version codes decide updates: com.a at 3 is below the market's 5, com.b at 9
                // equals 9, com.z is unknown, and system app com.c at 1 is below 2.
                AppMarketUpgrade.UpdateMarketApps updates = AppMarketUpgrade.RetrieveUpdateMarketApps(
                    new List<AppItemInfo> { App("com.a", "3"), App("com.b", "9"), App("com.z", "1") }, new List<AppItemInfo> { App("com.c", "1") },
                    "imei-1", 14, "480", "800", "X1");
                Assert.Equal(new[] { "com.a" }, updates.userApps.Select(a => a.packageName));
                Assert.Equal(new[] { "com.c" }, updates.sysApps.Select(a => a.packageName));

                // Only com.a carries recovery true; null app lists are accepted here.
                Assert.Equal(new[] { "com.a" }, AppMarketUpgrade.RetrieveRecoveryMarketApps(null, null, "imei-1", 14, "480", "800", "X1").recoveryList.Select(a => a.packageName));

                List<AppMarketUpgrade.SecurityInfo> security;
                // A vendor result of -1 makes the check return false while the list still holds
                // both vendors, V2 second.
                Assert.False(AppMarketUpgrade.RetrieveAppSecurityInfo(new AppMarketUpgrade.SourceAppInfo { packageName = "com.c", title = "C" }, out security));
                Assert.Equal("V2", security[1].vendor.name);
                Assert.True(AppMarketUpgrade.RetrieveAppSecurityInfo(new AppMarketUpgrade.SourceAppInfo { packageName = "com.a", title = "A" }, out security));

                using (new AdbStub())
                {
                    // The imei set here is what appears as duid in the removeRecovery request
                    // awaited below.
                    CacheDeviceSystemSync.GetInstance().SetDeviceSystemInfo(new DeviceSystemInfo { imei = "imei-1", sdSize = "1000" });
                    try
                    {
                        AppMarketUpgrade.RemoveRecovery();
                        TestPaths.WaitFor(() => http.Requests().Any(r => r.Contains("removeRecovery.php?duid=imei-1")));
                    }
                    finally
                    {
                        // Cleared so later tests do not see this device.
                        CacheDeviceSystemSync.GetInstance().ClearCacheDeviceSystemInfo();
                    }
                }
            }
        }
    }
}

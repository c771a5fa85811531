/*
 * Talks to the app market service. It turns the installed user and system apps into a JSON request
 * and posts it, either to ask for upgrades or for apps to recover. It also fetches security
 * verdicts for one app and asks the service to drop a recovery record. CombineApps builds the
 * request body that both list queries share. Every network method catches all exceptions, logs
 * them, and returns null or a default instead of throwing, so callers must handle null results.
 * The nested classes are the JSON shapes sent and received.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using PCSuitLibary.Cache;
using PCSuitLibary.DataStruct;
using CoreUtils.Common;
using CoreUtils.Network.Protocols;
using Newtonsoft.Json;
using System.Threading;
using System.Web;

namespace PCSuitLibary.Model
{
    public class AppMarketUpgrade
    {
        /// <summary>
        /// Builds the request with CombineApps, posts it as the form field "data", and adds the
        /// device id, GUID and client version to the query string. Returns null after a network
        /// failure, a parse failure or any exception.
        /// </summary>
        public static UpdateMarketApps RetrieveUpdateMarketApps(List<AppItemInfo> userAppsList, List<AppItemInfo> sysAppsList, string duid, int sdkVersion, string screenWidth, string screenHeight, string modal)
        {
            UpdateMarketApps updateApps = null;

            try
            {
                SourceAppsInfo appsInfo = CombineApps(userAppsList,sysAppsList, sdkVersion,screenWidth,screenHeight,modal);
                if (appsInfo != null)
                {
                    NameValueCollection postData = new NameValueCollection();
                    postData.Add("data", JsonConvert.SerializeObject(appsInfo));
                    // duid, the GUID and the client version are appended as given, without URL
                    // encoding.
                    string sourceUrl = @"http://sj.appmarket.example/app/getUpdate.php" + @"?duid=" + duid + @"&guid=" + Config.GetGUIDValue()
                        + @"&clientVersion=" + Config.GetApplicationVersion();
                    string result = HttpService.GetHttpPostResponseContent(sourceUrl, postData);
                    if (result != null)
                    {
                        updateApps = JsonConvert.DeserializeObject<UpdateMarketApps>(result);
                        if (updateApps != null) {
                            // Rebuilds the reply with null entries removed from both lists. A list
                            // that is null or empty in the reply stays null rather than becoming
                            // empty. For example, userApps [A, null, B] becomes [A, B], and
                            // sysApps [] becomes null.
                            UpdateMarketApps nonNullApps = new UpdateMarketApps();
                            if (updateApps.userApps != null && updateApps.userApps.Count > 0) {
                                nonNullApps.userApps = new List<MarketAppInfo>();
                                foreach (MarketAppInfo info in updateApps.userApps) {
                                    if (info != null) {
                                        nonNullApps.userApps.Add(info);
                                    }
                                }
                            }
                            if (updateApps.sysApps != null && updateApps.sysApps.Count > 0) {
                                nonNullApps.sysApps = new List<MarketAppInfo>();
                                foreach (MarketAppInfo info in updateApps.sysApps) {
                                    if (info != null) {
                                        nonNullApps.sysApps.Add(info);
                                    }
                                }
                            }
                            updateApps = nonNullApps;
                        }
                    }
                    else
                    {
                        LogEx.TRACE("[APP]","Network error while retrieve market apps");
                    }
                }
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[APP]",ex.Message + ex.StackTrace);
            }
            return updateApps;

        }

        /// <summary>
        /// One app entry in a request. CombineApps fills packageName, versionCode, title and
        /// cerStrMd5 and leaves fileMd5 null. RetrieveAppSecurityInfo sends all five fields.
        /// </summary>
        public class SourceAppInfo
        {
            public string packageName;
            public string versionCode;
            public string title;
            public string fileMd5;
            public string cerStrMd5;
        }

        /// <summary>
        /// Request body shared by the upgrade and recovery queries; it is serialised as a whole
        /// into the "data" form field.
        /// </summary>
        public class SourceAppsInfo
        {
            public List<SourceAppInfo> userApps;
            public List<SourceAppInfo> sysApps;
            public int sdkVersion;
            public string resolution;
            public string model;
        }

        /// <summary>
        /// One app as returned by the market; the reply's JSON keys are mapped onto these fields
        /// when it is deserialised.
        /// </summary>
        public class MarketAppInfo
        {
            public string packageName;
            public string title;
            public string downloadUrl;
            public string iconPath;
            public string detailUrl;
            public string downloadCount;
            public string versionCode;
            public string versionName;
            public string developer;
            public string lastModifiedTime;
            public string size;

            public bool isCerStrMatch;
            public List<SecurityInfo> secInfo;

            public bool isUpgradeOmit;
            public bool isSys;
        }



        /// <summary>
        /// Reply shape for the recovery query; it is returned as parsed, null entries included.
        /// </summary>
        public class RecoveryMarketApps
        {
            public List<MarketAppInfo> recoveryList;
        }

        /// <summary>
        /// Reply shape for the upgrade query; RetrieveUpdateMarketApps returns a copy with null
        /// entries removed.
        /// </summary>
        public class UpdateMarketApps
        {
            public List<MarketAppInfo> userApps;
            public List<MarketAppInfo> sysApps;
        }

        /// <summary>
        /// Copies each app's label, package name, version code and signature into a request entry,
        /// then adds device model, resolution and SDK version. A null input list leaves the
        /// matching request list null, while an empty one gives an empty list. If an exception
        /// occurs, for example from a null element in an input list, it is logged and the partly
        /// filled object is still returned, not null.
        /// </summary>
        private static SourceAppsInfo CombineApps(List<AppItemInfo> userAppsList, List<AppItemInfo> sysAppsList, int sdkVersion, string screenWidth, string screenHeight,string modal )
        {
            SourceAppsInfo appsInfo = null;
            try
            {
                appsInfo = new SourceAppsInfo();
                appsInfo.model = modal;
                // A width of "720" and a height of "1280" give "720x1280"; null parts concatenate
                // as empty strings.
                appsInfo.resolution = screenWidth + @"x" + screenHeight;
                appsInfo.sdkVersion = sdkVersion;

                if (userAppsList != null)
                {
                    appsInfo.userApps = new List<SourceAppInfo>();
                    foreach (AppItemInfo userApp in userAppsList)
                    {
                        appsInfo.userApps.Add(new SourceAppInfo() { title = userApp.labelName, packageName = userApp.packageName, versionCode = userApp.versionCode, cerStrMd5 = userApp.signature});
                    }
                }
                if (sysAppsList != null)
                {
                    appsInfo.sysApps = new List<SourceAppInfo>();
                    foreach (AppItemInfo sysApp in sysAppsList)
                    {
                        appsInfo.sysApps.Add(new SourceAppInfo() { title = sysApp.labelName, packageName = sysApp.packageName, versionCode = sysApp.versionCode, cerStrMd5 = sysApp.signature});
                    }
                }

            }
            catch (Exception ex)
            {
                LogEx.TRACE("[APP]",ex.Message + ex.StackTrace);
            }

            return appsInfo;

        }


        /// <summary>
        /// Sends the same request body as RetrieveUpdateMarketApps, but to the recovery endpoint.
        /// The query carries the input list counts instead of the GUID and client version. Returns
        /// null after a network failure or any exception.
        /// </summary>
        public static RecoveryMarketApps RetrieveRecoveryMarketApps(List<AppItemInfo> userAppsList, List<AppItemInfo> sysAppsList, string duid, int sdkVersion, string screenWidth, string screenHeight, string modal)
        {
            RecoveryMarketApps recoveryApps = null;
            try
            {
                SourceAppsInfo appsInfo = CombineApps(userAppsList, sysAppsList, sdkVersion, screenWidth, screenHeight, modal);
                if (appsInfo != null)
                {
                    NameValueCollection postData = new NameValueCollection();
                    postData.Add("data", JsonConvert.SerializeObject(appsInfo));
                    // A null list is reported as "0", so the service cannot tell null and empty
                    // lists apart.
                    string usercount = userAppsList == null ? "0" : userAppsList.Count.ToString();
                    string syscount = sysAppsList == null ? "0" : sysAppsList.Count.ToString();
                    string sourceUrl = @"http://portal.appmarket.example/app/getRecovery.php" + @"?duid=" + duid + @"&usercount=" + usercount
                        + @"&syscount=" + syscount;

                    string result = HttpService.GetHttpPostResponseContent(sourceUrl, postData);
                    if (result != null)
                    {
                        recoveryApps = JsonConvert.DeserializeObject<RecoveryMarketApps>(result);

                    }
                    else
                    {
                        LogEx.TRACE("[APP]","Network error while retrieve market apps");
                    }
                }
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[APP]", ex.Message + ex.StackTrace);
            }
            return recoveryApps;

        }

        /// <summary>
        /// One scanner's verdict on an app. RetrieveAppSecurityInfo only checks for FAILED (-1);
        /// UNKNOW and PASS both let the app pass.
        /// </summary>
        public class SecurityInfo{
            public enum Result {
                UNKNOW = 0,
                PASS = 1,
                FAILED = -1,
            }

            public class Vendor {
                public string name;
                public string logoUrl;
                public string snippets;
                public string homeUrl;

            }
            public Vendor vendor;
            public Result result;
        }
        /// <summary>
        /// Queries the security service for one app and puts the parsed verdicts in secInfo.
        /// Returns false only when some verdict is FAILED. A null app, a network failure or a parse
        /// error return true with secInfo null.
        /// </summary>
        public static bool RetrieveAppSecurityInfo(SourceAppInfo app,out List<SecurityInfo> secInfo) {
            bool pass = true;
            secInfo = null;
            try {
                if (app != null) {
                    // Only the title is URL-encoded; the other values are appended as given.
                    string sourceUrl = @"http://sd.appmarket.example/app/getSecurity.php?packageName=" + app.packageName + "&versionCode=" + app.versionCode
                        + "&title=" + HttpUtility.UrlEncode(app.title) + "&fileMd5=" + app.fileMd5 + "&cerStrMd5=" + app.cerStrMd5;
                    string result = HttpService.GetHttpResponseContent(sourceUrl);
                    if (result != null) {
                        secInfo = JsonConvert.DeserializeObject<List<SecurityInfo>>(result);

                    } else {
                        LogEx.TRACE("[APP]","Network error while retrieve app's Security info");
                    }
                }
                // Stops at the first FAILED verdict; null entries are skipped.
                if (secInfo != null) {
                    foreach (SecurityInfo info in secInfo) {
                        if (info!=null && info.result == SecurityInfo.Result.FAILED) {
                            pass = false;
                            break;
                        }
                    }
                }

            }catch(Exception ex){
                LogEx.TRACE("[APP]",ex.Message + ex.StackTrace);
            }

            return pass;
        }

        /// <summary>
        /// auto remove Recovery Record In the case of failed process
        /// </summary>
        public static void RemoveRecovery() {
            // Runs on a background thread, so the caller is not blocked and the process can exit
            // without waiting. The response is ignored, and errors are only logged.
            new Thread(t =>{
                try{
                    // The cached device's IMEI is sent as the duid; if there is no cached device
                    // info or no IMEI, nothing is sent.
                    var deviceInfo = CacheDeviceSystemSync.GetInstance().GetDeviceSystemInfo();
                    if(deviceInfo != null && deviceInfo.imei != null){
                        string url = @"http://portal.appmarket.example/app/removeRecovery.php?duid=" + deviceInfo.imei;

                        HttpService.GetHttpResponseContent(url);
                    }
                }catch(Exception ex){
                    LogEx.TRACE("[APP]", "Remove Recovery failed: " + ex.Message+ex.StackTrace);
                }
            }){
                IsBackground = true
            }.Start();

            
        }
    }
}

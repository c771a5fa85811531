/*
 * Keeps a process-wide list of apps recommended to the user, filled from a paged HTTP service and
 * filtered against two package-name omit lists that are stored in user settings as JSON.
 * RetrieveUserRecommend replaces the list's contents. UpdateUserRecommendAppsCache prunes the list
 * against the omit list and refetches when it falls below MAXSHOWCOUNT. RemoveUserRecommendItem
 * runs on a thread-pool thread; it records one package as omitted, drops it from the list and
 * refetches when fewer than 10 entries remain. Changes to the list's contents are made under a
 * lock on the list object, and UserRecommendAppsChangedEvent reports the result to subscribers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CoreUtils.Common;
using Newtonsoft.Json;
using CoreUtils.Network.Protocols;
using System.Threading;
using PCSuitLibary.UserLog;
using PCSuitLibary.UserLog.Data;
using PCSuitLibary.CloudServer;

namespace PCSuitLibary.Model.App
{
    /// <summary>
    /// User recommend apps
    /// If the user omit app once, omit the path app. Show more app if the list got empty.
    /// </summary>
    public class AppUserRecommendHelper
    {
        /// <summary>
        /// Event data for both events: the Removed event fills only RemovedUserRecommendItem, while
        /// the Changed event fills UserRecommendList and state.
        /// </summary>
        public class UserRecommendAppsArgs : EventArgs
        {
            public enum Type
            {
                /// <summary>
                /// Set when a page request returned no content or the fetch threw.
                /// </summary>
                Failed,
                Success
            }

            public AppMarketHelper.MarketRecommandItem RemovedUserRecommendItem;
            /// <summary>
            /// Holds the shared list itself rather than a copy, so later changes made by other
            /// calls show through; it may be null.
            /// </summary>
            public List<AppMarketHelper.MarketRecommandItem> UserRecommendList;
            public Type state;
        }

        /// <summary>
        /// Shared recommendation list, also used as the lock object for its own contents; null
        /// before the first retrieval and after a retrieval resets it.
        /// </summary>
        static List<AppMarketHelper.MarketRecommandItem> mUserRecommendsList;
        /// <summary>
        /// Target size for a fetch and the refill threshold in UpdateUserRecommendAppsCache;
        /// removals use a lower threshold of 10.
        /// </summary>
        const int MAXSHOWCOUNT = 20;

        /// <summary>
        /// Raised after RemoveUserRecommendItem finds and removes an entry, carrying only the
        /// removed item.
        /// </summary>
        public static event EventHandler<UserRecommendAppsArgs> UserRecommendAppsRemovedEvent;
        /// <summary>
        /// Raised after retrieval, pruning or removal with the current list and state; handlers run
        /// on the thread that made the change.
        /// </summary>
        public static event EventHandler<UserRecommendAppsArgs> UserRecommendAppsChangedEvent;

        static AppUserRecommendHelper()
        {
            mUserRecommendsList = null;            
        }

        /// <summary>
        /// Retrieve user recommend apps list
        /// </summary>
        public static void RetrieveUserRecommend()
        {
            // Stays Success unless the fetch reports or throws a failure, and is passed to
            // subscribers with the resulting list.
            UserRecommendAppsArgs.Type state = UserRecommendAppsArgs.Type.Success;
            try
            {
                // Created lazily so the lock below has an object to lock on.
                if (mUserRecommendsList == null)
                {
                    mUserRecommendsList = new List<AppMarketHelper.MarketRecommandItem>();
                }

                // The lock serialises the clear-and-fill below. GetUserRecommendList copies the
                // list under the same lock.
                lock (mUserRecommendsList)
                {
                    mUserRecommendsList.Clear(); // Clear the items and retrieve new

                    try
                    {
                        // The fetch runs while the lock is held, so GetUserRecommendList and other
                        // writers wait for the whole network round trip.
                        List<AppMarketHelper.MarketRecommandItem> items = RetrieveRawUserRecommendApps(out state);
                        if (items != null)
                        {
                            mUserRecommendsList.AddRange(items);
                        }
                        else
                        {
                            // The list becomes null only when the fetch returns null yet still
                            // reports Success; after a reported failure it is left empty.
                            if (state == UserRecommendAppsArgs.Type.Success)
                            {
                                mUserRecommendsList = null;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A thrown fetch, for example a deserialisation error, leaves the list
                        // empty and marks the attempt Failed.
                        state = UserRecommendAppsArgs.Type.Failed;
                        LogEx.WARN("[APP]", "RetrieveApps failed...Network issue.");
                    }
                }
            }
            catch (Exception ex)
            {
                LogEx.WARN("[APP]", ex.Message + ex.StackTrace);

                // Any failure outside the inner handler discards the list entirely.
                mUserRecommendsList = null;
            }

            // Subscribers are notified even on failure; an exception thrown by a handler is logged
            // and not rethrown.
            try
            {
                if (UserRecommendAppsChangedEvent != null)
                {
                    UserRecommendAppsChangedEvent(null, new UserRecommendAppsArgs() { UserRecommendList = mUserRecommendsList, state = state });
                }
            }
            catch (Exception ex)
            {
                LogEx.TRACE("[APP]", ex.Message + ex.StackTrace);
            }

        }

        /// <summary>
        /// Update cache due to configuration when apps recommend page showed.
        /// </summary>
        public static void UpdateUserRecommendAppsCache()
        {
            // Nothing is pruned before the first successful retrieval.
            if (mUserRecommendsList != null)
            {
                // Get omit list
                List<string> list = null;
                try
                {
                    // Only the general omit list is read here; RemoveUserRecommendItem writes to a
                    // different settings key.
                    string s = UserSettings.GetKeyValue(UserSettings.Type.APP_MARKET_USER_RECOMMEND_OMIT_LIST);
                    if (s != null)
                    {
                        list = JsonConvert.DeserializeObject<List<string>>(s);
                    }
                }
                catch (Exception ex)
                {
                    LogEx.WARN("[APP]", ex.Message + ex.StackTrace);
                }

                // Remove the omit items
                bool refetch = false;
                bool isRemoved = false;
                lock (mUserRecommendsList)
                {
                    // The index steps back after each RemoveAt so the element shifted into slot i
                    // is also checked. Example: with [a, b, c] and b and c omitted, removing b at
                    // i=1 moves c to index 1, and i-- makes index 1 the next one checked.
                    for (int i = 0; i < mUserRecommendsList.Count; i++)
                    {
                        if (list != null && list.Count > 0 && mUserRecommendsList[i] != null && list.Contains(mUserRecommendsList[i].packageName))
                        {
                            mUserRecommendsList.RemoveAt(i);
                            i--;
                            isRemoved = true;
                        }

                    }

                    // Below 20 entries the whole list is fetched again rather than topped up.
                    if (mUserRecommendsList.Count < MAXSHOWCOUNT)
                    {
                        refetch = true;
                    }
                }

                // Check the items to add
                if (refetch)
                {
                    // Called after the lock is released; it clears and refills the list and raises
                    // the Changed event itself, so no second event is raised here.
                    RetrieveUserRecommend();
                }
                else
                {
                    // With enough entries left, the event fires only when something was actually
                    // pruned.
                    if (isRemoved)
                    {
                        try
                        {
                            if (UserRecommendAppsChangedEvent != null)
                            {
                                UserRecommendAppsChangedEvent(null, new UserRecommendAppsArgs() { UserRecommendList = mUserRecommendsList, state = UserRecommendAppsArgs.Type.Success });
                            }
                        }
                        catch (Exception ex)
                        {
                            LogEx.TRACE("[APP]", ex.Message + ex.StackTrace);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Get the list is recommend for user
        /// </summary>
        /// <returns></returns>
        public static List<AppMarketHelper.MarketRecommandItem> GetUserRecommendList()
        {
            // A copy of the shared list, taken under its lock. It is null before the first
            // retrieval and after a failed one.
            List<AppMarketHelper.MarketRecommandItem> list = mUserRecommendsList;
            if (list == null)
            {
                return null;
            }
            // The lock is taken on the object read into the local, so the copy is made under the
            // lock of the same list that is copied, even if the field is replaced meanwhile.
            lock (list)
            {
                return new List<AppMarketHelper.MarketRecommandItem>(list);
            }
        }

        /// <summary>
        /// Remove the item from user recommend list. Program will write the log to server.
        /// </summary>
        /// <param name="json">Item json</param>
        /// <param name="logTag">Where to remove the item. For log.</param>
        public static void RemoveUserRecommendItem(string json, string logTag)
        {
            // The work is queued to the thread pool so the caller returns at once; the request
            // travels as the work item's state object, and the events are raised from a pool
            // thread.
            ThreadPool.QueueUserWorkItem((o) =>
            {
                try
                {
                    RemoveRequest item = (RemoveRequest)o;
                    AppMarketHelper.MarketRecommandItem removeItem = null;
                    bool isRemoved = false;
                    if (item != null && item.json != null)
                    {
                        removeItem = JsonConvert.DeserializeObject<AppMarketHelper.MarketRecommandItem>(item.json);

                        // Nothing is omitted, removed or logged unless the list exists and the
                        // JSON yields an item with a package name.
                        if (mUserRecommendsList != null && removeItem != null && removeItem.packageName != null)
                        {
                            // Omit the item
                            try
                            {
                                // The package name is appended, without a presence check, to the
                                // OMIT_HOME list, which RetrieveRawUserRecommendApps also filters
                                // on. An unreadable stored value is replaced by a list holding
                                // only this package.
                                string s = UserSettings.GetKeyValue(UserSettings.Type.APP_MARKET_USER_RECOMMEND_OMIT_LIST_OMIT_HOME);
                                List<string> list = null;
                                if (s != null)
                                {
                                    try
                                    {
                                        list = JsonConvert.DeserializeObject<List<string>>(s);
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                }
                                if (list == null)
                                {
                                    list = new List<string>();
                                }

                                list.Add(removeItem.packageName);

                                UserSettings.SetKeyValue(UserSettings.Type.APP_MARKET_USER_RECOMMEND_OMIT_LIST_OMIT_HOME, JsonConvert.SerializeObject(list));
                            }
                            catch (Exception ex)
                            {
                                LogEx.TRACE("[APP]", "User recommend omit failed: " + ex.Message + ex.StackTrace);
                            }

                            // Remove the item from the list
                            UserRecommendAppsArgs.Type state = UserRecommendAppsArgs.Type.Success;
                            // Only the first entry with a matching package name is removed, hence
                            // the break.
                            lock (mUserRecommendsList)
                            {
                                for (int i = 0; i < mUserRecommendsList.Count; i++)
                                {
                                    if (mUserRecommendsList[i] != null && removeItem != null && mUserRecommendsList[i].packageName == removeItem.packageName)
                                    {
                                        isRemoved = true;
                                        mUserRecommendsList.Remove(mUserRecommendsList[i]);
                                        break;
                                    }
                                }

                                // Check the items need to add
                                if (mUserRecommendsList.Count < 10)
                                {
                                    mUserRecommendsList.Clear();
                                    try
                                    {
                                        List<AppMarketHelper.MarketRecommandItem> items = RetrieveRawUserRecommendApps(out state);
                                        if (items != null)
                                        {
                                            mUserRecommendsList.AddRange(items);
                                        }
                                        else
                                        {
                                            if (state == UserRecommendAppsArgs.Type.Success)
                                            {
                                                mUserRecommendsList = null;
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        state = UserRecommendAppsArgs.Type.Failed;
                                        LogEx.WARN("[APP]", "RetrieveApps failed...Network issue.");
                                    }
                                }
                            }

                            try
                            {
                                // Removed is raised before Changed, and only if an entry was
                                // found; Changed is raised even when nothing matched.
                                if (isRemoved && UserRecommendAppsRemovedEvent != null)
                                {
                                    UserRecommendAppsRemovedEvent(null, new UserRecommendAppsArgs() { RemovedUserRecommendItem = removeItem });
                                }

                                if (UserRecommendAppsChangedEvent != null)
                                {
                                    UserRecommendAppsChangedEvent(null, new UserRecommendAppsArgs() { UserRecommendList = mUserRecommendsList, state = state });
                                }
                            }
                            catch (Exception ex)
                            {
                                LogEx.TRACE("[APP]", ex.Message + ex.StackTrace);
                            }

                            // Upload log
                            UploadAppDetail detail = new UploadAppDetail()
                            {
                                label = removeItem.title,
                                packageName = removeItem.packageName

                            };
                            // The log type separates removals tagged [Welcome] from removals with
                            // any other tag.
                            PCSuitLibary.UserLog.DataContentItem dataItem = new DataContentItem() { type = DataContentItem.DataType.App_Remove_UserRecommend_App, content = JsonConvert.SerializeObject(detail) };
                            if (item.removeTag == "[Welcome]")
                            {
                                dataItem.type = DataContentItem.DataType.App_Remove_UserRecommend_Welcome;
                            }
                            UserActionLog.GetInstance().AddLog(dataItem, true);

                        }
                        else
                        {
                            LogEx.TRACE("[APP]", "User recommend omit failed: Json is null or package name is null or item is null");
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogEx.ERROR("[APP]", ex.Message + ex.StackTrace);
                }
            }, new RemoveRequest() { json = json, removeTag = logTag });
        }

        /// <summary>
        /// State object that carries the item JSON and the caller's tag through the thread pool.
        /// </summary>
        private class RemoveRequest
        {
            public string json;
            public string removeTag;
        }

        /// <summary>
        /// Retrieve list raw data from PC server
        /// </summary>
        /// <param name="state">Retrieve state</param>
        /// <returns></returns>
        private static List<AppMarketHelper.MarketRecommandItem> RetrieveRawUserRecommendApps(out UserRecommendAppsArgs.Type state)
        {
            // Returns the gathered items with Success, or null with Failed as soon as any page
            // request returns no content, dropping earlier pages; other exceptions reach the
            // caller.
            state = UserRecommendAppsArgs.Type.Success;
            List<AppMarketHelper.MarketRecommandItem> list = new List<AppMarketHelper.MarketRecommandItem>();
            // An omit list that is missing or fails to parse is treated as absent, so no items are
            // filtered by it.
            List<string> list_omit = null;
            try
            {
                string json_omit = UserSettings.GetKeyValue(UserSettings.Type.APP_MARKET_USER_RECOMMEND_OMIT_LIST);
                if (json_omit != null)
                {
                    list_omit = JsonConvert.DeserializeObject<List<string>>(json_omit);
                }
            }
            catch (Exception ex)
            {
                LogEx.WARN("[APP]", ex.Message + ex.StackTrace);
            }
            string json_omit_home = UserSettings.GetKeyValue(UserSettings.Type.APP_MARKET_USER_RECOMMEND_OMIT_LIST_OMIT_HOME);
            List<string> list_omit_home = null;
            if (json_omit_home != null)
            {
                try
                {
                    list_omit_home = JsonConvert.DeserializeObject<List<string>>(json_omit_home);
                }
                catch (Exception ex)
                {
                    LogEx.TRACE("[APP]", "User recommend apps deserialize error: " + ex.Message + ex.StackTrace);
                }
            }
            // Pages of 30 are requested from offset 0 until at least MAXSHOWCOUNT items survive
            // filtering. Example: if the first page keeps 18 items after omission, start becomes
            // 30 and a second page is requested.
            int start = 0;
            int max = 30;
            int tryCount = 0;
            do
            {
                tryCount++;

                string s = null;
                // The device name is sent only when one is stored in settings.
                string deviceName = UserSettings.GetKeyValue(UserSettings.Type.DEVICE_NAME);
                if (deviceName != null)
                {
                    s = HttpService.GetHttpResponseContent(Properties.ResourceLibary.App_Recommend_User_Url
                            + Config.GetGUIDValue() + "&duid=" + deviceName + "&start=" + start + "&max=" + max);
                }
                else
                {
                    s = HttpService.GetHttpResponseContent(Properties.ResourceLibary.App_Recommend_User_Url
                            + Config.GetGUIDValue() + "&start=" + start + "&max=" + max);

                }
                if (s == null)
                {
                    state = UserRecommendAppsArgs.Type.Failed;
                    list = null;
                    break;
                }
                List<AppMarketHelper.MarketRecommandItem> items = JsonConvert.DeserializeObject<List<AppMarketHelper.MarketRecommandItem>>(s);
                // A null or empty page ends paging and returns whatever has been gathered, which
                // may be fewer than 20 items or none.
                if (items == null || items.Count <= 0)
                {
                    break;
                }
                // Omit the items
                for (int i = 0; i < items.Count; i++)
                {
                    // Null entries are kept, since both conditions require a non-null item; the
                    // index steps back after each removal, as in UpdateUserRecommendAppsCache.
                    if (list_omit != null && list_omit.Count > 0 && items[i] != null && list_omit.Contains(items[i].packageName))
                    {
                        items.RemoveAt(i);
                        i--;
                    }
                    else if (list_omit_home != null && list_omit_home.Count > 0 && items[i] != null && list_omit_home.Contains(items[i].packageName))
                    {
                        items.RemoveAt(i);
                        i--;
                    }
                }

                // Add to list
                list.AddRange(items);

                // The check comes after the add, so at most 11 pages are fetched (offsets 0 to
                // 300) even if fewer than 20 items survive.
                if (tryCount > 10)
                {
                    break;
                }

                // The offset advances by the full page size, however many items the filter kept.
                start += max;
            } while (list.Count < MAXSHOWCOUNT);
            return list;
        }
    }
}

/*
 * Holds the phone's SMS and MMS messages in one process-wide list; the send and MMS inserts keep
 * it newest first. Some changes also update the device info's SMS count and newest-message time.
 * Callers load the list with SetSMSList, then insert, merge, update or delete messages. The tail
 * and MMS inserts do nothing until a list exists. Mutators call CallbackEvent(null) after a
 * change, and exceptions inside them are logged and turned into a false return or no-op.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PCSuitLibary.DataStruct;
using PCSuitLibary.Delegates;
using CoreUtils.Common;

namespace PCSuitLibary.Cache
{
    public class CacheSMSSyn : CacheWatcher
    {
        private static CacheSMSSyn mInstance;

        private List<SMS> mSmsList;
        /// <summary>
        /// Starts as NotSet and changes only through SetSMSQueryState.
        /// </summary>
        private QuerySmsState mSmsState;
        public QuerySmsState GetSMSQueryState()
        {
            return mSmsState;
        }
        public void SetSMSQueryState(QuerySmsState state)
        {
            mSmsState = state;
        }

        private CacheSMSSyn()
        {
            this.mSmsState = QuerySmsState.NotSet;
        }

        public static CacheSMSSyn GetInstance()
        {
            if (mInstance == null)
            {
                mInstance = new CacheSMSSyn();
            }
            return mInstance;
        }

        /// <summary>
        /// Copies the list length, or 0 when there is no list, into the device info's smsCount.
        /// Skipped while device info is not available.
        /// </summary>
        private void UpdateDeviceSystemSMS()
        {
            int smsCount = 0;
            if (mSmsList != null)
            {
                smsCount = mSmsList.Count;
            }
            if (CacheDeviceSystemSync.GetInstance().GetDeviceSystemInfo() != null)
            {
                CacheDeviceSystemSync.GetInstance().GetDeviceSystemInfo().smsCount = smsCount;
            }

        }

        //向缓存中插入发送的短信
        public bool InsertSendSMStoCache(SMS sendSMS)
        {
            try
            {
                if (mSmsList == null)
                {
                    mSmsList = new List<SMS>();
                }
                if (sendSMS != null)
                {
                    // A sent message is the newest, so it goes at index 0.
                    mSmsList.Insert(0, sendSMS);
                    UpdateDeviceSystemSMS();
                    if (CacheDeviceSystemSync.GetInstance().GetDeviceSystemInfo() != null)
                    {
                        string smsDateOld = CacheDeviceSystemSync.GetInstance().GetDeviceSystemInfo().newestSMSDate;
                        // newestSMSDate is a string of milliseconds relative to
                        // TypeConvert.GetStandardUTCTime(). If it is missing or unparsable,
                        // oldValue stays 0. Example: stored "1000" and a new value of 2500 gives
                        // "2500"; a new value of 800 leaves "1000".
                        double oldValue = 0;
                        double.TryParse(smsDateOld, out oldValue);
                        double newValue = (sendSMS.date - TypeConvert.GetStandardUTCTime()).TotalMilliseconds;
                        if (newValue > oldValue)
                        {
                            CacheDeviceSystemSync.GetInstance().GetDeviceSystemInfo().newestSMSDate = (sendSMS.date - TypeConvert.GetStandardUTCTime()).TotalMilliseconds.ToString();
                        }
                    }
                    CallbackEvent(null);
                    
                    return true;
                }
            }
            catch (Exception e)
            {
                LogEx.ERROR("[SMS]", "Message: " + e.Message + "; Stack: " + e.StackTrace);
            }
           
                return false;
        }

        //添加短信到SMS缓存列表尾部
        public void InsertSMStoCache(List<SMS> items)
        {
            try
            {
                // Appends in the given order without sorting, and does not refresh the device SMS
                // count.
                if (mSmsList != null && items != null)
                {
                    mSmsList.AddRange(items);
                    CallbackEvent(null);
                }
            }
            catch (Exception e)
            {
                LogEx.ERROR("[SMS]", "Message: " + e.Message + "; Stack: " + e.StackTrace);
            }
        }

        //添加彩信到SMS缓存列表，按照时间倒序插入
        public void InsertMMStoCache(List<SMS> items)
        {
            try
            {
                // Merges assuming both lists are newest first: each MMS goes before the first
                // cached message with an earlier date, and any left over are appended. Example:
                // cached dates [10,8,5] and items [9,6] give [10,9,8,6,5].
                if (mSmsList != null && items != null && items.Count > 0)
                {
                    int smsIndex = 0;
                    int mmsIndex = 0;
                    while (mmsIndex < items.Count)
                    {
                       if (smsIndex >= mSmsList.Count)
                       {
                           mSmsList.Add(items[mmsIndex]);
                           ++smsIndex;
                           ++mmsIndex;
                       }
                       else if (mSmsList[smsIndex].date < items[mmsIndex].date)
                       {
                           mSmsList.Insert(smsIndex, items[mmsIndex]);
                           ++smsIndex;
                           ++mmsIndex;
                       }
                       else
                        {
                           ++smsIndex;
                        }
                    }
                    CallbackEvent(null);
                }
            }
            catch (Exception e)
            {
                LogEx.ERROR("[SMS]", "MMS: " + e.Message + "; Stack: " + e.StackTrace);
            }
        }

        //删除短信和彩信
        public bool DeleteSMStoCache(string id)
        {
            try
            {
                if (mSmsList != null)
                {
                    // A null id drops the whole list, so the tail and MMS inserts are ignored
                    // until a list is set again.
                    if (id == null)
                    {
                        mSmsList = null;
                        CallbackEvent(null);
                        return true;
                    }
                    // Removes only the first message whose _id equals the trimmed id. Returns true
                    // even when nothing matched; false comes only from a missing list or an
                    // exception.
                    for (int i = 0; i < mSmsList.Count; ++i)
                    {
                        if (mSmsList[i] != null && mSmsList[i]._id == id.Trim())
                        {
                            mSmsList.RemoveAt(i);
                            break;
                        }
                    }
                    UpdateDeviceSystemSMS();
                    CallbackEvent(null);
                    return true;
                }
            }
            catch (Exception e)
            {
                LogEx.ERROR("[SMS]", "Message: " + e.Message + "; Stack: " + e.StackTrace);
            }
            return false;
        }

        public bool UpdateSMStoCache(SMS updateSMS)
        {
            try
            {
                if (mSmsList != null && updateSMS != null)
                {
                    // Updates only the first message with a matching _id. Fields left at null,
                    // DateTime.MinValue or NotSet keep their cached values, so a partial object
                    // changes just the fields it sets. Returns true whenever a list exists,
                    // matched or not.
                    for (int i = 0; i < mSmsList.Count; ++i)
                    {
                        if (mSmsList[i] != null && mSmsList[i]._id == updateSMS._id)
                        {
                            if (updateSMS.address != null)
                            {
                                mSmsList[i].address = updateSMS.address;
                            }
                            if (updateSMS.body != null)
                            {
                                mSmsList[i].body = updateSMS.body;
                            }
                            if (updateSMS.date != DateTime.MinValue)
                            {
                                mSmsList[i].date = updateSMS.date;
                            }
                            if (updateSMS.person != null)
                            {
                                mSmsList[i].person = updateSMS.person;
                            }
                            if (updateSMS.read != SMS.ReadState.NotSet)
                            {
                                mSmsList[i].read = updateSMS.read;
                            }
                            if (updateSMS.status != null)
                            {
                                mSmsList[i].status = updateSMS.status;
                            }
                            if (updateSMS.subject != null)
                            {
                                mSmsList[i].subject = updateSMS.subject;

                            }
                            if (updateSMS.type != SMS.Type.NotSet)
                            {
                                mSmsList[i].type = updateSMS.type;
                            }
                            break;
                        }
                    }
                    CallbackEvent(null);
                    return true;
                }
            }
            catch (Exception e)
            {
                LogEx.ERROR("[SMS]", "Message: " + e.Message + "; Stack: " + e.StackTrace);
            }
            return false;
        }




        //对SMS缓存列表进行重新集合
        public void SetSMSList(List<SMS> smsList)
        {
            // Stores the caller's list reference, so later changes to it show in the cache; null
            // empties the cache.
            this.mSmsList = smsList;
            CallbackEvent(null);
        }

        //获取SMS缓存数据列表
        public List<SMS> GetSMSList()
        {
            // Returns the live list, which may be null.
            return mSmsList;
        }

        //根据ID获取缓存列表中SMS对象
        public SMS GetSMSItem(string id)
        {
            if (mSmsList != null)
            {
                for (int i = 0; i < mSmsList.Count; ++i)
                {
                    // Compares with == without trimming, unlike DeleteSMStoCache. Returns null
                    // when there is no list or no match.
                    if (mSmsList[i] != null && mSmsList[i]._id == id)
                    {
                        return mSmsList[i];
                    }
                }
            }
            return null;
        }

        //获取当前SMS缓存列表拥有的SMS对象总数
        public int GetCacheSMSCount()
        {
            if (mSmsList != null)
            {
                return mSmsList.Count;
            }
            return 0;
        }

    }
}

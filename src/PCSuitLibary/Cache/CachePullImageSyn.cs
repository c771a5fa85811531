/*
 * Tracks destination paths of image fetches in a process-wide instance, so that the same target
 * file is not fetched twice. Contains both checks and claims a path, and FetchImageComplete
 * releases it. Watchers are notified through CallbackEvent(null).
 */
using System;
using System.Collections.Generic;
using CoreUtils.Common;

namespace PCSuitLibary.Cache
{
    class CachePullImageSyn:CacheWatcher
    {
        /// <summary>
        /// Can hold duplicates, because Contains appends on every call.
        /// </summary>
        private List<string> mDenyedLocalPath;
        private CachePullImageSyn()
            : base()
        {
            this.mDenyedLocalPath = new List<string>();
            mLockedObject = new object();
        }
        private static CachePullImageSyn instance = null;
        private static object mLockedObject;
        private static readonly object mInstanceLock = new object();
        public static CachePullImageSyn GetInstance()
        {
            lock (mInstanceLock)
            {
                if (instance == null)
                {
                    instance = new CachePullImageSyn();
                }
            }
            return instance;
        }

        public void Clear()
        {
            lock (mLockedObject)
            {
                this.mDenyedLocalPath = new List<string>();
            }
            CallbackEvent(null);
        }

        /// <summary>
        /// Works as check-and-claim: the path is appended whether or not it was found. The first
        /// call for a path returns false, and later calls return true until FetchImageComplete
        /// removes it. Each call adds one more copy.
        /// </summary>
        public bool Contains(string destPath)
        {
            bool ret = false;
            lock (mLockedObject)
            {
                foreach (var item in this.mDenyedLocalPath)
                {
                    ret = item.Equals(destPath);
                    if (ret)
                    {
                        LogEx.TRACE("[Image]","Find Same Path "+destPath);
                        break;
                    }
                }
                this.mDenyedLocalPath.Add(destPath);
            }
            CallbackEvent(null);
            if (!ret)
            {
                LogEx.TRACE("[Image]", "Can Not Find Same Path " + destPath);
            }
            return ret;
        }

        public void FetchImageComplete(string destPath)
        {
            bool removed = false;
            lock (mLockedObject)
            {
                // Removes every copy of the path. The index steps back after each removal so the
                // element that shifts into place is not skipped. Watchers are notified only if
                // something was removed.
                for (int i = 0; i < this.mDenyedLocalPath.Count; ++i)
                {
                    if (this.mDenyedLocalPath[i] == destPath)
                    {
                        LogEx.TRACE("[Image]", "Remove Path " + destPath);
                        this.mDenyedLocalPath.RemoveAt(i);
                        --i;
                        removed = true;
                    }
                }
            }
            if (removed)
            {
                CallbackEvent(null);
            }
        }
    }
}

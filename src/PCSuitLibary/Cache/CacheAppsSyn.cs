/*
 * Holds, in one shared instance, the most recent lists of user and system apps. Changes happen
 * under mLockObject, and registered CacheWatcher listeners are notified after each change.
 * SetAppList fills one list per call, and clearing methods reset all or part of the data. Lookups
 * read under the same lock.
 */
using PCSuitLibary.DataStruct;
using System.Collections.Generic;

namespace PCSuitLibary.Cache
{
	internal class CacheAppsSyn : CacheWatcher
	{
		private static CacheAppsSyn mInstance;

		private AppManInfo appsInfo;

		private object mLockObject;

		private static readonly object mInstanceLock = new object();

		private CacheAppsSyn()
		{
			this.mLockObject = new object();
		}

		internal static CacheAppsSyn GetInstance()
		{
			// Lazy creation under a lock, so two threads calling this at the same time get one
			// instance.
			lock (mInstanceLock)
			{
				if (CacheAppsSyn.mInstance == null)
				{
					CacheAppsSyn.mInstance = new CacheAppsSyn();
				}
			}
			return CacheAppsSyn.mInstance;
		}

		internal void ClearCache()
		{
			lock (this.mLockObject)
			{
				this.appsInfo = null;
			}
			// Listeners are notified after the lock is released, so a listener that reads the
			// cache back does not wait on this lock.
			this.CallbackEvent(null);
		}

		internal void ClearUserApps()
		{
			lock (this.mLockObject)
			{
				if (this.appsInfo != null)
				{
					this.appsInfo.userAppList = null;
				}
			}
			this.CallbackEvent(null);
		}

		internal void SetAppList(bool isSys, List<AppItemInfo> info, int userAppCount, int sysAppCount)
		{
			lock (this.mLockObject)
			{
				if (this.appsInfo == null)
				{
					this.appsInfo = new AppManInfo();
				}
				if (isSys)
				{
					this.appsInfo.sysAppList = info;
				}
				else
				{
					this.appsInfo.userAppList = info;
				}
				// Both counts are overwritten on every call, whichever list is being set.
				this.appsInfo.usrAppCount = userAppCount;
				this.appsInfo.sysAppCount = sysAppCount;
			}
			this.CallbackEvent(null);
		}

		internal AppItemInfo GetAppInfoByPackage(string package)
		{
			AppItemInfo appItemInfo = null;
			lock (this.mLockObject)
			{
				if (this.appsInfo != null)
				{
					bool found = false;
					// User apps are searched before system apps. If a package name is in both
					// lists, the user entry is returned.
					if (this.appsInfo.userAppList != null)
					{
						foreach (AppItemInfo app in this.appsInfo.userAppList)
						{
							if (app.packageName == package)
							{
								appItemInfo = app;
								found = true;
								break;
							}
						}
					}
					if (!found && this.appsInfo.sysAppList != null)
					{
						foreach (AppItemInfo app in this.appsInfo.sysAppList)
						{
							if (app.packageName == package)
							{
								appItemInfo = app;
								found = true;
								break;
							}
						}
					}
				}
			}
			return appItemInfo;
		}

		internal AppManInfo GetAppList()
		{
			// Returns the shared object without taking the lock, so callers see later changes made
			// through SetAppList.
			return this.appsInfo;
		}
	}
}

/*
 * Keeps a status value and a list of change listeners for cache classes. Subclasses call
 * CallbackEvent after a change to pass an error string, or null, to every registered listener. The
 * listener list is created on first registration and changed only under lockObj.
 */
using System.Collections.Generic;
using PCSuitLibary.Delegates;

namespace PCSuitLibary.Cache
{
	public class CacheWatcher
	{
		protected List<BasicCallback> CallbackEventHandle;

		private object lockObj;

		protected CacheStatus mCacheStatus;

		public CacheStatus GetCacheStatus()
		{
			return this.mCacheStatus;
		}

		public void SetCacheStatus(CacheStatus newStatus)
		{
			this.mCacheStatus = newStatus;
		}

		public virtual void AddContentsChangedCallbackEvent(BasicCallback eventCallback)
		{
			// Null callbacks are ignored, and adding the same callback twice leaves a single
			// entry.
			if (eventCallback != null)
			{
				if (this.CallbackEventHandle == null)
				{
					lock (this.lockObj)
					{
						this.CallbackEventHandle = new List<BasicCallback>();
					}
				}
				if (this.CallbackEventHandle != null && !this.CallbackEventHandle.Contains(eventCallback))
				{
					lock (this.lockObj)
					{
						this.CallbackEventHandle.Add(eventCallback);
					}
				}
			}
		}

		public virtual void RemoveContentsChangedCallbackEvent(BasicCallback eventCallback)
		{
			if (eventCallback != null && this.CallbackEventHandle != null && this.CallbackEventHandle.Contains(eventCallback))
			{
				lock (this.lockObj)
				{
					this.CallbackEventHandle.Remove(eventCallback);
				}
			}
		}

		protected virtual void CallbackEvent(string error)
		{
			if (this.CallbackEventHandle == null)
			{
				return;
			}
			// Listeners are copied under the lock and called outside it. A listener that adds or
			// removes listeners while being called therefore does not change the list being
			// walked.
			List<BasicCallback> list = new List<BasicCallback>();
			lock (this.lockObj)
			{
				for (int i = 0; i < this.CallbackEventHandle.Count; i++)
				{
					BasicCallback item = this.CallbackEventHandle[i];
					if (item != null)
					{
						list.Add(item);
					}
				}
			}
			list.ForEach(delegate(BasicCallback item)
			{
				item(error);
			});
		}

		public CacheWatcher()
		{
			this.lockObj = new object();
		}
	}
}

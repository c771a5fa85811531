/*
 * Reserves unique destination file names for downloads in progress, so a download onto an existing
 * file, or two downloads into the same folder, get distinct names. DownloadStart picks and records
 * a full path. DownloadComplete or DownloadCanceled must later get that same full path to release
 * it. Changes to the reserved set notify watchers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PCSuitLibary.DataStruct;
using PCSuitLibary.Delegates;

namespace PCSuitLibary.Cache
{
	internal class CacheDownloadFileName : CacheWatcher
	{
		private static object mLockObject;

		private List<string> mProcessingItems;

		private static CacheDownloadFileName instance;

		public static CacheDownloadFileName GetInstance()
		{
			if (instance == null)
			{
				instance = new CacheDownloadFileName();
			}
			return instance;
		}

		private CacheDownloadFileName()
		{
			mProcessingItems = new List<string>();
			mLockObject = new object();
		}

		public void Clear()
		{
			lock (mLockObject)
			{
				mProcessingItems = new List<string>();
			}
			CallbackEvent(null);
		}

		public void DownloadComplete(string path)
		{
			bool wasTracked = false;
			lock (mLockObject)
			{
				// Remove returns false for a path that was never reserved, so no notification is
				// sent.
				wasTracked = mProcessingItems.Remove(path);
			}
			if (wasTracked)
			{
				CallbackEvent(null);
			}
		}

		public void DownloadCanceled(string path)
		{
			bool wasTracked = false;
			lock (mLockObject)
			{
				wasTracked = mProcessingItems.Remove(path);
			}
			if (wasTracked)
			{
				CallbackEvent(null);
			}
		}

		public string DownloadStart(string path)
		{
			int suffix = 0;
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
			string extension = Path.GetExtension(path);
			bool taken = true;
			string curPath = "";
			GetParentPath(path, fileNameWithoutExtension, extension, out curPath);
			bool renamed = false;
			// Disk clashes are resolved first, then in-progress clashes, where each name is checked
			// against the disk again and reserved under the same lock as the check.
			while (File.Exists(path))
			{
				renamed = true;
				suffix++;
				path = curPath + fileNameWithoutExtension + "(" + suffix + ")" + extension;
			}
			while (taken)
			{
				lock (mLockObject)
				{
					taken = mProcessingItems.Contains(path) || File.Exists(path);
					if (!taken)
					{
						mProcessingItems.Add(path);
					}
				}
				if (taken)
				{
					renamed = true;
					suffix++;
					path = curPath + fileNameWithoutExtension + "(" + suffix + ")" + extension;
				}
			}
			CallbackEvent(null);
			// Example: if "C:\d\a.txt" exists and "C:\d\a(1).txt" is reserved, suffix reaches 2,
			// "C:\d\a(2).txt" is reserved, and "a(2).txt" is returned without its folder.
			if (renamed)
			{
				return fileNameWithoutExtension + "(" + suffix + ")" + extension;
			}
			return fileNameWithoutExtension + extension;
		}

		private void GetParentPath(string path, string name, string ext, out string curPath)
		{
			curPath = "";
			// Copies every character before the file name, giving the folder with its trailing
			// separator; name and ext are not used.
			for (int i = 0; i < path.Length - Path.GetFileName(path).Length; i++)
			{
				curPath += path[i];
			}
		}
	}
}

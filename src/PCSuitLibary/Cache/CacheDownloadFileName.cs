using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using PCSuitLibary.DataStruct;
using PCSuitLibary.Delegates;

namespace PCSuitLibary.Cache
{
	/// <summary>
	/// Hands out download file names that clash neither with existing files nor with downloads
	/// still in progress.
	/// </summary>
	internal class CacheDownloadFileName : CacheWatcher
	{
		private static object mLockObject;

		private List<string> mProcessingItems;

		private static CacheDownloadFileName instance;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static CacheDownloadFileName GetInstance()
		{
			if (instance == null)
			{
				instance = new CacheDownloadFileName();
			}
			return instance;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private CacheDownloadFileName()
		{
			mProcessingItems = new List<string>();
			// The lock is static but is set in the constructor, so it only exists once GetInstance
			// has run.
			mLockObject = new object();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Clear()
		{
			lock (mLockObject)
			{
				mProcessingItems = new List<string>();
			}
			CallbackEvent(null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DownloadComplete(string path)
		{
			bool flag = false;
			lock (mLockObject)
			{
				flag = mProcessingItems.Remove(path);
			}
			// Listeners are notified only when the path was actually being tracked.
			if (flag)
			{
				CallbackEvent(null);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DownloadCanceled(string path)
		{
			bool flag = false;
			lock (mLockObject)
			{
				flag = mProcessingItems.Remove(path);
			}
			if (flag)
			{
				CallbackEvent(null);
			}
		}

		/// <summary>
		/// Returns only the file name. For example, "a.txt" with "a.txt" on disk and "a(1).txt" in
		/// progress returns "a(2).txt". The full chosen path is reserved until DownloadComplete or
		/// DownloadCanceled.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string DownloadStart(string path)
		{
			int num = 0;
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
			string extension = Path.GetExtension(path);
			bool flag = true;
			string curPath = "";
			GetParentPath(path, fileNameWithoutExtension, extension, out curPath);
			bool flag2 = false;
			// Disk clashes are resolved first, then in-progress clashes, where each name is checked
			// against the disk again and reserved under the same lock as the check.
			while (File.Exists(path))
			{
				flag2 = true;
				num++;
				path = curPath + fileNameWithoutExtension + "(" + num + ")" + extension;
			}
			while (flag)
			{
				lock (mLockObject)
				{
					flag = mProcessingItems.Contains(path) || File.Exists(path);
					if (!flag)
					{
						mProcessingItems.Add(path);
					}
				}
				if (flag)
				{
					flag2 = true;
					num++;
					path = curPath + fileNameWithoutExtension + "(" + num + ")" + extension;
				}
			}
			CallbackEvent(null);
			if (flag2)
			{
				return fileNameWithoutExtension + "(" + num + ")" + extension;
			}
			return fileNameWithoutExtension + extension;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void GetParentPath(string path, string name, string ext, out string curPath)
		{
			curPath = "";
			// Copies everything before the file name, including the trailing separator. For
			// example, "C:\d\a.txt" gives "C:\d\".
			for (int i = 0; i < path.Length - Path.GetFileName(path).Length; i++)
			{
				curPath += path[i];
			}
		}
	}
}

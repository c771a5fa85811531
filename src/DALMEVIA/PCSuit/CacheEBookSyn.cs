/*
 * Keeps one shared in-memory list of e-books that callers replace wholesale, look up, add to,
 * delete from and rename in. Changes that alter the cache notify watchers through CallbackEvent.
 * SetEBooks installs a list built elsewhere and marks the query finished. The first AddEBookItem
 * creates an empty list if none was set. Lookups and deletions match on the string _id, while an
 * addition whose path is already present reuses that item's id.
 */
using System;
using System.Collections.Generic;
using CoreUtils.Common;
using CoreUtils.Consts;
using PCSuitLibary.DataStruct;
using PCSuitLibary.Delegates;

namespace DALMEVIA.PCSuit
{
	internal class CacheEBookSyn : PCSuitLibary.Cache.CacheWatcher
	{
		private static CacheEBookSyn mInstance;

		/// <summary>
		/// Null until SetEBooks or the first AddEBookItem; methods that walk it check for null
		/// first and lock on the list object itself.
		/// </summary>
		private List<PCSuitLibary.DataStruct.EBook> mEBooksList;

		private CacheEBookSyn()
		{
		}

		internal static CacheEBookSyn GetInstance()
		{
			if (mInstance == null)
			{
				mInstance = new CacheEBookSyn();
			}
			return mInstance;
		}

		internal List<PCSuitLibary.DataStruct.EBook> GetEBooks()
		{
			return mEBooksList;
		}

		internal void SetEBooks(List<PCSuitLibary.DataStruct.EBook> eBooksList)
		{
			mEBooksList = eBooksList;
			SetCacheStatus(CacheStatus.QueryFinished);
			CallbackEvent(null);
		}

		internal PCSuitLibary.DataStruct.EBook GetEBookItem(string id)
		{
			// Finds the first non-null item whose _id equals id by ordinal string comparison, or
			// returns null when the list is unset or nothing matches.
			PCSuitLibary.DataStruct.EBook ret = null;
			if (mEBooksList != null)
			{
				lock (mEBooksList)
				{
					foreach (PCSuitLibary.DataStruct.EBook item in mEBooksList)
					{
						if (item != null && item._id == id)
						{
							ret = item;
							break;
						}
					}
				}
			}
			return ret;
		}

		/// <summary>
		/// Returns false when an item with the same path and a numeric id already exists, and
		/// reuses that id. Otherwise the new id is one above the largest numeric id in the list, so
		/// an id still in use is not handed out again after deletions.
		/// </summary>
		private bool GenerateIDForNewItem(PCSuitLibary.DataStruct.EBook newItem, ref string id)
		{
			if (mEBooksList != null)
			{
				// existingId stays -1 unless an item with the same path has a numeric id.
				int existingId = -1;
				int next = 0;
				lock (mEBooksList)
				{
					foreach (PCSuitLibary.DataStruct.EBook item in mEBooksList)
					{
						int parsed;
						if (item.path == newItem.path && int.TryParse(item._id, out parsed))
						{
							existingId = parsed;
							break;
						}
						if (int.TryParse(item._id, out parsed) && parsed >= next)
						{
							next = parsed + 1;
						}
					}
				}
				if (existingId != -1)
				{
					id = existingId.ToString();
					return false;
				}
				id = next.ToString();
				return true;
			}
			id = "0";
			return true;
		}

		internal PCSuitLibary.DataStruct.EBook AddEBookItem(PCSuitLibary.DataStruct.EBook newItem)
		{
			if (newItem != null)
			{
				if (mEBooksList == null)
				{
					mEBooksList = new List<PCSuitLibary.DataStruct.EBook>();
				}
				// When an item with the same path already has a numeric id, newItem is not
				// appended, but its _id is still overwritten with that id, and watchers are
				// notified and newItem is returned either way. Example: with ids "0" and "3" and a
				// new path, next goes to 1 and then 4, so the item gets id "4" and is appended.
				if (GenerateIDForNewItem(newItem, ref newItem._id))
				{
					lock (mEBooksList)
					{
						mEBooksList.Add(newItem);
					}
				}
				CallbackEvent(null);
				return newItem;
			}
			return null;
		}

		internal bool Contains(PCSuitLibary.DataStruct.EBook item)
		{
			bool result = false;
			// Duplicates are detected by title, not by id or path.
			if (mEBooksList == null)
			{
				return false;
			}
			lock (mEBooksList)
			{
				foreach (PCSuitLibary.DataStruct.EBook book in mEBooksList)
				{
					// Titles are compared with ordinal equality, so titles that differ only in
					// case count as different books; item must not be null.
					if (book.title == item.title)
					{
						result = true;
						break;
					}
				}
			}
			return result;
		}

		internal PCSuitLibary.DataStruct.EBook DeleteBookItem(string id)
		{
			bool removed = false;
			PCSuitLibary.DataStruct.EBook eBook = null;
			if (mEBooksList != null)
			{
				lock (mEBooksList)
				{
					for (int i = 0; i < mEBooksList.Count; i++)
					{
						if (mEBooksList[i] != null && mEBooksList[i]._id == id)
						{
							removed = true;
							eBook = mEBooksList[i];
							mEBooksList.RemoveAt(i);
							break;
						}
					}
				}
				if (removed)
				{
					CallbackEvent(null);
				}
			}
			return eBook;
		}

		internal PCSuitLibary.DataStruct.EBook UpdateEBookItemName(string id, string newName)
		{
			PCSuitLibary.DataStruct.EBook eBookItem = GetEBookItem(id);
			try
			{
				if (eBookItem != null)
				{
					lock (eBookItem)
					{
						// The position is taken before displayName changes, so the old file name
						// can still be found in the path. Example: path "/books/Old.txt",
						// displayName "Old.txt", newName "New" and extension ".txt" give namePos 7
						// and path "/books/New.txt". If the old name is absent, the path stays as
						// it was.
						int namePos = eBookItem.path.LastIndexOf(eBookItem.displayName);
						eBookItem.title = newName;
						eBookItem.displayName = eBookItem.title + eBookItem.extension;
						if (namePos != -1)
						{
							eBookItem.path = eBookItem.path.Substring(0, namePos) + eBookItem.displayName;
						}
						DateTime result = default(DateTime);
						// A book modified within 14 days, or whose date cannot be parsed, becomes
						// Recent, while an older one keeps its type; date_modified is then set to
						// now in every case.
						if (DateTime.TryParse(eBookItem.date_modified, out result))
						{
							if (DateTime.Now.Subtract(result).Days <= 14)
							{
								eBookItem.type = PCSuitLibary.DataStruct.EBook.Type.Recent;
							}
						}
						else
						{
							eBookItem.type = PCSuitLibary.DataStruct.EBook.Type.Recent;
						}
						eBookItem.date_modified = DateTime.Now.ToString();
					}
					CallbackEvent(null);
				}
			}
			catch (Exception ex)
			{
				// Exceptions are logged and the item is still returned, possibly with some fields
				// already changed.
				LogEx.ERROR("[EBookLocalLog]", ex.Message + ex.StackTrace);
			}
			return eBookItem;
		}
	}
}

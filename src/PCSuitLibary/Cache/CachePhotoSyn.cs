/*
 * Keeps a process-wide cache of phone images keyed both by id and by path, with forward slashes in
 * the path turned into backslashes, so callers can look an image up either way. FeedData merges
 * incoming lists and returns only the entries that were added or whose thumbnail path changed.
 * DeleteData and Clear remove entries from both maps. Each of these three calls
 * CallbackEvent(null), inherited from CacheWatcher, to notify watchers. The id-based methods lock
 * mId2data, which also guards mPath2data.
 */
using System;
using System.Collections.Generic;
using PCSuitLibary.DataStruct;
using PCSuitLibary.Delegates;

namespace PCSuitLibary.Cache
{
    internal class CachePhotoSyn:CacheWatcher 
    {
        private static CachePhotoSyn instance = null;
        /// <summary>
        /// Primary store, and also the lock object for both maps.
        /// </summary>
        private Dictionary<string, PhoneImage> mId2data;
        /// <summary>
        /// Keys are image paths with '/' replaced by '\\'. An entry is added only when its id is
        /// first fed and the path is still free, so a path maps to the first image fed under it.
        /// </summary>
        private Dictionary<string, PhoneImage> mPath2data;
        private CachePhotoSyn()
            : base()
        {
            mId2data = new Dictionary<string, PhoneImage>();
            mPath2data = new Dictionary<string, PhoneImage>();
        }
        /// <summary>
        /// Lazily creates the single instance; the constructor is private, so this is the only way
        /// to get one.
        /// </summary>
        public static CachePhotoSyn GetInstance()
        {
            if (instance == null)
            {
                instance = new CachePhotoSyn();
            }
            return instance;
        }

        /// <summary>
        /// 通过Id获取某一图片信息 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public PhoneImage GetImageById(string id)
        {
            PhoneImage return_value = null;
           
            if (mId2data != null)
            {
                lock (mId2data)
                {
                    if (string.IsNullOrEmpty(id) || !mId2data.ContainsKey(id))
                    {
                        return_value = null;
                    }
                    else
                    {
                        return_value = mId2data[id];
                    }
                }
            }
            return return_value;
        }
        /// <summary>
        /// 通过多个Id获取某些Id对应图片的信息
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        public List<PhoneImage> GetImagesByIds(List<string> ids)
        {
            // Returns null rather than an empty list when ids is null. Ids not in the cache are
            // skipped, so the result can be shorter than ids, but it keeps their order.
            if (ids == null || mId2data == null)
                return null;

            List<PhoneImage> return_value = new List<PhoneImage>();
            lock (mId2data)
            {
                for (int i = 0; i < ids.Count; ++i)
                {
                    if (mId2data.ContainsKey(ids[i]))
                    {
                       return_value.Add(mId2data[ids[i]]);
                    }
                }
            }
            return return_value;
        }

        /// <summary>
        /// 从protocol层传过来的data,与缓存数据对比，看看根据data的id，看看是不是新的，是就更新（或者增加）缓存
        /// 是就返回给Service层，然后Service层通知CachePullWatcher 去拉取这个图片
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public List<PhoneImage> FeedData(List<PhoneImage> data)
        {
            if (data == null)
            {
                return null;
            }
            List<PhoneImage> return_value = new List<PhoneImage>();
            PhoneImage ssss = null;
            // The loop stops at the first item whose _id is null or empty, so later items are not
            // processed. Example: ids [a, "", b] processes only a.
            for (int i = 0; i < data.Count && !string.IsNullOrEmpty(data[i]._id); ++i)
            {
                ssss = null;
                bool is_new = false;
                if (mId2data != null)
                {
                    lock (mId2data)
                    {
                        if (mId2data.ContainsKey(data[i]._id))  //已经存在,判断是否需要要重新加载
                        {
                            mId2data.TryGetValue(data[i]._id, out ssss);
                            // A known id is replaced by a fresh clone only when the incoming
                            // thumbnail path is non-empty and differs. An empty incoming thumbnail
                            // never overwrites the cached one, and that image is then not reported
                            // as new.
                            if (!string.IsNullOrEmpty(data[i].thumbnail_Path)
                                && ssss.thumbnail_Path != data[i].thumbnail_Path)
                            {
                                is_new = true;
                                ssss = data[i].Clone();
                                mId2data[data[i]._id] = ssss;
                            }
                        }
                        else if (!mId2data.ContainsKey(data[i]._id))//没有，是新图片
                        {
                            is_new = true;
                            ssss = data[i].Clone();
                            mId2data.Add(data[i]._id, ssss);
                            // If another image already holds this normalized path, this one stays
                            // reachable by id only.
                            if (!string.IsNullOrEmpty(data[i].path) && !mPath2data.ContainsKey(data[i].path.Replace("/", "\\")))
                            {
                                mPath2data.Add(data[i].path.Replace("/", "\\"), ssss);
                            }
                        }
                    }
                }
                if (is_new)
                {
                    return_value.Add(ssss);
                }
            }

            // Watchers are notified even when nothing changed, including for an empty list.
            CallbackEvent(null);

            // The returned objects are the same instances stored in mId2data, so changing them
            // changes the cache.
            return return_value;
        }
        /// <summary>
        /// 从protocol层传过来的id，与缓存数据对比，将存在的删除掉，不是新的对象
        /// 通知View层删除那个节点和图片
        /// </summary>
        /// <param name="ids"></param>
        public void DeleteData(List<string> ids)
        {
            if (ids == null || mId2data == null)
                return;

            lock (mId2data)
            {
                for (int i = 0; i < ids.Count; ++i)
                {
                    if (mId2data.ContainsKey(ids[i]))
                    {
                        // The path entry of the removed image goes too, so Contains no longer
                        // reports its path.
                        CacheThumbnailSyn.RemovePath(mPath2data, mId2data[ids[i]]);
                        mId2data.Remove(ids[i]);
                    }
                }
            }
            CallbackEvent(null);
        }
        public void Clear()
        {
            if (mId2data != null)
            {
                lock (mId2data)
                {
                    mId2data.Clear();
                    mPath2data.Clear();
                }
                CallbackEvent(null);
            }
        }

        public bool Contains(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            // Expects the backslash form of the path, since keys were stored that way; a path with
            // forward slashes is not found.
            return this.mPath2data.ContainsKey(path);
        }
    }
}

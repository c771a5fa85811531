/*
 * Caches phone image thumbnails in a process-wide instance, indexed by id and by a path normalized
 * to backslashes, with one lock guarding all three collections. FeedData adds new ids or replaces
 * entries whose thumbnail path changed, and points the path map at the same clone. GetCacheList
 * fills in or refreshes thumbnail paths in a caller's list. Contains queues path hits in
 * mDenyedData, and the next GetImagesByIds appends them to its result and empties the queue.
 * RemovePath is shared with CachePhotoSyn so both caches drop path entries the same way.
 */
using System;
using System.Collections.Generic;
using PCSuitLibary.DataStruct;
using PCSuitLibary.Delegates;

namespace PCSuitLibary.Cache
{
    internal class CacheThumbnailSyn:CacheWatcher 
    {
        private static CacheThumbnailSyn instance = null;
        private Dictionary<string, PhoneImage> mId2data;
        private Dictionary<string, PhoneImage> mPath2data;
        /// <summary>
        /// Images found by Contains, waiting to be drained into the next GetImagesByIds result. An
        /// image can appear there twice if its id was also requested or it was matched twice.
        /// </summary>
        private List<PhoneImage> mDenyedData;
        /// <summary>
        /// Guards mId2data, mPath2data and mDenyedData together.
        /// </summary>
        private static object mLockedObject;
        private CacheThumbnailSyn() : base()
        {
            mId2data = new Dictionary<string, PhoneImage>();
            mPath2data = new Dictionary<string, PhoneImage>();
            mDenyedData = new List<PhoneImage>();
            mLockedObject = new object();
        }
        public static CacheThumbnailSyn GetInstance()
        {
            if (instance == null)
            {
                instance = new CacheThumbnailSyn();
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
            lock (mLockedObject)
            {
                if (mId2data != null)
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
            // Returns null for null ids before taking the lock.
            if (ids == null || mId2data == null)
                return null;

            List<PhoneImage> return_value = new List<PhoneImage>();
            lock (mLockedObject)
            {
                
                for (int i = 0; i < ids.Count; ++i)
                {
                    if (mId2data.ContainsKey(ids[i]))
                    {
                        return_value.Add(mId2data[ids[i]]);
                    }
                }
                // Queued hits from Contains are appended after the requested ids and then cleared,
                // so each is returned once.
                if (mDenyedData.Count != 0)
                {
                    foreach (var item in mDenyedData)
                    {
                        return_value.Add(item);
                    }
                    mDenyedData.Clear();
                }
            }
            // Notifies even when nothing was found.
            CallbackEvent(null);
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
            lock (mLockedObject)
            {
                for (int i = 0; i < ids.Count; ++i)
                {
                    if (mId2data.ContainsKey(ids[i]))
                    {
                        RemovePath(mPath2data, mId2data[ids[i]]);
                        mId2data.Remove(ids[i]);
                    }
                }
            }
            CallbackEvent(null);
        }

        /// <summary>
        /// Drops the image's entry from a path map when it belongs to the same id. Called under the
        /// map's lock.
        /// </summary>
        internal static void RemovePath(Dictionary<string, PhoneImage> path2data, PhoneImage image)
        {
            PhoneImage cached;
            // The path is normalized the way FeedData keys it. The id check keeps an entry that
            // another image claimed first for the same path: removing image A must not drop image
            // B's entry.
            if (!string.IsNullOrEmpty(image.path) && path2data.TryGetValue(image.path.Replace("/", "\\"), out cached) && cached._id == image._id)
            {
                path2data.Remove(image.path.Replace("/", "\\"));
            }
        }

        public void Clear()
        {
            lock (mLockedObject)
            {
                if (mId2data != null)
                {
                    mId2data.Clear();
                    //缺陷：清空mId2data只能让缓存起不到作用，还是需要些去请求缩略图
                    //不清除内存又会过多
                    //解决：因为清除了存储ID的List表，所以可以在mPath2data中清除  只是会让内存发生偏差
                    mPath2data.Clear();
                }
            }
            CallbackEvent(null);
        }

        public bool Contains(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            bool ret = false;
            lock (mLockedObject)
            {
                // Needs the backslash form of the path. Each hit is queued again, so repeated
                // calls queue the same image repeatedly, and watchers are notified only on a hit.
                if(mPath2data.ContainsKey(path))
                {
                    mDenyedData.Add(mPath2data[path]);
                    ret = true;
                }
            }
            if (ret)
            {
                CallbackEvent(null);
            }
            return ret;
        }

        public List<PhoneImage> GetCacheList(List<PhoneImage> imageList)
        {
            // Updates and returns the caller's own list; with an empty cache it comes back
            // untouched.
            if (mId2data.Count == 0)
            {
                return imageList;
            }
            for (int i = 0; i < imageList.Count; i++)
            {
                lock (mLockedObject)
                {
                    // Only ids cached with a thumbnail path are touched. A non-null incoming path
                    // overwrites the cache; otherwise the cached path is copied into the caller's
                    // item. Example: cached "a.jpg" and incoming null makes the item "a.jpg";
                    // incoming "b.jpg" sets the cache to "b.jpg".
                    if (mId2data.ContainsKey(imageList[i]._id) && mId2data[imageList[i]._id].thumbnail_Path != null)
                    {
                        if (imageList[i].thumbnail_Path != null)
                        {
                            mId2data[imageList[i]._id].thumbnail_Path = imageList[i].thumbnail_Path;

                            // The path entry, when the image has one, gets the same path.
                            PhoneImage cached;
                            if (!string.IsNullOrEmpty(imageList[i].path) && mPath2data.TryGetValue(imageList[i].path.Replace('/', '\\'), out cached))
                            {
                                cached.thumbnail_Path = imageList[i].thumbnail_Path;
                            }
                        }
                        else
                        {
                            imageList[i].thumbnail_Path = mId2data[imageList[i]._id].thumbnail_Path;
                        }
                    }
                }
            }
            return imageList;
        }
        /// <summary>
        /// 从protocol层传过来的data,与缓存数据对比，看看根据data的id，看看是不是新的，是就更新（或者增加）缓存
        /// </summary>
        /// <param name="data"></param>
        public void FeedData(List<PhoneImage> data)
        {
            if (data == null)
            {
                return;
            }
            List<PhoneImage> return_value = new List<PhoneImage>();
            PhoneImage ssss = null;
            // Stops at the first item with an empty _id, so later items are not processed.
            for (int i = 0; i < data.Count && !string.IsNullOrEmpty(data[i]._id); ++i)
            {
                ssss = null;
                bool is_new = false;
                lock (mLockedObject)
                {
                    if (mId2data != null)
                    {
                        if (mId2data.ContainsKey(data[i]._id))  //已经存在,判断是否需要要重新加载
                        {
                            mId2data.TryGetValue(data[i]._id, out ssss);
                            // A known id is replaced only when the incoming thumbnail path is
                            // non-empty and differs from the cached one.
                            if (!string.IsNullOrEmpty(data[i].thumbnail_Path)
                                && ssss.thumbnail_Path != data[i].thumbnail_Path)
                            {
                                is_new = true;
                                ssss = data[i].Clone();
                                mId2data[data[i]._id] = ssss;
                                // The path entry of this id takes the new clone too.
                                if (!string.IsNullOrEmpty(data[i].path))
                                {
                                    // Using the new clone, RemovePath drops the old entry only if
                                    // it holds this id. If another id owns the path, ContainsKey
                                    // then keeps that entry and this clone is reachable by id
                                    // only.
                                    RemovePath(mPath2data, ssss);
                                    if (!mPath2data.ContainsKey(data[i].path.Replace("/", "\\")))
                                    {
                                        mPath2data.Add(data[i].path.Replace("/", "\\"), ssss);
                                    }
                                }
                            }
                        }
                        else if (!mId2data.ContainsKey(data[i]._id))//没有，是新图片
                        {
                            is_new = true;
                            ssss = data[i].Clone();
                            mId2data.Add(data[i]._id, ssss);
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

            // Watchers are notified even when nothing changed.
            CallbackEvent(null);
        }
    }
}

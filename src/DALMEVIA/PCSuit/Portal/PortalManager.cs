/*
 * Keeps in-memory lists of locally saved portal items per type, backed by a PortalXML document
 * that is loaded when the instance is built. GetInstance creates the instance on first use; the
 * constructor loads the XML file and starts an empty cache, and because both fields are static,
 * any further `new PortalManager()` replaces them. A type must be read through GetLocalPortalList
 * before AddLocalPortal or DelLocalPortal, because those index the cache by type and throw
 * KeyNotFoundException for a type never read. Items are keyed by name, except video items, which
 * are keyed by Title. Each cache change is mirrored into PortalXML, which saves the file.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using PCSuitLibary.Model.Portal;
using CoreUtils.Common;

namespace DALMEVIA.PCSuit.Portal
{
    /// <summary>
    /// 本地资讯数据管理
    /// </summary>
    class PortalManager
    {
        //单例
        private static PortalManager mInstance = null;

        /// <summary>
        /// 资讯XML文件处理
        /// </summary>
        private static PortalXML mPortalXML;

        /// <summary>
        /// 资讯列表数据缓存
        /// </summary>
        private static Dictionary<string, Hashtable> mPortalList;

        /// <summary>
        /// Returns the shared cache dictionary itself, so callers see and can change the live data;
        /// it is null until the first instance is built.
        /// </summary>
        public static Dictionary<string, Hashtable> MPortalList()
        {
            return mPortalList;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public PortalManager()
        {
            //（初始）加载资讯XML文件
            mPortalXML = new PortalXML();
            // Load has to run before any cache fill, since GetPortalList reads the document it
            // builds.
            mPortalXML.Load();

            // Starts empty; each type gets its table on its first GetLocalPortalList call.
            mPortalList = new Dictionary<string, Hashtable>();
        }

        /// <summary>
        /// 单例获得对象实例
        /// </summary>
        /// <returns></returns>
        public static PortalManager GetInstance()
        {
            // The first call builds the instance, which also loads the XML file; later calls
            // return that same object.
            if (mInstance == null)
            {
                mInstance = new PortalManager();
            }

            return mInstance;
        }

        /// <summary>
        /// 从本地XML文件获得资讯列表
        /// </summary>
        /// <param name="type"></param>
        /// <param name="list"></param>
        public void GetLocalPortalList(string type, ref List<PortalItem> list)
        {
            //如果容器（缓存）中存在资讯列表数据，从数据返回列表数据
            Hashtable ht;
            // On a cache hit the cached items are appended to the list without clearing it, so
            // anything already in it stays, and the order follows Hashtable enumeration rather
            // than file order.
            if (mPortalList.TryGetValue(type, out ht))
            {

                // A null list is created; a list passed in is appended to.
                if (list == null)
                {
                    list = new List<PortalItem>();
                }

                foreach (var item in ht.Values)
                {
                    list.Add((PortalItem)item);
                }
            }
            else
            {
                //从本地XML文件获得数据
                mPortalXML.GetPortalList(type, ref list);

                // The table keeps only the first item for each key, while the list handed back
                // still holds every item; two file items named "A" give a list of two and a table
                // of one.
                Hashtable hashlist = new Hashtable();
                if (list != null)
                {
                    foreach (var item in list)
                    {
                        // Video items are keyed by Title because their name can carry a "(n)"
                        // count suffix added in PortalXML.GetPortalList, while Title holds the
                        // bare name.
                        if (!type.Equals(PortalType.VIDEO))
                        {
                            if (!hashlist.ContainsKey(item.name))
                            {
                                hashlist.Add(item.name, item);
                            }
                        }
                        else
                        {
                            if (!hashlist.ContainsKey(item.Title))
                            {
                                hashlist.Add(item.Title, item);
                            }
                        }
                    }
                }
                // Stored even when empty, so a type with no items, or no element in the file, is
                // cached as an empty table and the file is not read for it again.
                mPortalList[type] = hashlist;
            }
        }

        /// <summary>
        /// Adds the item to the type's table and to the file when its key is new, returning the
        /// table's new count, or 0 when the key already exists; an uncached type throws.
        /// </summary>
        public int AddLocalPortal(string type, PortalItem item)
        {
            Hashtable mTable = mPortalList[type];
            if (!type.Equals(PortalType.VIDEO))
            {
                //如果不存在，则添加
                if (!mTable.ContainsKey(item.name))
                {
                    mTable.Add(item.name, item);

                    // PortalXML.Add can skip writing when the item's count is not above the
                    // largest one recorded, but the cache keeps the item either way.
                    mPortalXML.Add(type, item);

                    return mTable.Count;
                }
            }
            else
            {
                //如果不存在，则添加
                if (!mTable.ContainsKey(item.Title))
                {
                    mTable.Add(item.Title, item);

                    mPortalXML.Add(type, item);

                    return mTable.Count;
                }

            }

            // 0 means the key was already present and nothing was written.
            return 0;
        }

        /// <summary>
        /// Removes by the same key rule and also removes from the file; returns 1 when removed and
        /// 0 when the key is absent. The type must already be cached.
        /// </summary>
        public int DelLocalPortal(string type, PortalItem item)
        {
            Hashtable mTable = mPortalList[type];

            if (!type.Equals(PortalType.VIDEO))
            {
                if (mTable.ContainsKey(item.name))
                {
                    mTable.Remove(item.name);


                    //更新XML
                    mPortalXML.Remove(type, item);

                    return 1;
                }
            }
            else
            {
                if (mTable.ContainsKey(item.Title))
                {
                    mTable.Remove(item.Title);


                    //更新XML
                    mPortalXML.Remove(type, item);

                    return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Wraps the type's items under a single root category built by GetRootCategoryInstance.
        /// categorysList stays null when there are no items.
        /// </summary>
        public void GetLocalPortalList(string type, out List<PortalCategory> categorysList)
        {
            List<PortalItem> items = null;
            categorysList = null;
            try
            {

                GetLocalPortalList(type, ref items);

                if (items != null && items.Count > 0)
                {
                    categorysList = new List<PortalCategory>();
                    // The root is the only category, so every item is added under index 0.
                    categorysList.Add(GetRootCategoryInstance(type));

                    foreach (PortalItem childItem in items)
                    {
                        if (childItem != null)
                        {

                            PortalCategory category = categorysList[0] as PortalCategory;
                            // The first non-null item creates subDatas and marks the root as
                            // having children and disabled.
                            if (category.subDatas == null)
                            {
                                category.subDatas = new List<PortalItem>();
                                category.hasSubdata = true;
                                category.disabled = true;
                            }
                            // Copies of the items get 1000 added to their id so they cannot clash
                            // with the root id 1; the cached items keep their own ids.
                            PortalItem subItem = childItem.Clone();
                            subItem.id = (1000) + subItem.id;
                            // Only the copy is marked editable; the cached original is untouched.
                            subItem.editable = true;
                            category.subDatas.Add(subItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed; categorysList keeps whatever was built before
                // the failure, possibly null.
                LogEx.WARN("[General]", ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// Raises a cached item's AmountLocal and writes it to the file, but only upward: with a
        /// stored value of 5, a call with 3 does nothing and a call with 8 stores 8. It returns
        /// quietly if the title is null, the type is not cached, or the title is not a key.
        /// </summary>
        public void UpdateAmountLocal(String type, String title, int amountLocal)
        {
            Hashtable mTable;
            if (title == null || !mPortalList.TryGetValue(type, out mTable) || !mTable.ContainsKey(title))
            {
                return;
            }
            PortalItem item = (PortalItem)mTable[title];
            if (item == null || item.AmountLocal >= amountLocal)
            {
                return;
            }
            item.AmountLocal = amountLocal;
            // Stores the same reference back; the item was already changed in place.
            mTable[title] = item;
            // PortalXML.Update matches file elements by item.Title.
            mPortalXML.Update(type,item,amountLocal);
        }


        /// <summary>
        /// Picks the root name by type; types not listed, such as ring, ebook or welcome, keep the
        /// default name. The root always has id and rootid 1.
        /// </summary>
        private PortalCategory GetRootCategoryInstance(string type)
        {
            string name = PCSuitLibary.Properties.ResourcesPortal.LOCAL_PORTAL_ROOT_NAME;
            switch (type)
            {
                case PortalType.VIDEO:
                    name = PCSuitLibary.Properties.ResourcesPortal.LOCAL_PORTAL_ROOT_NAME_VIDEO;
                    break;
                case PortalType.MUSIC:
                    name = PCSuitLibary.Properties.ResourcesPortal.LOCAL_PORTAL_ROOT_NAME_MUSIC;
                    break;
                case PortalType.APP:
                    name = PCSuitLibary.Properties.ResourcesPortal.LOCAL_PORTAL_ROOT_NAME;
                    break;
                case PortalType.SMS:
                    name = PCSuitLibary.Properties.ResourcesPortal.LOCAL_PORTAL_ROOT_NAME;
                    break;

            }
            return new PCSuitLibary.Model.Portal.PortalCategory
            {
                id = 1,
                ishot = false,
                isnew = false,
                isroot = true,
                name = name,
                rootid = 1,
                url = ""
            };
        }
    }

}

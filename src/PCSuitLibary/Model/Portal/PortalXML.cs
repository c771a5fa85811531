/*
 * Holds portal.xml from the app data folder in memory as an XmlDocument and reads, adds, removes
 * and updates items in it, with one child element per portal type. Load has to run first, since
 * every other method does nothing while the document is null. Each change saves the file and
 * reloads it. When video items are read, a remote count is fetched for each one and compared with
 * the stored amountLocal to show how many are new. _maxAmountDownloaded, kept only in memory,
 * limits repeated count writes in Add.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using DALMEVIA.PCSuit.Downloading;
using CoreUtils.Network.Protocols;
using PCSuitLibary;
using System.Diagnostics;
using CoreUtils.Common;
using DALMEVIA.PCSuit.Core;
using System.Xml;

namespace PCSuitLibary.Model.Portal
{
    /// <summary>
    /// Each type is a child element of the root, and each item is an element with name and url
    /// attributes, plus amountLocal for video items.
    /// </summary>
    class PortalXML
    {
        /// <summary>
        /// 资讯
        /// </summary>
        private const string PORTAL_XML_NAME = "portal.xml";

        /// <summary>
        /// 默认XML
        /// </summary>
        private const string PORTAL_XML_DEFAULT = "<portal><video></video><music></music><appman></appman><ebook></ebook><photo></photo><sms></sms></portal>";

        /// <summary>
        /// 视频资讯远端地址
        /// </summary>
        private const string REMOTE_PORTAL_VIDEO_DATA_FILE = "http://portal.video.example/video/data/";

        /// <summary>
        /// XML处理
        /// </summary>
        private System.Xml.XmlDocument mXmlDoc;

        /// <summary>
        /// 资讯文件存放目录
        /// </summary>
        private readonly string mLocalPortalFilename;

        /// <summary>
        /// 视频说明文件下载存放目录
        /// </summary>
        private string mDownloadPortalFilename;

        /// <summary>
        /// 存储每个视频已经下载的最大数量，防止重复汇报数据
        /// </summary>
        private readonly Dictionary<string, int> _maxAmountDownloaded = new Dictionary<string, int>();

        /// <summary>
        /// 构造函数
        /// </summary>
        public PortalXML()
        {
            // The path is joined by concatenation, not Path.Combine, so the file lands inside the
            // folder only if the returned path ends with a separator.
            mLocalPortalFilename = Config.GetExternalAppDataPath() + PORTAL_XML_NAME;
        }

        /// <summary>
        /// 加载资讯XML文件
        /// </summary>
        public void Load()
        {
            // Errors are logged; mXmlDoc then holds a new document that may be empty or only
            // partly loaded.
            try
            {
                    mXmlDoc = new XmlDocument();

                    // An existing file is loaded as it is; section elements missing from it are
                    // not added.
                    if (File.Exists(mLocalPortalFilename))
                        mXmlDoc.Load(mLocalPortalFilename);
                    else
                    {
                        // The default has an empty element for video, music, appman, ebook, photo
                        // and sms; ring and welcome have none, so calls for them find nothing.
                        mXmlDoc.LoadXml(PORTAL_XML_DEFAULT);

                        //创建信息描述
                        XmlDeclaration decl = mXmlDoc.CreateXmlDeclaration("1.0", null, null);
                        decl.Encoding = "UTF-8";
                        decl.Standalone = "yes";
                        //把信息描述插入在所有元素前面
                        XmlElement elem = mXmlDoc.DocumentElement;
                        // The declaration goes before the root so that the saved file starts with
                        // it.
                        mXmlDoc.InsertBefore(decl, elem);
                        //删除多余的空白（如果有缩进的话）
                        mXmlDoc.PreserveWhitespace = false;
                        mXmlDoc.Save(mLocalPortalFilename);
                        // The document is reloaded from disk so that memory matches the saved
                        // file.
                        mXmlDoc.Load(mLocalPortalFilename);
                    }
                }
            catch (Exception ex)
            {
                LogEx.ERROR("[Provider]", ex.Message + ex.StackTrace);
            }
        }

        /// <summary>
        /// 获取资讯列表
        /// </summary>
        /// <param name="type"></param>
        ///  <param name="listret"> </param>
        public void GetPortalList(string type, ref List<PortalItem> listret)
        {
            // GetElementsByTagName searches all descendants, and only the first match is used.
            if (mXmlDoc != null &&
                    mXmlDoc.DocumentElement != null)
            {
                XmlNodeList nodeList = mXmlDoc.DocumentElement.GetElementsByTagName(type);
                if (nodeList.Count > 0)
                {
                    // A null list is created only when the type's element exists.
                    if (listret == null)
                    {
                        listret = new List<PortalItem>();
                    }

                    XmlNode node = nodeList[0];
                    IEnumerator ienum = node.GetEnumerator();
                    while (ienum.MoveNext())
                    {
                        XmlNode xn = (XmlNode)ienum.Current;
                        // Text and comment nodes have null Attributes and are skipped.
                        if (xn != null && xn.Attributes != null)
                        {
                            PortalItem item;
                            // For non-video items, name and url are required, and a missing one
                            // throws. The id is the list's current count plus 1, counting items
                            // the caller passed in.
                            if (!PortalType.VIDEO.Equals(type))
                            {
                                item = new PortalItem
                                    {
                                        name = xn.Attributes["name"].Value,
                                        url = xn.Attributes["url"].Value,
                                        id = listret.Count + 1
                                    };
                            }
                            else
                            {
                                // For video items, url and amountLocal are optional and default to
                                // "" and "-1".
                                String url = xn.Attributes["url"] != null ? xn.Attributes["url"].Value : "";
                                String amountLocal = xn.Attributes["amountLocal"] != null ? xn.Attributes["amountLocal"].Value : "-1";
                                // A remote request is made for each video item every time the list
                                // is read from the file.
                                String amountRemote = GetRemoteVideoPortalAmount(url);
                                String name = xn.Attributes["name"].Value;
                                String title = name;
                                int amount = -1;
                                int intAmountLocal = -1;
                                int intAmountRemote = -1;
                                // If amountLocal fails to parse, amountRemote is never parsed and
                                // both stay -1; if only the remote value fails, the local value is
                                // kept.
                                try
                                {
                                    intAmountLocal = int.Parse(amountLocal);
                                    intAmountRemote = int.Parse(amountRemote);
                                }
                                catch (Exception ex)
                                {
                                    LogEx.ERROR("[Video]",ex.Message + ex.StackTrace);
                                }

                                // With a local count of 10 and a remote count of 14, amount is 4,
                                // so the name shows "X(4)" and "&diff=4&amountLocal=10" is added
                                // to the url. A local count of 0 or less, or a remote count not
                                // above the local one, leaves both unchanged.
                                if (intAmountLocal > 0 && intAmountRemote > intAmountLocal)
                                {
                                    amount = intAmountRemote - intAmountLocal;
                                }
                                if (amount != -1)
                                {
                                    title = name + "(" + amount + ")";
                                    url = url + "&diff=" + amount + "&amountLocal=" + intAmountLocal;
                                }

                                // name carries the displayed count, while Title keeps the bare
                                // name that serves as the key elsewhere.
                                item = new PortalItem
                                    {
                                        name = title,
                                        Title = name,
                                        url = url,
                                        AmountLocal = intAmountLocal,
                                        AmountRemote = intAmountRemote,
                                        id = listret.Count + 1
                                    };
                            }
                            //反之，验证数据合法性，有效则加入列表，无效丢弃
                            if (!String.IsNullOrEmpty(item.name) && !String.IsNullOrEmpty(item.url))
                            {
                                // Items with an empty name or url are dropped; ids come from the
                                // count, so they stay consecutive.
                                listret.Add(item);
                            }
                        }
                    }
                }
            }
        }

        public void Add(string type, PortalItem item)
        {
            // Items whose count is not above the largest count written so far for the same name
            // are skipped, so the same download is not recorded twice. A count of 0 is always
            // written.
            int maxAmount;
            if (item.AmountLocal != 0 && item.name != null && this._maxAmountDownloaded.TryGetValue(item.name, out maxAmount) && item.AmountLocal <= maxAmount)
            {
                return;
            }
            // The limit check above runs first, so a skipped item never reaches the file. Nothing
            // is written when the type has no element.
            if (mXmlDoc != null && mXmlDoc.DocumentElement != null)
            {
                XmlNodeList nodeList = mXmlDoc.DocumentElement.GetElementsByTagName(type);
                if (nodeList.Count > 0)
                {
                    XmlNode node = nodeList[0];

                    XmlElement itemnode = mXmlDoc.CreateElement("item");
                    // Writes item.name as it is; a video item read from the file can carry the
                    // "(n)" suffix here.
                    itemnode.SetAttribute("name", item.name);
                    itemnode.SetAttribute("url", item.url);
                    // A count of 0 writes no amountLocal attribute and leaves the recorded maximum
                    // alone.
                    if (item.AmountLocal != 0)
                    {
                        itemnode.SetAttribute("amountLocal", item.AmountLocal.ToString());
                        if (item.name != null)
                        {
                            this._maxAmountDownloaded[item.name] = item.AmountLocal;
                        }
                    }

                    node.AppendChild(itemnode);
                    // Each add saves the whole file and reloads it.
                    mXmlDoc.Save(mLocalPortalFilename);

                    mXmlDoc.Load(mLocalPortalFilename);
                }
            }
        }

        /// <summary>
        /// 删除资讯
        /// </summary>
        /// <param name="type"></param>
        /// <param name="item"></param>
        public void Remove(string type, PortalItem item)
        {
            if (mXmlDoc != null && mXmlDoc.DocumentElement != null)
            {
                XmlNodeList nodeList = mXmlDoc.DocumentElement.GetElementsByTagName(type);
                if (nodeList.Count > 0)
                {
                    XmlNode node = nodeList[0];

                    // The loop breaks right after RemoveChild, so the child collection is never
                    // enumerated after it changes.
                    IEnumerator ienum = node.GetEnumerator();
                    while (ienum.MoveNext())
                    {
                        XmlNode xn = (XmlNode)ienum.Current;
                        // Matches on name, or on Title, the bare video name that is saved; an
                        // element without a name attribute throws. Only the first match is removed.
                        string nodeName = xn.Attributes["name"].Value;
                        if (nodeName.Equals(item.name) || nodeName.Equals(item.Title))
                        {
                            // Resetting the limit lets the next Add of this name record any
                            // count again.
                            this._maxAmountDownloaded.Remove(nodeName);
                            node.RemoveChild(xn);
                            mXmlDoc.Save(mLocalPortalFilename);

                            mXmlDoc.Load(mLocalPortalFilename);
                            break;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// updat为DOM节点添加(更新)amountLocal属性
        /// </summary>
        /// <param name="type"></param>
        /// <param name="item"></param>
        /// <param name="amountLocal"></param>
        public void Update(string type, PortalItem item, int amountLocal)
        {
            // Sets amountLocal on every child whose name equals item.Title, not just the first,
            // and saves even when nothing matched.
            if (mXmlDoc != null && mXmlDoc.DocumentElement != null)
            {
                XmlNodeList nodeList = mXmlDoc.DocumentElement.GetElementsByTagName(type);
                if (nodeList.Count > 0)
                {
                    XmlNode parentNode = nodeList[0];
                    XmlNodeList childNodes = parentNode.ChildNodes;
                    foreach (var xn in childNodes)
                    {
                        // Each child has to be an element; any other node fails the cast.
                        XmlElement xe = (XmlElement) xn;
                        // GetAttribute returns "" when the name attribute is missing, so such
                        // elements never match.
                        String nodeName = xe.GetAttribute("name");
                        if (nodeName.Equals(item.Title))
                        {
                            xe.SetAttribute("amountLocal", amountLocal.ToString());
                        }
                    }
                    mXmlDoc.Save(mLocalPortalFilename);
                    mXmlDoc.Load(mLocalPortalFilename);
                }
            }
        }

        /// <summary>
        /// 获得视频资讯说明文件
        /// </summary>
        private static String GetRemoteVideoPortalAmount(String url)
        {
            // Every failure returns the string "-1", which GetPortalList parses like a real count.
            if (String.IsNullOrEmpty(url))
            {
                return "-1";
            }
            int start = url.IndexOf("file=");
            if (-1 == start)
            {
                return "-1";
            }
            // Everything after "file=" is appended to the fixed base address; "...?file=abc.xml"
            // gives the base followed by "abc.xml".
            String getUrl = REMOTE_PORTAL_VIDEO_DATA_FILE + url.Substring(start + 5);
            String httpResponse = HttpService.GetHttpResponseContent(getUrl);
            if (httpResponse == null)
            {
                return "-1";
            }
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(httpResponse);
                XmlElement item = doc.DocumentElement;
                if (item != null)
                {
                    // Takes the first "amount" element anywhere in the response. If there is none,
                    // the indexer gives null, InnerText throws, and the catch returns "-1".
                    XmlNode xn = item.GetElementsByTagName("amount")[0];
                    // The text is returned unparsed; a non-number later fails int.Parse in
                    // GetPortalList.
                    return xn.InnerText;
                }
                return "-1";
            }
            catch (Exception e)
            {
                LogEx.ERROR("[Video]",e.Message+e.StackTrace);
                return "-1";
            }
        }

        /// <summary>
        /// 下载监听
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void mDownloader_StateChanged(object sender, EventArgs e)
        {
            // The sender must be a Downloader. A finished download records its local file, an
            // error clears it, and other states are ignored.
            DownloadState state = ((Downloader)sender).State;

            switch (state)
            {
                case DownloadState.FINISHED:
                    lock (this)
                    {
                        this.mDownloadPortalFilename = ((Downloader)sender).LocalFile;
                    }

                    break;
                case DownloadState.ERROR:
                    this.mDownloadPortalFilename = string.Empty;
                    break;
            }
        }
    }
}

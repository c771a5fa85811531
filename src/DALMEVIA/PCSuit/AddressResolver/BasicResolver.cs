/*
 * Base for resolvers that turn a page URL into downloadable addresses with the help of a cloud
 * service. GetAddressFromCloud fetches a page, posts its URL, content and client id as JSON to the
 * video server API, and follows the returned commands until one of them yields final URLs.
 * GetAddress runs this on the calling thread, and GetAddressAsync runs it on a new thread. The
 * async path stores the first URL in _realUrl and reports it, or an error, through EventListener
 * after first letting the subclass's PostResolveError deal with failures. The title of the first
 * fetched page is kept in FileName.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using DALMEVIA.PCSuit.CloudCommunicate;
using DALMEVIA.PCSuit.Downloading;
using DALMEVIA.PCSuit.Protocols;
using DALMEVIA.PCSuit.Utilities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DALMEVIA.PCSuit.AddressResolver
{
    abstract class BasicResolver : IResolver
    {
        protected const string _titlePattern = "<title>(.*)</title>";
        protected string _charsetPattern = "charset=\"(\\w+)\"";
        protected string _cloudServerUrl = "http://localhost:8080/videoServer/videoServer";
        /// <summary>
        /// Sent as the guid of every cloud request; it stays "x" unless SetGuid is called before
        /// resolving.
        /// </summary>
        protected string _guid = "x";
        protected const RegexOptions options = RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace | RegexOptions.IgnoreCase;
        /// <summary>
        /// Raised by CloudResolveThread, so with GetAddressAsync the handlers run on that worker
        /// thread, not the caller's.
        /// </summary>
        public EventHandler<ResolverArgs> EventListener;
        /// <summary>
        /// Set from the first page's title during resolution; null when that page has no
        /// single-line title.
        /// </summary>
        public string FileName;
        Thread _mainThread;
        protected string _realUrl;
        protected Regex _regTitle;
        protected Regex _regUrl;
        protected string _url;
        protected string _urlPattern;

        public abstract bool IsMatch(string url);

        public string GetTitle()
        {
            return FileName;
        }

        public void SetGuid(string id)
        {
            _guid = id;
        }

        public string[] GetAddress(string origURL)
        {
            DownloadLog.D("Enter GetAddress("+origURL+")");
            return GetAddressFromCloud(origURL);
        }
        /// <summary>
        /// Case-insensitive and confined to one line, since . does not match a newline; e.g.
        /// "&lt;TITLE&gt;Clip&lt;/TITLE&gt;" yields "Clip", while a title split across lines yields
        /// null. The greedy group runs to the last &lt;/title&gt; on the same line.
        /// </summary>
        public virtual string GetTitle(string content)
        {
            _regTitle = new Regex(_titlePattern, options);

            Match m = _regTitle.Match(content);
            if (m.Success)
            {
                Group title = m.Groups[1];
                return title.Value;
            }
            else
                return null;
        }

        #region Cloud resolving

        /// <summary>
        /// Posts each URL's content to the cloud in turn and discards the replies; a failed fetch
        /// or call just moves on to the next URL.
        /// </summary>
        void DoCloudRequest(string[] urls)
        {
            foreach (string url in urls)
            {
                PostUrlContentToCloud(url);
            }
        }

        private CloudReturnData PostUrlContentToCloud(string url)
        {
            DownloadLog.D("PostUrlContentToCloud(" + url + ")");
            string urlContent = null;
            urlContent = HttpService.GetHttpResponseContent(url);
            if (urlContent == null)
            {
                DownloadLog.E("httpService.GetHttpResponseContent(" + url + ") failed");
                return null;
            }

            CloudParamter pm = new CloudParamter();
            pm.url = url;
            pm.content = urlContent;
            pm.guid = _guid;
            string strJson;
            try
            {
                strJson = JsonConvert.SerializeObject(pm);
            }
            catch (Exception e)
            {
                DownloadLog.E("serialize cloud paramter failed");
                return null;
            }
            try
            {
                return CloudApi.CallCloudAPI("video.videoServerApi", false, strJson);
            }
            catch (Exception e)
            {
                DownloadLog.E("CallCloudAPI failed");
                return null;
            }
        }

        /// <summary>
        /// Each pass fetches currentUrl, posts it, and applies the returned commands in order: 4001
        /// switches currentUrl for the next pass, 4003 posts extra URLs, and 4000 or 4002 set the
        /// result and end the loop after this pass. E.g. replies [4001 u2] then [4000 f1,f2] fetch
        /// the page, then u2, and return {f1,f2}. Any fetch, call or parse failure returns null at
        /// once, and without an ending code the loop keeps going.
        /// </summary>
        private string[] GetAddressFromCloud(string url)
        {
            string currentUrl = url;
            string retContent;
            ReturnParameter returnPs;
            int code = 0;
            int retCode = 0;
            string[] retUrls = null;
            do
            {
                retContent = HttpService.GetHttpResponseContent(currentUrl);
                if (retContent == null)
                {
                    DownloadLog.E("httpService.GetHttpResponseContent(" + url + ") failed");
                    return null;
                }

                // retCode stays 0 until a command has been read, so the title is taken from the
                // first fetched page only.
                if (retCode == 0)
                {
                    FileName = GetTitle(retContent);
                }
                CloudParamter pm = new CloudParamter();
                pm.url = currentUrl;
                pm.content = retContent;
                pm.guid = _guid;
                string strJson;
                try
                {
                    strJson = JsonConvert.SerializeObject(pm);
                }
                catch (Exception e)
                {
                    DownloadLog.E("serialize cloud paramter failed");
                    return null;
                }
                CloudReturnData strRet;
                try
                {
                    strRet = CloudApi.CallCloudAPI("video.videoServerApi", false, strJson);
                }
                catch (Exception e)
                {
                    DownloadLog.E("CallCloudAPI failed");
                    return null;
                }

                if (strRet == null)
                {
                    DownloadLog.E("CloudApi.CallCloudAPI( API_VIDEO_ADDRESS failed");
                    return null;
                }
                try
                {
                    returnPs = JsonConvert.DeserializeObject<ReturnParameter>(strRet.data.ToString());
                    foreach (Command cm in returnPs.commands)
                    {
                        retCode = cm.code;
                        if (retCode == 4003) //analy content again
                        {
                            DoCloudRequest(cm.url);
                        }
                        else if (retCode == 4000) //get file url success
                        {
                            code = retCode;
                            retUrls = cm.url;
                        }
                        else if (retCode == 4001) //get container url success
                        {
                            currentUrl = cm.url[0];
                        }
                        else if (retCode == 4002) //get container url failed
                        {
                            code = retCode;
                            List<string> urls = new List<string>();
                            // A failed container lookup returns at most its first URL, or an empty
                            // array when none is listed.
                            if (cm.url.Length > 0)
                            {
                                urls.Add(cm.url[0]);
                            }
                            retUrls = urls.ToArray();

                        }
                    }
                }
                catch (Exception e)
                {
                    DownloadLog.E("JsonConvert.DeserializeObject error: " + e.Message);
                    return null;
                }
            } while (code != 4000 && code != 4002);
            return retUrls;
        }

        public void GetAddressAsync(string origURL)
        {
            DownloadLog.D("Enter GetAddressAsync(" + origURL + ")");
            _url = origURL;
            // Results come back only through EventListener; each call starts a fresh thread and
            // overwrites _url and _mainThread.
            ThreadStart ts = new ThreadStart(CloudResolveThread);
            _mainThread = new Thread(ts);
            _mainThread.Start();
        }

        private void OnResolveError(string err)
        {
            DownloadLog.E("GetAddressFromCloud failed");
            var args = new ResolverArgs();
            args.state = ResolverArgs.ResolvingState.ERROR;
            args.error = err;
            if (EventListener != null)
                EventListener(this, args);
        }

        private void OnResolveFinished()
        {
            DownloadLog.D("Enter OnResolveFinished");
            var args = new ResolverArgs();
            args.state = ResolverArgs.ResolvingState.GET_RESULT;
            args.address = _realUrl;
            if (EventListener != null)
                EventListener(this, args);
        }

        /// <summary>
        /// uses the cloud service
        /// </summary>
        protected void CloudResolveThread()
        {
            string[] urls = GetAddressFromCloud(_url);
            // Only the first address is reported, e.g. {f1,f2} gives f1; a null or empty result
            // counts as a failure.
            _realUrl = (urls != null && urls.Length > 0) ? urls[0] : null;

            if (_realUrl == null)
            {
                // When the subclass returns true it has taken over the failure, and no ERROR event
                // is raised.
                if (PostResolveError(null))
                    return;
                OnResolveError("failed to open the original url");
            }
            else { if (EventListener != null) OnResolveFinished(); }
        }

        /// <summary>
        /// CloudResolveThread passes null here; returning true tells it the subclass has handled
        /// the failure.
        /// </summary>
        protected abstract bool PostResolveError(string err);

        #endregion
    }
}

/*
 * Static helpers that send HTTP requests through HttpWebRequest for the downloader. Most paths
 * create a request, apply the shared headers in FillHttpHeader and the ProxyMgr proxy in AddProxy,
 * then call GetResponse. Failures are logged through DownloadLog and returned as null, false or -1
 * instead of being thrown, apart from the parts of the POST helper that sit outside its try
 * blocks. Wherever a response or stream is returned, closing it becomes the caller's job.
 * GetRemoteFileInfo probes a file's type, length and range support, and CreateStream opens a byte
 * range for a download thread to read.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Specialized;
using DALMEVIA.PCSuit.Downloading;
using DALMEVIA.PCSuit.Network.ConnectionService;
namespace DALMEVIA.PCSuit.Protocols
{
    static class HttpService
    {
        public static string username="";
        public static string password="";
        /// <summary>
        /// Built from the first proxy user and password seen and reused afterwards, so later
        /// changes to the proxy account in ProxyMgr don't reach it.
        /// </summary>
        static NetworkCredential mCredential;
        /// <summary>
        /// Downloads a page as text, decoding with the charset named in Content-Type, e.g.
        /// "text/html; charset=utf-8" gives UTF-8; a missing or unknown charset falls back to
        /// Encoding.Default. Returns null when no response is obtained or any step throws.
        /// </summary>
        public static string GetHttpResponseContent(string url)
        {
            DownloadLog.D("GetHttpResponseContent" + url);
            try
            {
                HttpWebResponse response = GetHttpResponse(url);
                if (response != null)
                {
                    Regex reg = new Regex(@"charset=([\w-\d]+)", RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
                    string type = response.ContentType;
                    Encoding enc = null;
                    Match match = reg.Match(type);
                    if (match.Success)
                    {                        
                        string s = match.Groups[1].Value;
                        try
                        {
                            enc = Encoding.GetEncoding(s);
                        }
                        catch (Exception e)
                        {
                            enc = Encoding.Default;
                        }                        
                    }
                    else
                    {
                        enc = Encoding.Default;
                    }
                    
                    #region
                    string result = null;
                    // Disposing the response stream also releases the response it came from.
                    using (Stream orgstream = response.GetResponseStream())
                    {
                        StreamReader readstreadm = new StreamReader(orgstream,enc);
                        result = readstreadm.ReadToEnd();
                        DownloadLog.D("readstreadm.read to end return :" + result);
                    }
                    #endregion
               
                    return result;
                }
                else
                    return null;
            }
            catch (Exception ex)
            {                
                DownloadLog.E("Error, exception from request.GetResponse(). #2 error:" + ex.Message);
                ex.Message.IndexOf("407");
                return null;
            }
        }


        private static void AddProxy(ref HttpWebRequest request)
        {
            DALMEVIA.PCSuit.Network.ConnectionService.ProxyMgr.ProxyType type = ProxyMgr.GetProxyType();
            if (type != ProxyMgr.ProxyType.NONE)
            {
                ProxyMgr.Proxy proxy = ProxyMgr.GetProxy();

                if (proxy != null)
                {
                    switch (type)
                    {
                        case ProxyMgr.ProxyType.IE_PROXY:
                            if (null != WebRequest.DefaultWebProxy)
                            {
                                DownloadLog.D("default proxy :" + WebRequest.DefaultWebProxy.ToString());
                                request.Proxy = WebRequest.DefaultWebProxy;
                            }
                            break;
                        case ProxyMgr.ProxyType.USER_PROXY:
                            WebProxy wp = new WebProxy();
                            wp.Address = new Uri("http://" + proxy.Ip + ":" + proxy.Port);

                            if (!string.IsNullOrEmpty(proxy.User))
                            {
                                if (mCredential == null)
                                {
                                    mCredential = new NetworkCredential(proxy.User, proxy.Password);
                                }
                                request.UseDefaultCredentials = true;
                                wp.UseDefaultCredentials = true;
                                // This must follow UseDefaultCredentials, whose setter replaces
                                // the proxy's Credentials. In this order the proxy ends up with
                                // the stored user and password; swapping the two lines would leave
                                // the system credentials in place.
                                wp.Credentials = mCredential;
                            }
                            request.Proxy = wp;
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// Initialization the response stream. Response headers already received.
        /// </summary>
        /// <param name="url">remote file path </param>
        /// <returns></returns>
        public static HttpWebResponse GetHttpResponse(string url)
        {           
            DownloadLog.D("Enter GetHttpResponse:" + url);
            HttpWebRequest httpWebRequest;
             try
             {
                 httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                 // AddProxy runs before FillHttpHeader here and after it elsewhere; the two set
                 // different properties, so the order doesn't change the request.
                 AddProxy(ref httpWebRequest);
             }
             catch (System.Exception e)
             {
                 DownloadLog.E("HttpWebRequest.Create(" + url + ") failed " + e.Message);
                 return null;
             }
 
             FillHttpHeader(ref httpWebRequest);
             try
             {
                 return (HttpWebResponse)httpWebRequest.GetResponse();
             }
             catch (System.Exception e)
             {
                 DownloadLog.E("Error, exception from request.GetResponse(). error:" + e.Message);
                 return null;
             }
            
        }

        public static bool IsUrlValid(string url)
        {
            DownloadLog.D("Enter IsUrlValid:" + url);

            HttpWebRequest httpWebRequest;
            try
            {
                httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                FillHttpHeader(ref httpWebRequest);
                AddProxy(ref httpWebRequest);
            }
            catch (System.Exception e)
            {
                DownloadLog.E("HttpWebRequest.Create(" + url + ") failed " + e.Message);
                return false;
            }

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    // Only exactly 200 counts; other success codes such as 206 give false, and
                    // error statuses throw and give false too.
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch (System.Exception e)
            {
                DownloadLog.E("Error, exception from request.GetResponse(). error:" + e.Message);
                return false;
            }
        }

        /// <summary>
        /// get http response from specified range
        /// </summary>
        /// <param name="url">remote file path </param>
        /// <param name="bytesLeft">which byte pos do you want to send request from. if bytesLeft is set as 0, it omits the header of Range</param>
        public static HttpWebResponse GetHttpResponse(string url, int bytesLeft)
        {
            DownloadLog.D("Enter GetHttpResponse:" + url);
            
            HttpWebRequest httpWebRequest;
            try
            {
                httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                FillHttpHeader(ref httpWebRequest);
                AddProxy(ref httpWebRequest);
                if (bytesLeft < 0)
                {
                    // AddRange with a negative int asks for the last N bytes, e.g. -1 becomes
                    // Range: bytes=-1.
                    httpWebRequest.AddRange(bytesLeft);
                }
            }
            catch (System.Exception e)
            {
                DownloadLog.E("HttpWebRequest.Create(" + url + ") failed " + e.Message);
                return null;
            }

            try
            {
                return (HttpWebResponse)httpWebRequest.GetResponse();
            }
            catch (System.Exception e)
            {
                DownloadLog.E("Error, exception from request.GetResponse(). error:" + e.Message);
                return null;
            }
        }

        /// <summary>
        /// Shared request setup: at most 4 redirects, response headers capped at 4 KB (the property
        /// counts kilobytes) and Connection: close. Accept and User-Agent are restricted headers,
        /// so they are set through properties; the rest go through Headers.Add.
        /// </summary>
        private static void FillHttpHeader(ref HttpWebRequest request)
        {
            request.MaximumAutomaticRedirections = 4;
            request.MaximumResponseHeadersLength = 4;
            // Set default time out to 60 Seconds
            request.Timeout = 60000;
            request.KeepAlive = false;
            request.Accept = "text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            request.UserAgent = "Mozilla/5.0 (Windows; U; Windows NT 6.1; zh-CN; rv:1.9.2.4) Gecko/20100611 Firefox/3.6.4";    
            request.Headers.Add("Accept-Language", "zh-cn,zh;q=0.5");
            request.Headers.Add("Accept-Charset","utf-8;q=0.7,*;q=0.7");
            request.Headers.Add("Cache-Control", "max-age=0");
            new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
        }

        

        /// <summary>
        /// Posts nvc as a form body and reads the answer as UTF-8, whatever charset the server
        /// names. No AddProxy call is made here, so the request keeps the framework's default
        /// proxy. A null url or nvc returns null at once.
        /// </summary>
        public static string GetHttpPostResponseContent(string url, NameValueCollection nvc)
        {
            if (url == null || nvc == null)
            {
                return null;
            }
            HttpWebRequest hpwRequest;
            HttpWebResponse response;
            try
            {
                hpwRequest = (HttpWebRequest)WebRequest.Create(url);
            }
            catch (System.Exception e)
            {
                DownloadLog.E("HttpWebRequest.Create(" + url + ") failed " + e.Message);
                return null;
            }
            FillHttpHeader(ref hpwRequest);
            hpwRequest.Method = "POST";
            hpwRequest.ContentType = "application/x-www-form-urlencoded";

            StringBuilder sb = new StringBuilder();
            foreach (string key in nvc.Keys)
            {
                if (sb.Length > 0)
                {
                    sb.Append("&");
                }

                string v = nvc[key];

                // Values are not URL-encoded; ?, & and " become spaces so that no value can start
                // a new pair, e.g. q = "a&b" is sent as q=a b. Keys are copied as they are, and a
                // null value throws from Replace outside any try.
                v = v.Replace('?', ' ');
                v = v.Replace('&', ' ');
                v = v.Replace('"', ' ');
                sb.Append(string.Format("{0}={1}", key, v));
            }

            string postData = sb.ToString();
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(postData);
            // ContentLength must be set before the body is written, and it counts UTF-8 bytes, so
            // "é" counts as 2.
            hpwRequest.ContentLength = bytes.Length;

            // Failures opening or writing the request stream aren't caught here and reach the
            // caller.
            using (Stream para = hpwRequest.GetRequestStream())
            {
                para.Write(bytes, 0, bytes.Length);
            }

            try
            {
                using (response = (HttpWebResponse)hpwRequest.GetResponse())
                {
                    using (Stream datastream = response.GetResponseStream())
                    {
                        StreamReader streamreader = new StreamReader(datastream, Encoding.UTF8);
                        string result = streamreader.ReadToEnd();

                        return result;
                    }
                }
            }
            catch (System.Exception e)
            {
                DownloadLog.E("Error, exception from request.GetResponse(). #1 error:" + e.Message);
                return null;
            }

        }

        /// <summary>
        /// Posts a log's bytes as they are; the HTTP status the server answers, or -1 when no
        /// answer came.
        /// </summary>
        public static int UploadActionLogContent(byte[] content, string url)
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                FillHttpHeader(ref request);
                AddProxy(ref request);
                request.Method = "POST";
                request.ContentType = "application/octet-stream";
                request.ContentLength = content.Length;
                using (Stream body = request.GetRequestStream())
                {
                    body.Write(content, 0, content.Length);
                }
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return (int)response.StatusCode;
                }
            }
            catch (WebException e)
            {
                DownloadLog.E("UploadActionLogContent(" + url + ") failed: " + e.Message);
                // A WebException carrying a response, such as a 500, returns that status; one
                // without a response, such as a timeout or name-resolution failure, returns -1.
                HttpWebResponse response = e.Response as HttpWebResponse;
                return response == null ? -1 : (int)response.StatusCode;
            }
            catch (Exception e)
            {
                DownloadLog.E("UploadActionLogContent(" + url + ") failed: " + e.Message);
                return -1;
            }
        }

        #region Get remote file info and stream

        ///<summary>
        ///<para>
        /// According the url of remote file, this method is to send request and 
        /// return HttpWebResponse for downloading which is to be used to create 
        /// stream in download thread.
        ///
        ///</para>
        ///<param name="url">remote file path </param>
        ///<param name="bytesLeft">byte position you need to send to remote server. if bytesLeft 
        /// eqauls 0, the request doesn't have header - Range. if bytesLeft is a nagative value
        ///then the request has Range value equals (-bytesLeft),It's mainly used to request remote file info. </param>
        ///</summary>
        public static Downloader.RemoteFileInfo GetRemoteFileInfo(string url, int bytesLeft)
        {
            DownloadLog.D("Enter: GetRemoteFileInfo()");

            // Returns null when no response arrives or the reported length is below 1; otherwise
            // the open response stays in the returned object for the download thread to read.
            Downloader.RemoteFileInfo remoteFile = new Downloader.RemoteFileInfo();
            try
            {
                remoteFile.HttpResponse = GetHttpResponse(url, bytesLeft);
            }
            catch (System.Exception e)
            {
                DownloadLog.E(" GetHttpResponse error: " + e.Message);                
                return null;
            }
            if (remoteFile.HttpResponse == null)
            {
                DownloadLog.E("remoteFile.HttpResponse == null ");
                return null;
            }

            remoteFile.MimeType = remoteFile.HttpResponse.ContentType;
            remoteFile.LastModified = remoteFile.HttpResponse.LastModified;
            remoteFile.Length = remoteFile.HttpResponse.ContentLength;
            // Case-insensitive match on the header value; a missing Accept-Ranges header gives
            // false, since a null string compares unequal to "bytes".
            remoteFile.AcceptRanges = string.Compare(remoteFile.HttpResponse.Headers["Accept-Ranges"], "bytes", true) == 0;

            DownloadLog.D("remote file info : mimeType:" + remoteFile.MimeType + " length: " + remoteFile.Length + "acceptRangs:" + remoteFile.AcceptRanges);
            // ContentLength is -1 when the header is absent, so such responses also return null
            // here.
            if (remoteFile.Length < 1)
            {
                DownloadLog.E("Remote file length is less than 1 ");
                return null;
            }
            return remoteFile;
        }

        ///<summary>
        ///<para>
        /// This method is to prepare input stream to read remote file. Between 
        /// start position and end position of remote file.
        ///</para>
        /// <param name="url"> file url to request</param>
        /// <param name="start">start byte position</param>
        /// <param name="end">end byte position</param>
        ///</summary>
        public static Stream CreateStream(string url, long start, long end)
        {
            DownloadLog.D("Enter: CreateStream()");

            // Uses its own 30-second timeout and skips FillHttpHeader, so none of the shared
            // headers are sent.
            HttpWebRequest request = null;
            try
            {
                request = (HttpWebRequest)WebRequest.Create(url);
                request.Timeout = 30000;
                AddProxy(ref request);
            }
            catch (System.Exception e)
            {
                DownloadLog.E("Failed to create stream :" + e.Message);
                return null;
            }
            // A start of 0 sends no Range, whatever end is; an end of 0 requests from start to the
            // end of the file. Otherwise both bounds are inclusive, e.g. 1000 and 1999 fetch 1,000
            // bytes.
            if (start != 0)
            {
                if (end == 0)
                {
                    request.AddRange(start);
                }  else
                {
                    request.AddRange(start, end);
                }
            }
            WebResponse response;
            try
            {
                response = request.GetResponse();

                // The caller owns the returned stream; closing it also releases the response.
                return response.GetResponseStream();
            }
            catch (Exception e)
            {
                DownloadLog.E("getresponse failed, erro: " + e.Message);
                return null;
            }
        }
        #endregion
    }
}

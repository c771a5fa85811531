/*
 * Downloads a URL's bytes on a new thread and hands them to a callback on that thread. GetPath
 * builds such URLs from a path relative to the auth server.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace DALMEVIA.PCSuit.CloudCommunicate {

    public class WebImageDownload {

        public delegate void DoneCallback(byte[] data);

        private DoneCallback callback;
        private String url;

        public WebImageDownload(String url,DoneCallback callback) {
            this.url = url;
            this.callback = callback;
        }

        private void MainThread() {
            byte[] data = GetWebImage(url);
            // If the download throws, the exception ends this thread and the callback is never
            // called.
            callback(data);
        }

        public static void GetImage(String url, DoneCallback callback) {
            WebImageDownload w = new WebImageDownload(url, callback);
            var t = new Thread(w.MainThread);
            t.Start();
        }

        private static byte[] GetWebImage(String Url) {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Url);
            using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse()) {
                using (Stream s = resp.GetResponseStream()) {
                    // ContentLength is -1 when the server sends none, so the body is copied until
                    // the stream ends.
                    if (resp.ContentLength < 0) {
                        MemoryStream ms = new MemoryStream();
                        s.CopyTo(ms);
                        return ms.ToArray();
                    }
                    byte[] data = new byte[resp.ContentLength];
                    int offset = 0;
                    while (offset < data.Length) {
                        int read = s.Read(data, offset, data.Length - offset);
                        // If the stream ends early, the array keeps its declared length, with
                        // zeros after the bytes read.
                        if (read <= 0) break;
                        offset += read;
                    }
                    return data;
                }
            }
        }

        public static String GetPath(String PartUrl) {
            // Drops the auth URL's last path segment together with its slash, then appends PartUrl
            // without its first character; an empty PartUrl throws.
            var url = CloudApi.SERVER_AUTH_API_URL;
            int loc = url.LastIndexOf('/');
            url = url.Substring(0, loc);
            url = url + PartUrl.Substring(1, PartUrl.Length - 1);
            return url;
        }
    }
}

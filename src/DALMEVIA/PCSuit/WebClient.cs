using System;
using System.IO;
using System.Net;
using DALMEVIA.PCSuit.Protocols;

namespace DALMEVIA.PCSuit
{
    internal class UploadEventArgs : EventArgs
    {
    }

    internal class DownloadEventArgs : EventArgs
    {
        public string url;
        public int length;
    }

    /// <summary>
    /// Small downloads (lyrics, pictures) through HttpService, so the proxy setting applies.
    /// DownloadCompleted tells of each download that arrived whole.
    /// </summary>
    internal class WebClient
    {
        internal event WebClientDownloadEvent DownloadCompleted;

        /// <summary>
        /// The body of url, or null when the request fails.
        /// </summary>
        internal byte[] OpenReadByte(string url)
        {
            HttpWebResponse response = HttpService.GetHttpResponse(url);
            if (response == null)
            {
                return null;
            }
            using (response)
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream body = new MemoryStream())
            {
                stream.CopyTo(body);
                byte[] data = body.ToArray();
                if (DownloadCompleted != null)
                {
                    DownloadCompleted(this, new DownloadEventArgs { url = url, length = data.Length });
                }
                return data;
            }
        }

        /// <summary>
        /// Saves the body of url as fileName; nothing is written when the request fails.
        /// </summary>
        internal void DownloadFile(string url, string fileName)
        {
            byte[] data = OpenReadByte(url);
            if (data != null)
            {
                File.WriteAllBytes(fileName, data);
            }
        }
    }
}

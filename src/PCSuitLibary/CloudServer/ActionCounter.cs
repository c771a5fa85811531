/*
 * Reports numbered user actions over HTTP to a statistics endpoint on background workers. Actions
 * in an ignore list, downloaded once from the same server, are skipped. DownloadIgnoreList fills
 * mListIgnore asynchronously, so every Add made before the download completes is reported. Each
 * method catches and discards exceptions, so reporting failures never reach callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CoreUtils.Common;
using System.Net;
using System.ComponentModel;

namespace PCSuitLibary.CloudServer
{
    class ActionCounter
    {
        private static bool mDisable=false;
        private static List<ACT> mListIgnore = new List<ACT>();
        private static BackgroundWorker mWorkerDownload = null;
        private static BackgroundWorker mWorkerPost = null;

        public static void Add(ACT type)
        {
            try 
            {
                if (mDisable)
                {
                    return;
                }
                if (!mListIgnore.Contains(type))
                {
                    string guid = Config.GetGUIDValue();
                    string ver = Config.GetApplicationVersion();
                    string src = Config.GetFirstSource();
                    string markUrl = "http://stats.example/tj/mark.php";
                    // The query carries the GUID, application version, first source and the
                    // action's numeric enum value.
                    string url = string.Format("{0}?guid={1}&ver={2}&src={3}&id={4}", markUrl, guid, ver, src, (int)type);
                    // One worker is reused for every post. If the previous post is still running,
                    // RunWorkerAsync throws and the catch drops this action.
                    if (mWorkerPost == null)
                    {
                        mWorkerPost = new BackgroundWorker();
                        mWorkerPost.DoWork += workerPost_DoWork;
                        mWorkerPost.RunWorkerCompleted += workerPost_RunWorkerCompleted;
                    }
                    mWorkerPost.RunWorkerAsync(url);
                }
            }
            catch (Exception e)
            { }
        }

        

        public static void DownloadIgnoreList()
        {
            try
            {
                if (mDisable)
                {
                    return;
                }
                // The worker is created and started only on the first call, so the list downloads
                // at most once per process.
                if (mWorkerDownload == null)
                {
                    mWorkerDownload = new BackgroundWorker();
                    mWorkerDownload.DoWork += workerDownload_DoWork;
                    mWorkerDownload.RunWorkerCompleted += workerDownload_RunWorkerCompleted;
                    mWorkerDownload.RunWorkerAsync();
                }
            }
            catch (Exception e)
            { }
        }

        private static void workerDownload_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string path = Environment.GetEnvironmentVariable("TEMP");
                if (path != null)
                {
                    string url = "http://stats.example/tj/actionfilter.txt";
                    // Result stays null when TEMP is unset or the download throws, which makes the
                    // completion handler return early.
                    string localFile = path + "actionfilter.txt";
                    System.Net.WebClient wc = new WebClient();
                    wc.DownloadFile(url, localFile);
                    e.Result = localFile;
                }
            }
            catch (Exception ee)
            { }
        }

        private static void workerDownload_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (e.Result == null)
                {
                    return;
                }
                string path = (string)e.Result;
                using (var sourceReader = new System.IO.StreamReader(path, Encoding.ASCII))
                {
                    string lines = sourceReader.ReadToEnd();
                    // The file is a comma-separated list of action numbers, each cast to ACT. A
                    // non-numeric item throws, which keeps earlier items and drops later ones.
                    string[] items = lines.Split(',');
                    foreach(string item in items)
                    {
                        mListIgnore.Add((ACT)int.Parse(item));
                    }
                }
            }
            catch (Exception ee)
            { }
        }

        private static void workerPost_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                string url = (string)e.Argument;
                // The response is disposed at once; only sending the request matters, and its body
                // is not read.
                using (HttpService.GetHttpResponse(url))
                {
                }
            }
            catch (Exception ee)
            { }
        }

        private static void workerPost_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            
        }
    }
}

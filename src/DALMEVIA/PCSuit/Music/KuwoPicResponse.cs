/*
 * Downloads a picture by appending the caller's query text to a fixed service address and saving
 * the response to the given path. A saved file under 1024 bytes is deleted. That case, a missing
 * file and any exception, which is logged, all return null; otherwise the output path is returned.
 */
using System;
using System.IO;
using System.Net;

namespace DALMEVIA.PCSuit.Music
{
    public class KuwoPicResponse
    {
        private const string PREURL = "http://iws.coop.kuwo.cn/mobi.s?f=iws&q=";

        public string GetPicture(string picparams, string outputfile)
        {
            // picparams is appended as is, with no URL encoding.
            string url = PREURL + picparams;

            try
            {
                WebClient webclient = new WebClient();

                webclient.DownloadFile(url, outputfile);

                if (File.Exists(outputfile))
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(outputfile);

                    //if file size is less than 1K, it isn't a normal pic.
                    if (fi.Length < 1024)
                    {
                        fi.Delete();
                        return null;
                    }
                    else
                    {
                        return outputfile;
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogEx.WARN("[Music]", "GetArtistPic Exception" + ex.Message);
                return null;
            }

            return null;
        }
    }
}

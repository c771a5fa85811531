/*
 * Downloads an image from a fixed endpoint plus the caller's query straight into outputfile. Files
 * under 1024 bytes are deleted and null is returned, so only a larger file counts as a picture.
 */
using System;
using System.IO;
using CoreUtils.Common;

namespace PCSuitLibary.MusicUtils
{
    public class KuwoPicResponse
    {
        private const string PREURL = "http://iws.coop.kuwo.cn/mobi.s?f=iws&q=";

        public string GetPicture(string picparams, string outputfile)
        {
            string sUrl = PREURL + picparams;
            try
            {
                DALMEVIA.PCSuit.WebClient http = new DALMEVIA.PCSuit.WebClient();
                http.DownloadFile(sUrl, outputfile);
                
                if (File.Exists(outputfile))
                {
                    FileInfo info = new FileInfo(outputfile);
                    // An 800-byte download is deleted and rejected, while a 1024-byte file is
                    // kept.
                    if (info.Length < 1024)
                    {
                        info.Delete();
                        return null;
                    }
                    return outputfile;
                }
            }
            catch (Exception ex)
            {
                LogEx.WARN("[Music]", "GetArtistPic Exception" + ex.Message);
                return null;
            }
            // Reached when no file exists after the download call.
            return null;
        }
    }
}

/*
 * Downloads lyric data by appending the caller's parameters to a fixed query address, checks a
 * ten-byte text header, and passes the rest to a zlib helper along with the output file; a short
 * reply, wrong header or any exception yields null.
 */
using System;
using System.Text;
using DALMEVIA.PCSuit.Model;
using CoreUtils.Common;

namespace DALMEVIA.PCSuit.Music
{
    public class KuwoLrcResponse
    {
        private const string PREURL = "http://iws.coop.kuwo.cn/mobi.s?f=iws&q=";

        public string GetLyric(string lrcparams,string outputfile)
        {
            string getUrl = PREURL + lrcparams;
            try
            {
                WebClient wClient = new WebClient();
                byte[] lrcBuffer = wClient.OpenReadByte(getUrl);
                string tpInfo = "";
                // Fewer than 14 bytes cannot hold the header plus the payload offset, so null is
                // returned without reading.
                if (lrcBuffer == null || lrcBuffer.Length < 14)
                {
                    return null;
                }
                

                tpInfo = Encoding.Default.GetString(lrcBuffer, 0, 10);
                if (tpInfo == "TP=content")
                {
                    // Payload starts at byte 14; for example, a 100-byte reply hands 86 bytes to
                    // the helper.
                    return ZipandUnZip.UnzipZLib(lrcBuffer, 14, lrcBuffer.Length - 14,outputfile);
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                LogEx.WARN("[Music]","GetLyric Exception" + e.Message);
                return null;
            }
        }
    }
}

/*
 * Fetches a lyric by appending the caller's query to a fixed endpoint and downloading the reply as
 * bytes. If the first 10 bytes read as the tag "TP=content", the data from offset 14 onward is
 * zlib-decompressed into outputfile. The result of that call is returned, and null is returned on
 * short or untagged replies or on any exception.
 */
using System;
using CoreUtils.Common;

namespace PCSuitLibary.MusicUtils
{
    public class KuwoLrcResponse
    {
        private const string PREURL = "http://iws.coop.kuwo.cn/mobi.s?f=iws&q=";

        public string GetLyric(string lrcparams, string outputfile)
        {
            string sUrl = PREURL + lrcparams;

            try
            {
                DALMEVIA.PCSuit.WebClient http = new DALMEVIA.PCSuit.WebClient();
                byte[] content = http.OpenReadByte(sUrl);

                // The header is 14 bytes long; a reply of exactly 14 bytes passes this check with
                // an empty body.
                if (content == null ||
                       content.Length < 14)
                {
                    return null;
                }

                // Encoding.Default is the system ANSI code page; the tag is plain ASCII, so it
                // decodes the same either way.
                String tagName = System.Text.Encoding.Default.GetString(content, 0, 10);
                if (tagName == "TP=content")
                {
                    // Bytes 10 to 13 are skipped; for a 100-byte reply, 86 bytes starting at
                    // offset 14 are decompressed.
                    return ZipandUnZip.UnzipZLib(content, 14, content.Length - 14, outputfile);
                }
                return null;
            }
            catch (Exception ex)
            {
                LogEx.WARN("[Music]", "GetLyric Exception" + ex.Message);
                return null;
            }    
        }
    }
}

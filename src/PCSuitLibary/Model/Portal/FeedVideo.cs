/*
 * Downloads a feed over HTTP, rewrites each line so that it parses as XML, and writes the result
 * to a temp file. GetFeedList then loads that file and turns each "a" element and the node after
 * it into a Feed. NormalizeRss has to run first, because GetFeedList reads only the file.
 * NormalizeString escapes markup characters inside title text and title attributes, which the line
 * rewrite has turned into real brackets.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using CoreUtils.Common;

#endregion

namespace PCSuitLibary.Model.Portal
{
  class FeedVideo
  {
    /// <summary>
    /// Fixed file name under the external temp folder, written by NormalizeRss and read by
    /// GetFeedList; every instance uses the same path.
    /// </summary>
    readonly String tempFeedPath;

    public FeedVideo()
    {
      tempFeedPath = Path.Combine(Config.GetExternalTempPath(), "tempfeed.xml");
    }

    /// <summary>
    /// Any failure returns quietly, leaving the temp file partial or empty; the finally block
    /// closes all streams and the response.
    /// </summary>
    public void NormalizeRss(String uri)
    {
      StreamWriter outputFile = null;
      StreamReader reader = null;
      Stream serverStream = null;
      HttpWebResponse response = null;
      try
      {
        // FileMode.Create truncates the previous feed before the request is made.
        FileStream fileStream = new FileStream(tempFeedPath, FileMode.Create, FileAccess.Write, FileShare.Read);
        outputFile = new StreamWriter(fileStream, Encoding.GetEncoding("utf-8"));
        HttpWebRequest request = (HttpWebRequest) HttpWebRequest.Create(uri);
        // The request times out after 15000 ms, which is 15 seconds.
        request.Timeout = 15000;
        response = (HttpWebResponse) request.GetResponse();
        serverStream = response.GetResponseStream();
        reader = new StreamReader(serverStream, Encoding.UTF8);

        // Works line by line, and WriteLine keeps the line breaks.
        while (!reader.EndOfStream)
        {
          String rawLine = reader.ReadLine();
          // Order matters: CDATA markers and the escaped brackets are unwrapped first so their
          // content becomes real markup, then every remaining ampersand is escaped. Example: "a
          // &lt;b&gt; & c" becomes "a <b> &amp; c".
          String line = rawLine
            .Replace("<![CDATA[", "")
            .Replace("]]>", "")
            .Replace("&lt;", "<")
            .Replace("&gt;", ">")
            .Replace("&", "&amp;");
          // Runs after the global escaping, so brackets placed inside titles by the unwrapping are
          // escaped again here.
          String normalizedLine = NormalizeString(line);
          outputFile.WriteLine(normalizedLine);
        }
      }
      catch
      {
        return;
      }
      finally
      {
        if (outputFile != null)
        {
          outputFile.Close();
        }
        if (reader != null)
        {
          reader.Close();
        }
        if (serverStream != null)
        {
          serverStream.Close();
        }
        if (response != null)
        {
          response.Close();
        }
      }
    }

    /// <summary>
    /// Escapes &lt;, &gt; and " inside title text or a title attribute value. In the first case,
    /// "&lt;title&gt;a&lt;b&lt;/title&gt;" becomes "&lt;title&gt;a&amp;lt;b&lt;/title&gt;". A line
    /// matching neither case comes back unchanged.
    /// </summary>
    public String NormalizeString(string raw)
    {
      int titlepos = raw.IndexOf("<title>");
      // "title" also matches inside "<title>", so this branch is used only when no title tag is
      // found.
      int htmpos = raw.IndexOf("title");

      if (titlepos != -1)
      {
        // If the closing tag is missing or comes first, the method falls through and returns raw
        // unchanged.
        int endpos = raw.IndexOf("</title>");
        if (endpos > titlepos)
        {
          StringBuilder strbuilder = new StringBuilder();
          // 7 is the length of "<title>", so the tag itself is copied as is.
          strbuilder.Append(raw.Substring(0, titlepos + 7));
          char[] src = raw.ToCharArray();
          for (int j = titlepos + 7; j < endpos; j++)
          {
            if ('<' == src[j])
            {
              strbuilder.Append("&lt;");
            }
            else if ('>' == src[j])
            {
              strbuilder.Append("&gt;");
            }
            else if ('"' == src[j])
            {
              strbuilder.Append("&quot;");
            }
            else
            {
              strbuilder.Append(src[j]);
            }
          }
          strbuilder.Append(raw.Substring(endpos));
          return strbuilder.ToString();
        }
      }
      else if (htmpos != -1)
      {
        // 5 is the length of "title"; "target" is then searched for after it.
        htmpos = htmpos + 5;
        int atpos = raw.IndexOf("target", htmpos);
        if (atpos > htmpos)
        {
          StringBuilder strbuilder = new StringBuilder();
          char[] src = raw.ToCharArray();
          // Moves forward to the first quote after "title", which opens the attribute value.
          for (; '"' != src[htmpos]; htmpos++)
          {
          }

          // Moves back from "target" to the quote that closes the value.
          for (; '"' != src[atpos]; atpos--)
          {
          }

          // Keeps the opening quote and escapes only what lies between the quotes, so in
          // title="x"y" target, the inner quote becomes &quot;.
          htmpos++;
          strbuilder.Append(raw.Substring(0, htmpos));
          int j;
          for (j = htmpos; j < atpos; j++)
          {
            if ('<' == src[j])
            {
              strbuilder.Append("&lt;");
            }
            else if ('>' == src[j])
            {
              strbuilder.Append("&gt;");
            }
            else if ('"' == src[j])
            {
              strbuilder.Append("&quot;");
            }
            else
            {
              strbuilder.Append(src[j]);
            }
          }
          // The text from "target" on is handled next, escaping the content of the first <p> up to
          // </p>, or to the line's end when there is no </p>.
          String prevraw = raw.Substring(atpos);
          int ppos = prevraw.IndexOf("<p>");
          int epos = prevraw.IndexOf("</p>");

          // With no "<p>", ppos is -1, so ppos + 3 is 2: two characters are copied as is and
          // escaping starts at index 2.
          strbuilder.Append(prevraw.Substring(0, ppos + 3));
          char[] prevsrc = prevraw.ToCharArray();
          if (epos == -1)
          {
            for (j = ppos + 3; j < prevraw.Length; j++)
            {
              if ('<' == prevsrc[j])
              {
                strbuilder.Append("&lt;");
              }
              else if ('>' == prevsrc[j])
              {
                strbuilder.Append("&gt;");
              }
              else if ('"' == prevsrc[j])
              {
                strbuilder.Append("&quot;");
              }
              else
              {
                strbuilder.Append(prevsrc[j]);
              }
            }
          }
          else
          {
            for (j = ppos + 3; j < epos; j++)
            {
              if ('<' == prevsrc[j])
              {
                strbuilder.Append("&lt;");
              }
              else if ('>' == prevsrc[j])
              {
                strbuilder.Append("&gt;");
              }
              else if ('"' == prevsrc[j])
              {
                strbuilder.Append("&quot;");
              }
              else
              {
                strbuilder.Append(prevsrc[j]);
              }
            }
            strbuilder.Append(prevraw.Substring(epos));
          }

          return strbuilder.ToString();
        }
      }
      return raw;
    }

    /// <summary>
    /// Returns null when the temp file cannot be loaded; otherwise returns one Feed per "a"
    /// element, taking its href and title attributes.
    /// </summary>
    public FeedList GetFeedList()
    {
      List<Feed> objects = new List<Feed>();

      XmlDocument doc = new XmlDocument();
      // A null resolver stops external resources from being fetched while loading.
      doc.XmlResolver = null;
      try
      {
        doc.Load(tempFeedPath);
      }
      catch
      {
        return null;
      }

      XmlNodeReader reader = new XmlNodeReader(doc);
      while (reader.Read())
      {
        if (reader.NodeType == XmlNodeType.Element && reader.Name == "a")
        {
          String href = reader.GetAttribute("href");
          String title = reader.GetAttribute("title");
          // Steps to the node right after the "a" start tag and reads its src;
          // XmlNodeReader.GetAttribute gives null when that node is not an element.
          reader.Read();
          String src = reader.GetAttribute("src");
          objects.Add(new Feed
                        {
                          _id = null,
                          url = href,
                          title = title,
                          img = src
                        });
        }
      }
      // forceRefresh is always true, and the feeds go into youkus.
      FeedList list = new FeedList
                        {
                          forceRefresh = true,
                          youkus = objects
                        };
      return list;
    }
  }
}

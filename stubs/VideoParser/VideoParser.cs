// Stand-in for the video parser module the maker serves (assembly VideoParser, type
// Video.VideoParser), which ModuleLoader loads into its own AppDomain and VideoModuleLoader also
// builds in. It parses the page it is given:
//   - links and sources to media files (.flv, .mp4, .f4v, .3gp) make one CODE_DOWNLOAD_ALL;
//   - links marked class="either" make CODE_DOWNLOAD_EITHER, one per link;
//   - iframes and links marked class="player" (a player page) make CODE_DOWNLOAD_BACK;
//   - links marked rel="report" make CODE_DOWNLOAD_NO_REPLY;
//   - a <meta name="video_id" content="..."> makes CODE_GET_VIDEOINFO with the page address, the
//     page, the id and the title.
// ParseInfo reads the title and the meta tags named "video_*".
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Video.VideoDownloadPathParser;
using Video.VideoParserTemplate;

namespace Video
{
    public class VideoParser : MarshalByRefObject, IVideoDownloadPathParser, IVideoInfoParser
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly Regex Tag = new Regex(@"<(a|source|video|embed|iframe|link)\b([^>]*)>", Options);
        private static readonly Regex Attribute = new Regex(@"(\w+)\s*=\s*[""']([^""']*)[""']", Options);
        private static readonly Regex Media = new Regex(@"\.(flv|mp4|f4v|3gp)(\?|$)", Options);
        private static readonly Regex Meta = new Regex(@"<meta\s+name=[""'](video_\w+)[""']\s+content=[""']([^""']*)[""']", Options);
        private static readonly Regex Title = new Regex(@"<title>(.*?)</title>", Options);

        public List<DownloadCommand> ParsePath(string url, string content)
        {
            List<DownloadCommand> commands = new List<DownloadCommand>();
            List<string> media = new List<string>();
            Uri page = new Uri(url);
            foreach (Match tag in Tag.Matches(content ?? ""))
            {
                Dictionary<string, string> attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (Match a in Attribute.Matches(tag.Groups[2].Value))
                    attributes[a.Groups[1].Value] = a.Groups[2].Value;
                string target;
                if (!attributes.TryGetValue("href", out target) && !attributes.TryGetValue("src", out target))
                    continue;
                target = new Uri(page, target).ToString();
                string cls, rel;
                attributes.TryGetValue("class", out cls);
                attributes.TryGetValue("rel", out rel);
                if (rel == "report")
                    commands.Add(new DownloadCommand(DownloadCommandCode.CODE_DOWNLOAD_NO_REPLY, new[] { target }));
                else if (cls == "either")
                    commands.Add(new DownloadCommand(DownloadCommandCode.CODE_DOWNLOAD_EITHER, new[] { target }));
                else if (tag.Groups[1].Value.ToLowerInvariant() == "iframe" || cls == "player")
                    commands.Add(new DownloadCommand(DownloadCommandCode.CODE_DOWNLOAD_BACK, new[] { target }));
                else if (Media.IsMatch(target) && !media.Contains(target))
                    media.Add(target);
            }
            if (media.Count > 0)
                commands.Insert(0, new DownloadCommand(DownloadCommandCode.CODE_DOWNLOAD_ALL, media.ToArray()));
            foreach (Match m in Meta.Matches(content ?? ""))
            {
                if (m.Groups[1].Value == "video_id")
                    commands.Add(new DownloadCommand(DownloadCommandCode.CODE_GET_VIDEOINFO, new[] { url, content, m.Groups[2].Value, PageTitle(content) }));
            }
            return commands;
        }

        public List<InfoPair> ParseInfo(string url, string page)
        {
            List<InfoPair> info = new List<InfoPair>();
            info.Add(new InfoPair("title", new List<string> { Title.ToString() }, new List<string> { PageTitle(page) }));
            foreach (Match m in Meta.Matches(page ?? ""))
                info.Add(new InfoPair(m.Groups[1].Value.Substring(6), new List<string> { Meta.ToString() }, new List<string> { m.Groups[2].Value }));
            return info;
        }

        private static string PageTitle(string page)
        {
            Match m = Title.Match(page ?? "");
            return m.Success ? m.Groups[1].Value.Trim() : "";
        }
    }
}

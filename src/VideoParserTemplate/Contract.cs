using System;
using System.Collections.Generic;
using Video.VideoDownloadPathParser;
using Video.VideoParserTemplate;

namespace Video
{
    /// <summary>
    /// Reads a video page's details (title, length, ...) as name and value pairs.
    /// </summary>
    public interface IVideoInfoParser
    {
        List<InfoPair> ParseInfo(string url, string page);
    }
}

namespace Video.VideoDownloadPathParser
{
    /// <summary>
    /// What to do with the addresses of a command: ALL, all of them are parts of one video;
    /// EITHER, each is a video of its own (the first is kept); BACK, fetch each page and parse it
    /// again; NO_REPLY, post each page to the cloud; GET_VIDEOINFO, read the video's details
    /// (page address, page, and two ids) once the result is out.
    /// </summary>
    public enum DownloadCommandCode
    {
        CODE_DOWNLOAD_ALL,
        CODE_DOWNLOAD_BACK,
        CODE_DOWNLOAD_EITHER,
        CODE_DOWNLOAD_NO_REPLY,
        CODE_GET_VIDEOINFO,
    }

    [Serializable]
    public class DownloadCommand
    {
        public DownloadCommandCode code;
        public string[] Url;
        public string Title;

        public DownloadCommand(DownloadCommandCode code, string[] urls)
        {
            this.code = code;
            this.Url = urls;
        }
    }

    /// <summary>
    /// Turns a page into download commands.
    /// </summary>
    public interface IVideoDownloadPathParser
    {
        List<DownloadCommand> ParsePath(string url, string content);
    }
}

namespace Video.VideoParserTemplate
{
    /// <summary>
    /// One detail of a video: its name, the patterns it was read with, and the values found.
    /// </summary>
    [Serializable]
    public class InfoPair
    {
        public InfoPair(string name, List<string> patterns, List<string> result)
        {
            Name = name;
            Patterns = patterns;
            Result = result;
        }

        public string Name { get; private set; }
        public List<string> Patterns { get; private set; }
        public List<string> Result { get; private set; }
    }
}

/*
 * Tests video address resolution, FLV joining and conversion, parser module loading and the zip
 * helpers against a real ffmpeg and the HTTP stub. Before any test runs, the static constructor
 * links the installed ffmpeg into the startup folder and puts that folder first on PATH. MakeFlv
 * then uses the same ffmpeg to generate short test clips. The resolver test serves a page, an
 * embedded player and a report page, then waits for the resolver's event. It also waits for the
 * cloud calls the stub records in cloud.log. Several tests wait on progress events with
 * TestPaths.WaitFor, because progress is checked after the call returns.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DALMEVIA.PCSuit;
using DALMEVIA.PCSuit.AddressResolver;
using DALMEVIA.PCSuit.Downloading.FlvCore;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json.Linq;
using Video.VideoDownloadPathParser;
using VideoDownloader.Downloader.AddressResolver;
using Xunit;

namespace PCSuit.Tests
{
    public class VideoTests
    {
        /// <summary>
        /// ffmpeg.exe where the library runs it: beside the executable (FlvManager) and on the
        /// search path (VideoDetailRetrieve), a link to the installed ffmpeg.
        /// </summary>
        static VideoTests()
        {
            string link = Path.Combine(Application.StartupPath, "ffmpeg.exe");
            // The link is only created when absent, so later runs reuse it.
            if (!File.Exists(link))
                Process.Start("ln", "-sf /usr/bin/ffmpeg \"" + link + "\"").WaitForExit();
            // The ':' separator matches the Unix-style ln call above.
            Environment.SetEnvironmentVariable("PATH", Application.StartupPath + ":" + Environment.GetEnvironmentVariable("PATH"));
        }

        private static string MakeFlv(string dir, string name, int seconds)
        {
            string file = Path.Combine(dir, name);
            // Draws ffmpeg's lavfi test pattern at 160x120 and 10 frames a second into the flv1
            // codec. WaitForExit makes the file complete before the path is returned.
            Process.Start("ffmpeg", "-v error -y -f lavfi -i testsrc=duration=" + seconds + ":size=160x120:rate=10 -c:v flv1 \"" + file + "\"").WaitForExit();
            return file;
        }

        [Fact]
        public void PageResolvesToItsMediaAndTheInfoGoesToTheCloud()
        {
            using (HttpStub http = new HttpStub())
            {
                // The page links two FLV parts and embeds a player page. Relative hrefs are
                // expected back as absolute urls on the page's host.
                string page = http.Serve("video.example", "watch.html", Encoding.UTF8.GetBytes(
                    "<html><head><title>Clip</title><meta name=\"video_id\" content=\"v42\"></head><body>" +
                    "<a href=\"/media/a.flv\">1</a><a href=\"/media/b.flv\">2</a>" +
                    "<iframe src=\"/player.html\"></iframe></body></html>"));
                http.Serve("video.example", "player.html", Encoding.UTF8.GetBytes(
                    "<a class=\"either\" href=\"/media/c.mp4\">c</a><a rel=\"report\" href=\"/report.html\">r</a>"));
                http.Serve("video.example", "report.html", Encoding.UTF8.GetBytes("report page"));
                // The resolver is a shared instance, so the handler is removed in finally and does
                // not fire in later tests.
                CloudAddressResolver resolver = CloudAddressResolver.GetInstance();
                resolver.GUID = "guid-1";
                ResolveResultArgs result = null;
                EventHandler<ResolveResultArgs> handler = (s, e) => result = e;
                resolver.EventHandler += handler;
                try
                {
                    // GetFlvAddress returns a sid and reports through the event, which is awaited.
                    // The result must carry the same sid.
                    int sid = resolver.GetFlvAddress(page);
                    TestPaths.WaitFor(() => result != null);
                    Assert.Equal(sid, result.sid);
                }
                finally
                {
                    resolver.EventHandler -= handler;
                }

                Assert.Equal(ResolveResultArgs.ResolveState.RESOLVED, result.state);
                // The page's two FLV links become the first video's parts in order, and the
                // player's mp4 becomes the second video.
                Assert.Equal(new[] { "http://video.example/media/a.flv", "http://video.example/media/b.flv" }, result.videoList[0].videoParts);
                Assert.Equal(new[] { "http://video.example/media/c.mp4" }, result.videoList[1].videoParts);
                string cloudLog = Path.Combine(http.Root, "cloud.log");
                // The cloud calls are awaited separately from the event, until the line naming
                // VideoInfoList appears.
                TestPaths.WaitFor(() => File.Exists(cloudLog) && File.ReadAllText(cloudLog).Contains("VideoInfoList"));
                List<JObject> calls = File.ReadAllLines(cloudLog).Select(JObject.Parse).ToList();
                Assert.All(calls, c => Assert.Equal("video.videoServerApi", (string)c["api"]));
                // The first call posts the report page's url and body. The second carries the guid
                // and the page details as --next-info--name=…result=… pairs: the title Clip, and
                // ori_id1 taken from the video_id meta, v42.
                JToken posted = calls[0]["param"];
                Assert.Equal("http://video.example/report.html", (string)posted["url"]);
                Assert.Equal("report page", (string)posted["content"]);
                JToken info = calls[1]["param"];
                Assert.Equal("guid-1", (string)info["guid"]);
                Assert.Contains("--next-info--name=titleresult=Clip", (string)info["content"]);
                Assert.Contains("--next-info--name=ori_id1result=v42", (string)info["content"]);
            }
        }

        [Fact]
        public void TwoFlvSegmentsJoinIntoOneWithTheSummedDuration()
        {
            string dir = TestPaths.NewDir("flv");
            string a = MakeFlv(dir, "a.flv", 1);
            string b = MakeFlv(dir, "b.flv", 2);
            string joined = Path.Combine(dir, "joined.flv");
            FlvManager manager = new FlvManager();
            int progress = 0;
            // Keeps the largest progress seen, and the test waits for it to reach 100 after
            // CombineFlv returns.
            manager.CombineProgressEventHandler += (s, e) => progress = Math.Max(progress, e.progress);

            Assert.True(manager.CombineFlv(new[] { a, b }, joined));

            // A successful join deletes the source segments.
            Assert.False(File.Exists(a) || File.Exists(b));
            // Durations are in milliseconds: 1 s plus 2 s gives 3000, compared at zero decimal
            // places.
            Assert.Equal(3000, double.Parse(VideoDetailRetrieve.RetrieveDuration(joined)), 0);
            TestPaths.WaitFor(() => progress >= 100);
            // A missing segment makes CombineFlv throw exactly Exception rather than return false.
            Assert.Throws<Exception>(() => manager.CombineFlv(new[] { joined, Path.Combine(dir, "none.flv") }, a));
        }

        [Fact]
        public void ConversionToMp4GivesAClipFfmpegReadsWithItsDetails()
        {
            string dir = TestPaths.NewDir("convert");
            string source = MakeFlv(dir, "clip.flv", 1);
            string mp4 = Path.Combine(dir, "clip.mp4");
            FlvManager manager = new FlvManager();
            int progress = 0;
            manager.ConvertProgressEventHandler += (s, e) => progress = e.progress;

            // MP4 conversion succeeds, while the MP3 format is refused with false.
            Assert.True(manager.Convert(source, mp4, FlvManager.VideoFormat.MP4));
            Assert.False(manager.Convert(source, Path.Combine(dir, "clip.mp3"), FlvManager.VideoFormat.MP3));

            TestPaths.WaitFor(() => progress == 100);
            string thumbnail = Path.Combine(dir, "thumb.jpg");
            string resolution = null, duration = null;
            VideoDetailRetrieve.Retrieve(mp4, thumbnail, ref resolution, ref duration);
            // The 160x120 source reads back as 320x240 after conversion, and its duration as 1000
            // ms.
            Assert.Equal("320x240", resolution);
            Assert.Equal("1000", duration);
            Assert.True(new FileInfo(thumbnail).Length > 0);
            // ffmpeg describes the JPEG picture as "yuvj420p(pc, bt470bg/unknown/unknown)".
            VideoDetailRetrieve.Retrieve(thumbnail, Path.Combine(dir, "thumb2.jpg"), ref resolution, ref duration);
            Assert.Equal("320x240", resolution);

            // ffmpeg gives a PNG picture no duration ("N/A").
            string picture = Path.Combine(dir, "thumb.png");
            Process.Start("ffmpeg", "-v error -y -f lavfi -i testsrc=size=16x16 -frames:v 1 \"" + picture + "\"").WaitForExit();
            VideoDetailRetrieve.Retrieve(picture, Path.Combine(dir, "thumb2.jpg"), ref resolution, ref duration);
            // A source without a duration sets the ref duration to null, and RetrieveDuration also
            // returns null.
            Assert.Null(duration);
            Assert.Null(VideoDetailRetrieve.RetrieveDuration(picture));

            // Relative paths name the same files for the encoder as for the check.
            string current = Environment.CurrentDirectory;
            // Switches the working directory to dir's parent so the relative paths resolve there.
            // The finally block restores it because it is process-wide.
            Environment.CurrentDirectory = Path.GetDirectoryName(dir);
            try
            {
                Assert.True(manager.Convert(Path.Combine(Path.GetFileName(dir), "clip.flv"), Path.Combine(Path.GetFileName(dir), "relative.mp4"), FlvManager.VideoFormat.MP4));
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }
            // The output appears under dir, showing the encoder used the same working directory.
            Assert.True(File.Exists(Path.Combine(dir, "relative.mp4")));
        }

        [Fact]
        public void ParserModuleLoadsFromADownloadedZip()
        {
            using (HttpStub http = new HttpStub())
            {
                // The zip holds both parser assemblies, read from the tests' folder.
                MemoryStream zip = new MemoryStream();
                using (ZipOutputStream output = new ZipOutputStream(zip))
                {
                    foreach (string dll in new[] { "VideoParser.dll", "VideoParserTemplate.dll" })
                    {
                        output.PutNextEntry(new ZipEntry(dll));
                        byte[] bytes = File.ReadAllBytes(Path.Combine(TestPaths.Base, dll));
                        output.Write(bytes, 0, bytes.Length);
                    }
                }
                string url = http.Serve("modules.example", "parser.zip", zip.ToArray());
                // A random revision gives each run its own download path from
                // GetAssemblyDownloadPath.
                Version version = new Version(9, 0, 0, new Random().Next(100000));
                try
                {
                    // Loading fetches the zip through the stub proxy, extracts it under the
                    // versioned path and sets VideoPathParser1. Given a page with one mp4 link,
                    // that parser returns a download-all command first.
                    Assert.True(VideoModuleLoader.LoadRemoteParser(url, version));
                    List<DownloadCommand> commands = VideoModuleLoader.VideoPathParser1.ParsePath("http://video.example/p", "<a href=\"x.mp4\">");
                    Assert.Equal(DownloadCommandCode.CODE_DOWNLOAD_ALL, commands[0].code);
                    Assert.True(File.Exists(Path.Combine(Config.GetAssemblyDownloadPath("VideoParser", version), "VideoParser.dll")));
                    Assert.Contains(http.Requests(), r => r.Contains("parser.zip"));
                }
                finally
                {
                    // The loaded parsers are static, so they are cleared to keep later tests from
                    // using this module.
                    VideoModuleLoader.VideoPathParser1 = null;
                    VideoModuleLoader.VideoInfoParser1 = null;
                }
            }
        }

        [Fact]
        public void UnZipFileRefusesAnEntryOutsideItsFolder()
        {
            string dir = TestPaths.NewDir("unzip");
            string zipFile = Path.Combine(dir, "a.zip");
            using (ZipOutputStream output = new ZipOutputStream(File.Create(zipFile)))
            {
                output.PutNextEntry(new ZipEntry("inside.txt"));
                output.WriteByte(65);
                // This entry's path climbs out of the target folder.
                output.PutNextEntry(new ZipEntry("../outside.txt"));
                output.WriteByte(66);
            }
            string target = Path.Combine(dir, "out");
            string err;

            // Extracting the named inside entry succeeds. Extracting all entries (a null name)
            // fails, and nothing is written outside the target.
            Assert.True(ZipandUnZip.UnZipFile(zipFile, "inside.txt", target, out err));
            Assert.Equal("A", File.ReadAllText(Path.Combine(target, "inside.txt")));
            Assert.False(ZipandUnZip.UnZipFile(zipFile, null, target, out err));
            Assert.False(File.Exists(Path.Combine(dir, "outside.txt")));
        }

        [Fact]
        public void UnzipZLibInflatesAZlibBlock()
        {
            byte[] text = Encoding.UTF8.GetBytes("lyrics line one\nline two");
            MemoryStream packed = new MemoryStream();
            using (var deflater = new ICSharpCode.SharpZipLib.Zip.Compression.Streams.DeflaterOutputStream(packed))
                deflater.Write(text, 0, text.Length);
            // Two bytes precede the zlib data. Offset 2 and length block.Length - 2 skip them, and
            // UnzipZLib returns the path it wrote.
            byte[] block = new byte[] { 1, 2 }.Concat(packed.ToArray()).ToArray();
            string file = Path.Combine(TestPaths.NewDir("zlib"), "out.lrc");

            Assert.Equal(file, ZipandUnZip.UnzipZLib(block, 2, block.Length - 2, file));
            Assert.Equal(text, File.ReadAllBytes(file));

            // CompressData and DecompressData must round-trip the string unchanged.
            byte[] gzip = ZipandUnZip.CompressData("lyrics line one\nline two");
            Assert.Equal("lyrics line one\nline two", ZipandUnZip.DecompressData(gzip, 0, gzip.Length));
        }
    }
}

/*
 * Checks lyric and picture downloads answered by an HttpStub through kuwo.json. Also checks
 * playlist import from the Kuwo and TTPlayer players, which are found through registry keys. Each
 * import test builds a player home in a temp folder, writes its playlist files and a registry
 * value pointing there, runs Import, and removes the key in a finally block. Writing under
 * HKEY_LOCAL_MACHINE needs administrator rights.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using PCSuitLibary.MusicUtils;
using Xunit;

namespace PCSuit.Tests
{
    public class MusicTests
    {
        /// <summary>
        /// The keys match the request text before KuwoEncode.RequestEncode, and the values are the
        /// replies.
        /// </summary>
        private static void Answers(HttpStub http, string json)
        {
            File.WriteAllText(Path.Combine(http.Root, "kuwo.json"), json);
        }

        [Fact]
        public void LyricIsFetchedAndWrittenOutAsText()
        {
            using (HttpStub http = new HttpStub())
            {
                Answers(http, "{\"type=lyric&song=Moon\": {\"lyric\": \"[00:01]月亮\\n[00:05]line two\"}}");
                string file = Path.Combine(TestPaths.NewDir("lrc"), "moon.lrc");

                // On success GetLyric returns the target path and writes the lyric as UTF-8 with
                // its line break kept; a request with no answer returns null.
                Assert.Equal(file, new KuwoLrcResponse().GetLyric(KuwoEncode.RequestEncode("type=lyric&song=Moon"), file));
                Assert.Equal("[00:01]月亮\n[00:05]line two", File.ReadAllText(file, Encoding.UTF8));
                Assert.Null(new KuwoLrcResponse().GetLyric(KuwoEncode.RequestEncode("type=lyric&song=None"), file + ".none"));
            }
        }

        [Fact]
        public void PictureIsKeptOnlyFromOneKilobyte()
        {
            using (HttpStub http = new HttpStub())
            {
                // 2048 and 1000 zero bytes bracket the one-kilobyte limit: the larger picture is
                // saved at full length, while the smaller one returns null and leaves no file.
                Answers(http, "{\"big\": {\"picture\": \"" + Convert.ToBase64String(new byte[2048]) + "\"}," +
                              " \"small\": {\"picture\": \"" + Convert.ToBase64String(new byte[1000]) + "\"}}");
                string dir = TestPaths.NewDir("pic");

                Assert.Equal(Path.Combine(dir, "big.jpg"), new KuwoPicResponse().GetPicture(KuwoEncode.RequestEncode("big"), Path.Combine(dir, "big.jpg")));
                Assert.Equal(2048, new FileInfo(Path.Combine(dir, "big.jpg")).Length);
                Assert.Null(new KuwoPicResponse().GetPicture(KuwoEncode.RequestEncode("small"), Path.Combine(dir, "small.jpg")));
                Assert.False(File.Exists(Path.Combine(dir, "small.jpg")));
            }
        }

        [Fact]
        public void KuwoPlaylistsGiveTheirLocalSongs()
        {
            string home = TestPaths.NewDir("kuwo");
            string song = Path.Combine(home, "song.mp3");
            File.WriteAllBytes(song, new byte[300]);
            Directory.CreateDirectory(Path.Combine(home, "playlist"));
            // all.pls names two playlists. fav holds a local song and a network one, and more
            // holds a local entry whose file does not exist.
            File.WriteAllText(Path.Combine(home, "playlist", "all.pls"), "<Playlists><Playlist name=\"fav\"/><Playlist name=\"more\"/></Playlists>");
            File.WriteAllText(Path.Combine(home, "playlist", "fav.pl"),
                "<SONGS><SONG playsource=\"本地\" name=\"Song\" author=\"Singer\" album=\"Album\" path=\"" + song + "\" MediaTime=\"215\"/>" +
                "<SONG playsource=\"网络\" name=\"Online\" author=\"x\" album=\"y\" path=\"http://music.example/a.mp3\" MediaTime=\"1\"/></SONGS>");
            File.WriteAllText(Path.Combine(home, "playlist", "more.pl"),
                "<SONGS><SONG playsource=\"本地\" name=\"Gone\" author=\"x\" album=\"y\" path=\"" + song + ".gone\" MediaTime=\"1\"/></SONGS>");
            // Import finds the player's home through KWMUSIC_HOME.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey("SOFTWARE\\KWMUSIC"))
                key.SetValue("KWMUSIC_HOME", home);
            try
            {
                // Only the existing local song survives; its size 300 comes from the file on disk
                // and its duration 215 from MediaTime.
                MusicFileItemInfo item = new PlaylistImportKuwo().Import().Single();
                Assert.Equal(new object[] { "Song", "Singer", "Album", song, 215L, 300L },
                             new object[] { item.title, item.artist, item.album, item.url, item.duration, item.filesize });
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE\\KWMUSIC");
            }
            // With the key removed, Import returns null, not an empty list.
            Assert.Null(new PlaylistImportKuwo().Import());
        }

        /// <summary>
        /// Writes a one-entry TTBL playlist: the ASCII tag, fixed header fields, three
        /// length-prefixed zero blocks, then the song path and title as UTF-16 strings prefixed by
        /// their byte length, and 215 as the duration. BinaryWriter writes every number
        /// little-endian.
        /// </summary>
        private static void WriteTtbl(string file, string song, string title)
        {
            using (BinaryWriter w = new BinaryWriter(File.Create(file)))
            {
                w.Write(Encoding.ASCII.GetBytes("TTBL"));
                w.Write(1);
                w.Write(0L);
                w.Write(8); w.Write(new byte[8]);
                w.Write(14); w.Write(new byte[14]);
                w.Write(4); w.Write(new byte[4]);
                byte[] url = Encoding.Unicode.GetBytes(song);
                w.Write(url.Length); w.Write(url);
                w.Write((ushort)70);
                byte[] name = Encoding.Unicode.GetBytes(title);
                w.Write(name.Length); w.Write(name);
                w.Write(215u);
                w.Write(2);
            }
        }

        [Fact]
        public void TTPlaylistGivesItsSongsOnceThePlayerIsInstalled()
        {
            const string appPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\TTPlayer.exe";
            // Deleted without throwing if absent, so Import first sees no player and returns null.
            Registry.LocalMachine.DeleteSubKeyTree(appPath, false);
            Assert.Null(new PlaylistImportTT().Import());

            string home = TestPaths.NewDir("tt");
            string song = Path.Combine(home, "song.mp3");
            File.WriteAllBytes(song, new byte[100]);
            Directory.CreateDirectory(Path.Combine(home, "PlayList"));
            WriteTtbl(Path.Combine(home, "PlayList", "default.ttbl"), song, "Song");
            // A file that is not .ttbl sits beside the list, and Single shows it is skipped.
            File.WriteAllText(Path.Combine(home, "PlayList", "notes.txt"), "not a list");
            // The App Paths default value is the player's executable, which need not exist; the
            // PlayList folder beside it is read.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(appPath))
                key.SetValue("", Path.Combine(home, "TTPlayer.exe"));
            try
            {
                MusicFileItemInfo item = new PlaylistImportTT().Import().Single();
                // Size 100 is read from the song file, and duration 215 from the record.
                Assert.Equal(new object[] { "Song", song, 100L, 215L }, new object[] { item.title, item.url, item.filesize, item.duration });
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(appPath);
            }
        }
    }
}

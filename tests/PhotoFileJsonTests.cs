/*
 * Checks the photo list, file transfer and JSON commands against the shared PhoneStubs emulator,
 * and against a plain folder used as a storage card. Picture writes small solid-colour JPEGs, and
 * ConnectPhone makes the emulator current. QueryUntilFinished and Wait turn the
 * ImageListHandleAdapter events into blocking calls with timeouts. Phone tests call ConnectPhone
 * before querying, while the card test sets CurrentStorageDevice and clears the Android device
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using DALMEVIA.PCSuit;
using PCSuitLibary.Adapter.SystemInfo;
using PCSuitLibary.Cache;
using PCSuitLibary.DataStruct;
using Xunit;

namespace PCSuit.Tests
{
    [Collection("phone")]
    public class PhotoFileJsonTests
    {
        private readonly PhoneStubs mPhone;

        public PhotoFileJsonTests(PhoneStubs phone)
        {
            mPhone = phone;
        }

        /// <summary>
        /// Writes a 40 by 30 JPEG filled with one colour, creating its folder first.
        /// </summary>
        internal static void Picture(string path, Color color)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Bitmap bitmap = new Bitmap(40, 30))
            {
                using (Graphics g = Graphics.FromImage(bitmap))
                    g.Clear(color);
                bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
        }

        /// <summary>
        /// The emulator as the current device and its system info read, which makes the status ONLINE.
        /// </summary>
        internal static void ConnectPhone()
        {
            DeviceManagerEx devices = DeviceManagerEx.GetInstance();
            // The storage device is cleared so the Android device is the one queried.
            devices.CurrentStorageDevice = null;
            devices.CurrentAndroidDevice = devices.GetAndroidDevices(true).Single();
            ManualResetEvent done = new ManualResetEvent(false);
            SystemInfoAdapter.GetInstance().GetSystemInfo(info => done.Set());
            Assert.True(done.WaitOne(10000));
        }

        /// <summary>
        /// Subscribes before starting the query so no event is missed, and skips partial events. It
        /// returns the first event whose thumbnailStatus is Finished, waiting up to 20 seconds.
        /// </summary>
        private static PhoneImageQueryEventArgs QueryUntilFinished()
        {
            PhoneImageQueryEventArgs last = null;
            ManualResetEvent finished = new ManualResetEvent(false);
            EventHandler<PhoneImageQueryEventArgs> handler = (s, e) =>
            {
                if (e.thumbnailStatus == ImageThumbnailStatus.Finished)
                {
                    last = e;
                    finished.Set();
                }
            };
            ImageListHandleAdapter.GetInstance().QueryDataCompleted += handler;
            ImageListHandleAdapter.GetInstance().QueryImageList(true);
            Assert.True(finished.WaitOne(20000), "no finished list");
            ImageListHandleAdapter.GetInstance().QueryDataCompleted -= handler;
            return last;
        }

        /// <summary>
        /// The caller hooks the handler onto the event it expects, and run then starts the
        /// operation; the first event raised is returned, within 10 seconds.
        /// </summary>
        private static PhoneImageStatusEventArgs Wait(Action<EventHandler<PhoneImageStatusEventArgs>> subscribe, Action run)
        {
            PhoneImageStatusEventArgs result = null;
            ManualResetEvent done = new ManualResetEvent(false);
            subscribe((s, e) => { result = e; done.Set(); });
            run();
            Assert.True(done.WaitOne(10000));
            return result;
        }

        [Fact]
        public void PhotosComeWithThumbnailsAndCanBeEditedDeletedAndSetAsWallpaper()
        {
            // a and b sit under DCIM/Camera, c under Pictures, and d under other, which the list
            // leaves out.
            Picture(mPhone.PhonePath("/sdcard/DCIM/Camera/a.jpg"), Color.Red);
            Picture(mPhone.PhonePath("/sdcard/DCIM/Camera/b.jpg"), Color.Green);
            Picture(mPhone.PhonePath("/sdcard/Pictures/c.jpg"), Color.Blue);
            Picture(mPhone.PhonePath("/sdcard/other/d.jpg"), Color.Black);
            // The stored media table and the thumbnail cache are removed so this run builds both
            // anew.
            File.Delete(Path.Combine(mPhone.Adb.PhoneDir, "tables", "content_media_external_images_media.json"));
            CacheThumbnailSyn.GetInstance().Clear();
            ConnectPhone();

            // c and b, asked first, have thumbnails already: a still gets its own.
            string thumbnail = mPhone.PhonePath("/sdcard/other/d.jpg");
            // Both use d.jpg, an existing file, as their thumbnail path.
            CacheThumbnailSyn.GetInstance().FeedData(new List<PhoneImage>
            {
                new PhoneImage { _id = "2", path = "/sdcard/DCIM/Camera/b.jpg", thumbnail_Path = thumbnail },
                new PhoneImage { _id = "3", path = "/sdcard/Pictures/c.jpg", thumbnail_Path = thumbnail },
            });
            Assert.True(File.Exists(QueryUntilFinished().imageList.Single(i => i.display_name == "a.jpg").thumbnail_Path));
            // Cleared and refreshed so the second query makes every thumbnail itself.
            CacheThumbnailSyn.GetInstance().Clear();
            ImageListHandleAdapter.GetInstance().Refresh();

            PhoneImageQueryEventArgs result = QueryUntilFinished();

            Assert.Equal(FileTransferStatusCode.Success, result.statusCode);
            // d.jpg is not listed, and the names are sorted so the check does not depend on order.
            Assert.Equal(new[] { "a.jpg", "b.jpg", "c.jpg" }, result.imageList.Select(i => i.display_name).OrderBy(n => n));
            Assert.All(result.imageList, i => Assert.True(File.Exists(i.thumbnail_Path)));
            PhoneImage c = result.imageList.Single(i => i.display_name == "c.jpg");
            // c, from Pictures, carries the single tag album.
            Assert.Equal("album", c.tags.Single().tag);

            ImageListHandleAdapter adapter = ImageListHandleAdapter.GetInstance();
            c.title = "renamed";
            // The new title is written back into the emulator's media table file.
            Assert.Equal(FileTransferStatusCode.Success, Wait(h => adapter.EditDataCompleted += h, () => adapter.EditImageList(new List<PhoneImage> { c })).statusCode);
            Assert.Contains("renamed", File.ReadAllText(Path.Combine(mPhone.Adb.PhoneDir, "tables", "content_media_external_images_media.json")));

            PhoneImage a = result.imageList.Single(i => i.display_name == "a.jpg");
            // Deleting removes the file from the phone.
            Assert.Equal(FileTransferStatusCode.Success, Wait(h => adapter.DeleteDataCompleted += h, () => adapter.DeleteImageList(new List<PhoneImage> { a })).statusCode);
            Assert.False(File.Exists(mPhone.PhonePath("/sdcard/DCIM/Camera/a.jpg")));

            Assert.Equal(FileTransferStatusCode.Success, Wait(h => adapter.SetWallpaperCompleted += h, () => adapter.SetWallPaper("/sdcard/DCIM/Camera/b.jpg")).statusCode);
            // A path with no file reports Failed.
            Assert.Equal(FileTransferStatusCode.Failed, Wait(h => adapter.SetWallpaperCompleted += h, () => adapter.SetWallPaper("/sdcard/none.jpg")).statusCode);
        }

        [Fact]
        public void PhotosOfAStorageCardAreReadFromTheDisk()
        {
            // Only the jpg under DCIM/Camera is listed, not y.jpg under Music. The card is
            // selected by its folder path as the device name, with no Android device and an empty
            // system cache.
            string card = TestPaths.NewDir("card");
            Picture(Path.Combine(card, "DCIM", "Camera", "x.jpg"), Color.Red);
            Picture(Path.Combine(card, "Music", "y.jpg"), Color.Red);
            DeviceManagerEx devices = DeviceManagerEx.GetInstance();
            devices.CurrentAndroidDevice = null;
            devices.CurrentStorageDevice = new StorageDevice { name = card };
            CacheDeviceSystemSync.GetInstance().ClearCacheDeviceSystemInfo();

            PhoneImageQueryEventArgs result = QueryUntilFinished();

            PhoneImage x = result.imageList.Single();
            // The title is the file name without its extension.
            Assert.Equal("x", x.title);
            Assert.True(File.Exists(x.thumbnail_Path));
            x.display_name = "renamed.jpg";
            ImageListHandleAdapter adapter = ImageListHandleAdapter.GetInstance();
            // For a card, editing display_name renames the file on disk within its folder.
            Assert.Equal(FileTransferStatusCode.Success, Wait(h => adapter.EditDataCompleted += h, () => adapter.EditImageList(new List<PhoneImage> { x })).statusCode);
            // Cleared so later tests do not query the card.
            devices.CurrentStorageDevice = null;
            Assert.True(File.Exists(Path.Combine(card, "DCIM", "Camera", "renamed.jpg")));

            // A folder whose name holds the file's name keeps its own.
            string copies = Path.Combine(card, "x.jpg copies");
            Picture(Path.Combine(copies, "x.jpg"), Color.Red);
            string moved = Path.Combine(copies, "x.jpg");
            // Rename hands back the new full path through ref.
            Assert.True(new LocalDiskModel().Rename(ref moved, "y.jpg"));
            Assert.Equal(Path.Combine(copies, "y.jpg"), moved);
        }

        [Fact]
        public void PushThenPullOfALargeFileGivesTheSameBytes()
        {
            ConnectPhone();
            string dir = TestPaths.NewDir("transfer");
            // 1,300,000 bytes from seed 7, so every run sends the same data; the shared progress
            // list must end up non-empty.
            byte[] data = new byte[1300000];
            new Random(7).NextBytes(data);
            File.WriteAllBytes(Path.Combine(dir, "big.bin"), data);
            List<int> progress = new List<int>();

            Assert.Equal(FileTransferStatusCode.SUCCESS, Transfer((cb, p, e) => FileProviderParse.GetInstance().PushFile(Path.Combine(dir, "big.bin"), "/sdcard/big.bin", cb, p, e), progress));
            Assert.Equal(data, File.ReadAllBytes(mPhone.PhonePath("/sdcard/big.bin")));
            Assert.Equal(FileTransferStatusCode.SUCCESS, Transfer((cb, p, e) => FileProviderParse.GetInstance().PullFile(Path.Combine(dir, "back.bin"), "/sdcard/big.bin", cb, p, e), progress));

            Assert.Equal(data, File.ReadAllBytes(Path.Combine(dir, "back.bin")));
            Assert.NotEmpty(progress);
            // A missing local file fails the push with -108, and a missing phone file fails the
            // pull with -101.
            Assert.Equal((FileTransferStatusCode)(-108), Transfer((cb, p, e) => FileProviderParse.GetInstance().PushFile(Path.Combine(dir, "none.bin"), "/sdcard/none.bin", cb, p, e), progress));
            Assert.Equal((FileTransferStatusCode)(-101), Transfer((cb, p, e) => FileProviderParse.GetInstance().PullFile(Path.Combine(dir, "none.bin"), "/sdcard/none.bin", cb, p, e), progress));
        }

        /// <summary>
        /// Starts one transfer and blocks up to 20 seconds until it ends. The completion callback
        /// records the status, while the error callback only ends the wait and leaves INVALID. Both
        /// stop calls run after every transfer, whichever direction ran.
        /// </summary>
        private static FileTransferStatusCode Transfer(Func<TransFileCallback, TransFileProgress, ErrorCallback, bool> start, List<int> progress)
        {
            FileTransferStatusCode code = FileTransferStatusCode.INVALID;
            ManualResetEvent done = new ManualResetEvent(false);
            // Each progress value is appended to the shared list.
            Assert.True(start((l, r, c) => { code = c; done.Set(); }, (l, r, p) => progress.Add(p), e => done.Set()));
            Assert.True(done.WaitOne(20000), "transfer did not end");
            FileProviderParse.GetInstance().StopPushFile();
            FileProviderParse.GetInstance().StopPullFile();
            return code;
        }

        [Fact]
        public void AJsonCommandsReplyReachesTheCallback()
        {
            string reply = null;
            int error = -1;
            ManualResetEvent done = new ManualResetEvent(false);

            // The ping reply echoes cmd 0 with the request JSON, and error 0 marks success.
            Assert.True(new JsonAdapter().ExecuteJsonCmd("ping", "{\"a\":1}", (cmd, e, text) => { error = e; reply = text; done.Set(); }));

            Assert.True(done.WaitOne(10000));
            Assert.Equal(0, error);
            Assert.Equal("{\"cmd\":0,\"request\":{\"a\":1}}", reply);
        }
    }
}

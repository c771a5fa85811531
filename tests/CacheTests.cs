/*
 * Exercises the process-wide singleton caches for contacts and groups, SMS, photos, thumbnails,
 * pulled images, e-books, download file names, the downloaded-size total and APK versions through
 * their public calls. Because every cache comes from GetInstance, state carries from test to test,
 * so each test first resets what it reads with ReplaceExistList, SetSMSList, Clear, SetEBooks, a
 * fresh directory or a fresh device name. The SMS check runs inside an AdbStub scope. The
 * download-total check runs each half in a new application domain, so the helper's static state
 * starts empty and only persisted data links the two runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DALMEVIA.PCSuit;
using PCSuitLibary.Cache;
using PCSuitLibary.DataStruct;
using PCSuitLibary.Model;
using PCSuitLibary.Model.ApkVersion;
using Xunit;
using APILevel = CoreUtils.Consts.AndroidOS.APILevel;

namespace PCSuit.Tests
{
    public class CacheTests
    {
        /// <summary>
        /// Phone ids are the contact id, a dash and the phone's index, all of type 2: Person("2",
        /// "Carl", "200", "201") gives phones "2-0" and "2-1". The phone delete below targets "2-0"
        /// through this scheme.
        /// </summary>
        private static Contact Person(string id, string name, params string[] phones)
        {
            return new Contact
            {
                person = new Contact.Person { _id = id },
                name = new Contact.Name { value = name },
                phones = phones.Select((p, i) => new Contact.Phone { _id = id + "-" + i, number = p, type = 2 }).ToList(),
            };
        }

        [Fact]
        public void ContactsStaySortedAndUniqueAndDeleteByMimeType()
        {
            // The singleton may still hold other tests' contacts, so ReplaceExistList runs before
            // anything is asserted.
            CacheContactsSyn cache = CacheContactsSyn.GetInstance();
            int changes = 0;
            // Counts change notifications. The closing check asks for at least six, one for each
            // mutating call that follows, without fixing an exact number.
            cache.AddContentsChangedCallbackEvent(e => changes++);
            // Seeds ids 1 and 3, so inserting id 2 must land between them for the list to stay
            // sorted.
            cache.ReplaceExistList(new List<Contact> { Person("1", "Ann", "100"), Person("3", "Dan", "300") }, new List<Group>(), null, null);

            cache.InsertCacheContacts(Person("2", "Carl", "200", "201"));
            // A second insert with person id "2" adds no duplicate, and the first entry is the one
            // kept: the name check sees "Carl", and the phone check sees "201".
            cache.InsertCacheContacts(Person("2", "Carl again"));
            // Contacts and groups arrive together. The replace above seeded no groups, so Friends
            // is the only group afterwards.
            cache.InsertBatchContacts(new List<Contact> { Person("4", "Zed") }, new List<Group> { new Group { _id = "g1", name = "Friends" } }, null, null);

            Assert.Equal(new[] { "Ann", "Carl", "Dan", "Zed" }, cache.GetContactsList().Select(c => c.name.value));
            Assert.Equal("Friends", cache.GetGroupsList().Single().name);

            // The phone MIME type with one row id removes only that phone. Carl sits at index 1
            // after Ann and keeps "201".
            cache.DeleteCacheContacts("vnd.android.cursor.item/phone_v2", "2-0", APILevel.Level_2_2);
            Assert.Equal(new[] { "201" }, cache.GetContactsList()[1].phones.Select(p => p.number));
            // The raw-contact MIME type with several ids removes whole contacts: 1 (Ann) and 4
            // (Zed) go, Carl and Dan remain.
            cache.DeleteCacheContacts("vnd.android.cursor.item/raw_contact", new[] { "1", "4" }, APILevel.Level_2_2);
            Assert.Equal(new[] { "Carl", "Dan" }, cache.GetContactsList().Select(c => c.name.value));
            // A null id for the phone MIME type clears the phones of every contact, and the field
            // becomes null rather than an empty list.
            cache.DeleteCacheContacts("vnd.android.cursor.item/phone_v2", (string)null, APILevel.Level_2_2);
            Assert.All(cache.GetContactsList(), c => Assert.Null(c.phones));
            // A null id for raw contacts empties the cache, after which the list getter returns
            // null and not an empty list.
            cache.DeleteCacheContacts("vnd.android.cursor.item/raw_contact", (string)null, APILevel.Level_2_2);
            Assert.Null(cache.GetContactsList());
            Assert.True(changes >= 6);
        }

        [Fact]
        public void UpdateMergesFieldByField()
        {
            CacheContactsSyn cache = CacheContactsSyn.GetInstance();
            Contact ann = Person("1", "Ann", "100");
            ann.person.starred = "0";
            ann.ringtone = new Contact.Ringtone { uri_id = "r1" };
            // Starred "0" and ringtone uri "r1" are seeded so the update can be seen changing some
            // fields and leaving others.
            cache.ReplaceExistList(new List<Contact> { ann }, new List<Group> { new Group { _id = "g", name = "Old" } }, null, null);
            // The update carries no name. Phone "1-0" matches the stored phone by id, and type -1
            // keeps its old type 2 while the number becomes "101". Phone "x" is new and is
            // appended with type 3. The ringtone carries only a title.
            Contact update = new Contact
            {
                person = new Contact.Person { _id = "1", starred = "1" },
                phones = new List<Contact.Phone> { new Contact.Phone { _id = "1-0", number = "101", type = -1 }, new Contact.Phone { _id = "x", number = "102", type = 3 } },
                ringtone = new Contact.Ringtone { title = "Bell" },
            };

            // With false, fields missing from the update keep their stored values, as the name and
            // ringtone uri checks below show.
            cache.UpdateCacheContacts(null, update, false, APILevel.Level_2_2);
            cache.UpdateCacheGroups(new Group { _id = "g", name = "New" });
            cache.InsertGroupMembertoCacheContacts(new Contact.GroupMember { personID = "1", group_id = "g" });

            Contact merged = cache.GetContactsList().Single();
            Assert.Equal("Ann", merged.name.value);
            Assert.Equal("1", merged.person.starred);
            Assert.Equal(new[] { "101:2", "102:3" }, merged.phones.Select(p => p.number + ":" + p.type));
            Assert.Equal("New", cache.GetGroupsList().Single().name);
            Assert.Equal("g", merged.groupsMember.Single().group_id);
            Assert.Equal("r1", merged.ringtone.uri_id);
            // With true, the empty ringtone overwrites the stored one and uri_id becomes null. The
            // check reads the object fetched earlier, so the update changes the cached contact in
            // place.
            cache.UpdateCacheContacts(null, new Contact { person = new Contact.Person { _id = "1" }, ringtone = new Contact.Ringtone() }, true, APILevel.Level_2_2);
            Assert.Null(merged.ringtone.uri_id);
            // ValueEquals gives false when either side is null.
            Assert.False(Contact.ValueEquals(merged, null, false));
            Assert.False(Contact.ValueEquals(null, merged, false));

            Contact replacement = Person("1", "Annie");
            // Replacing stores the given object itself, checked with Assert.Same, instead of
            // merging it into the old entry.
            cache.ReplaceExistedCacheContacts(null, replacement);
            Assert.Same(replacement, cache.GetContactsList().Single());
            // A contact with no person part makes insert return null, yet it is still added, so
            // the count rises to 2.
            Assert.Null(cache.InsertCacheContacts(new Contact { name = new Contact.Name { value = "Bea" } }));
            Assert.Equal(2, cache.GetContactsList().Count);
        }

        [Fact]
        public void SmsAreNewestFirstAndCountedInTheDeviceInfo()
        {
            // The AdbStub scope is held for the whole SMS check.
            using (new AdbStub())
                SmsInCache();
        }

        private static void SmsInCache()
        {
            // Device info must exist before the SMS calls, because they write smsCount and
            // newestSMSDate into it.
            CacheDeviceSystemSync.GetInstance().SetDeviceSystemInfo(new DeviceSystemInfo { sdSize = "0" });
            CacheSMSSyn cache = CacheSMSSyn.GetInstance();
            DateTime now = new DateTime(2026, 5, 1, 12, 0, 0, DateTimeKind.Utc);
            // The seed list is given newest first.
            cache.SetSMSList(new List<SMS> { new SMS { _id = "2", date = now.AddHours(-1) }, new SMS { _id = "1", date = now.AddHours(-3) } });

            // MMS items are merged by date: m2 (-2h) falls between 2 (-1h) and 1 (-3h), and m0
            // (-5h) goes last.
            cache.InsertMMStoCache(new List<SMS> { new SMS { _id = "m2", date = now.AddHours(-2) }, new SMS { _id = "m0", date = now.AddHours(-5) } });
            // A sent message dated now becomes the first item.
            cache.InsertSendSMStoCache(new SMS { _id = "3", date = now, body = "hi" });

            Assert.Equal(new[] { "3", "2", "m2", "1", "m0" }, cache.GetSMSList().Select(s => s._id));
            Assert.Equal(5, CacheDeviceSystemSync.GetInstance().GetDeviceSystemInfo().smsCount);
            // newestSMSDate holds the newest message's time as milliseconds since the Unix epoch,
            // formatted with ToString.
            Assert.Equal((now - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds.ToString(), CacheDeviceSystemSync.GetInstance().GetDeviceSystemInfo().newestSMSDate);
            Assert.Equal("hi", cache.GetSMSItem("3").body);
            // Delete and update each report success, and the update replaces the stored item by
            // id. Five items minus one deletion gives the count of 4.
            Assert.True(cache.DeleteSMStoCache("m2"));
            Assert.True(cache.UpdateSMStoCache(new SMS { _id = "1", date = now.AddHours(-3), body = "edited" }));
            Assert.Equal("edited", cache.GetSMSItem("1").body);
            Assert.Equal(4, cache.GetCacheSMSCount());
            // Device info is cleared so other tests do not see these counts.
            CacheDeviceSystemSync.GetInstance().ClearCacheDeviceSystemInfo();
        }

        [Fact]
        public void PhotoFeedReportsOnlyNewOrChangedImages()
        {
            CachePhotoSyn cache = CachePhotoSyn.GetInstance();
            // The singleton may hold images from other tests.
            cache.Clear();
            List<PhoneImage> first = new List<PhoneImage>
            {
                new PhoneImage { _id = "p1", path = "/sdcard/a.jpg", thumbnail_Path = "t1" },
                new PhoneImage { _id = "p2", path = "/sdcard/b.jpg", thumbnail_Path = "t2" },
            };

            // On the first feed, every image counts as new.
            Assert.Equal(2, cache.FeedData(first).Count);
            // p1 is unchanged and p2 has a new thumbnail. There is also one entry with an empty id
            // and one, p3, with no path.
            List<PhoneImage> again = cache.FeedData(new List<PhoneImage>
            {
                new PhoneImage { _id = "p1", path = "/sdcard/a.jpg", thumbnail_Path = "t1" },
                new PhoneImage { _id = "p2", path = "/sdcard/b.jpg", thumbnail_Path = "t2-new" },
                new PhoneImage { _id = "" }, new PhoneImage { _id = "p3" },
            });

            // Only the changed p2 is reported. The empty-id entry and the pathless p3 are not
            // reported either.
            Assert.Equal(new[] { "p2" }, again.Select(i => i._id));
            Assert.Equal("t2-new", cache.GetImageById("p2").thumbnail_Path);
            // Contains looks a path up with backslashes in place of the stored forward slashes.
            Assert.True(cache.Contains("\\sdcard\\a.jpg"));
            cache.DeleteData(new List<string> { "p1" });
            // Ids missing from the cache are skipped, so only p2 comes back.
            Assert.Equal(new[] { "p2" }, cache.GetImagesByIds(new List<string> { "p1", "p2" }).Select(i => i._id));
            Assert.False(cache.Contains("\\sdcard\\a.jpg"));
            cache.Clear();
            Assert.False(cache.Contains("\\sdcard\\b.jpg"));

            // The thumbnail cache keeps its path entries with the id entries.
            CacheThumbnailSyn thumbnails = CacheThumbnailSyn.GetInstance();
            // The thumbnail cache is a separate singleton and is cleared on its own.
            thumbnails.Clear();
            thumbnails.FeedData(new List<PhoneImage> { new PhoneImage { _id = "t1", path = "/sdcard/a.jpg", thumbnail_Path = "old" } });
            // Feeding the same id and path again updates the entry, and the path entry survives.
            thumbnails.FeedData(new List<PhoneImage> { new PhoneImage { _id = "t1", path = "/sdcard/a.jpg", thumbnail_Path = "new" } });
            Assert.True(thumbnails.Contains("\\sdcard\\a.jpg"));
            // An empty id list returns every entry, which here is the single t1 with its updated
            // thumbnail.
            Assert.Equal("new", thumbnails.GetImagesByIds(new List<string>()).Single().thumbnail_Path);
            thumbnails.DeleteData(new List<string> { "t1" });
            Assert.False(thumbnails.Contains("\\sdcard\\a.jpg"));
            thumbnails.FeedData(new List<PhoneImage> { new PhoneImage { _id = "t2", thumbnail_Path = "x" } });
            // t2 is cached with thumbnail "x", but GetCacheList returns "y", the thumbnail of the
            // item passed in.
            Assert.Equal("y", thumbnails.GetCacheList(new List<PhoneImage> { new PhoneImage { _id = "t2", path = "/sdcard/b.jpg", thumbnail_Path = "y" } }).Single().thumbnail_Path);
            thumbnails.Clear();

            CachePullImageSyn pulls = CachePullImageSyn.GetInstance();
            pulls.Clear();
            // Contains in the pull cache both tests and records: the first query gives false and
            // marks the path, the second gives true.
            Assert.False(pulls.Contains("/tmp/a.jpg"));
            Assert.True(pulls.Contains("/tmp/a.jpg"));
            // FetchImageComplete removes the mark, so the next query is false again.
            pulls.FetchImageComplete("/tmp/a.jpg");
            Assert.False(pulls.Contains("/tmp/a.jpg"));
        }

        [Fact]
        public void EBooksAreAddedRenamedAndDeleted()
        {
            CacheEBookSyn cache = CacheEBookSyn.GetInstance();
            // Seeds one book with id "0", so the next added book gets "1".
            cache.SetEBooks(new List<EBook> { new EBook { _id = "0", path = "/sdcard/a.txt", displayName = "a.txt", title = "a", extension = ".txt" } });

            cache.AddEBookItem(new EBook { path = "/sdcard/b.epub", displayName = "b.epub", title = "b", extension = ".epub" });
            // Renaming keeps the directory and the extension, so "/sdcard/a.txt" becomes
            // "/sdcard/story.txt", and the book's type becomes Recent.
            EBook renamed = cache.UpdateEBookItemName("0", "story");

            Assert.Equal("/sdcard/story.txt", renamed.path);
            Assert.Equal(EBook.Type.Recent, renamed.type);
            Assert.Equal(2, cache.GetEBooks().Count);
            // Contains matches a book by title alone.
            Assert.True(cache.Contains(new EBook { title = "b" }));
            cache.DeleteBookItem("0");
            Assert.Null(cache.GetEBookItem("0"));
            // After a deletion a new book takes no id still in use ("1" is b's).
            Assert.Equal("2", cache.AddEBookItem(new EBook { path = "/sdcard/c.txt", title = "c" })._id);

            // A book with the path of one whose id is no number is added with its own id.
            cache.SetEBooks(new List<EBook> { new EBook { _id = "0", path = "/sdcard/a.txt" }, new EBook { _id = "x", path = "/sdcard/x.txt" } });
            // Ids "0" and "x" are in use. The new book gets "1" even though its path is that of x.
            Assert.Equal("1", cache.AddEBookItem(new EBook { path = "/sdcard/x.txt", title = "x" })._id);
            // A null list empties the cache.
            cache.SetEBooks(null);
            Assert.False(cache.Contains(new EBook { title = "b" }));
        }

        [Fact]
        public void DownloadNamesClashWithNeitherFilesNorRunningDownloads()
        {
            // A fresh directory holds only song.mp3, so existing files cannot skew the names.
            string dir = TestPaths.NewDir("names");
            File.WriteAllText(Path.Combine(dir, "song.mp3"), "");
            CacheDownloadFileName names = CacheDownloadFileName.GetInstance();

            // song.mp3 exists on disk, so the first download is named song(1). That name is then
            // reserved, so a second download gets song(2).
            Assert.Equal("song(1).mp3", names.DownloadStart(Path.Combine(dir, "song.mp3")));
            Assert.Equal("song(2).mp3", names.DownloadStart(Path.Combine(dir, "song.mp3")));
            // Completing a download releases its reservation. No file song(1).mp3 was written, so
            // that name is free again.
            names.DownloadComplete(Path.Combine(dir, "song(1).mp3"));
            Assert.Equal("song(1).mp3", names.DownloadStart(Path.Combine(dir, "song.mp3")));
            // A name with no clash is returned unchanged.
            Assert.Equal("new.mp3", names.DownloadStart(Path.Combine(dir, "new.mp3")));
            File.WriteAllText(Path.Combine(dir, "song(3).mp3"), "");
            // song(1) and song(2) are still reserved and song(3) now exists on disk, so the next
            // name is song(4).
            Assert.Equal("song(4).mp3", names.DownloadStart(Path.Combine(dir, "song.mp3")));
            // Releases every reservation so later tests start clean.
            names.Clear();
        }

        /// <summary>
        /// Runs in a fresh application domain, as a new start of the program would.
        /// </summary>
        private static string Run(CrossAppDomainDelegate work)
        {
            // The new domain copies the current setup, so it resolves the same assemblies and
            // configuration.
            AppDomain domain = AppDomain.CreateDomain("run", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The delegate runs inside the new domain and hands back its string result through
                // the domain's data slot "result".
                domain.DoCallBack(work);
                return (string)domain.GetData("result");
            }
            finally
            {
                // Unloading happens in finally, so the domain's statics are dropped even when the
                // work throws.
                AppDomain.Unload(domain);
            }
        }

        private static void FirstRun()
        {
            // 1536 bytes plus "1 KB" (1024 bytes) make 2560 bytes, which is shown as "2.5 KB".
            DownloadedHelper.GetInstance().Add(1536);
            DownloadedHelper.GetInstance().Add("1 KB");
            // Exit persists the running total, which is what the second run reads back.
            DownloadedHelper.Exit();
            AppDomain.CurrentDomain.SetData("result", DownloadedHelper.GetInstance().TotalDownloadedSize);
        }

        private static void SecondRun()
        {
            // In a fresh domain the total comes from the persisted file, while the size downloaded
            // in this run starts at 0.
            AppDomain.CurrentDomain.SetData("result", DownloadedHelper.GetInstance().TotalDownloadedSize + "/" + DownloadedHelper.GetInstance().CurrentRuntimeDownloadSize);
        }

        [Fact]
        public void DownloadTotalSurvivesARestart()
        {
            // Removes the persisted total so the first run starts from zero.
            File.Delete(Path.Combine(Config.GetExternalCachePath(), "DownloadSize.cache"));

            Assert.Equal("2.5 KB", Run(FirstRun));
            Assert.Equal("2.5 KB/0", Run(SecondRun));
        }

        [Fact]
        public void ApkVersionIsLatestOnlyAfterItIsSet()
        {
            // A unique device name guarantees no version was recorded for it before.
            string device = "emulator-" + Guid.NewGuid().ToString("N");
            Assert.False(ApkVerManager.GetInstance().IsLatestApk(device));
            Assert.True(ApkVerManager.GetInstance().SetApkVersion(device));
            Assert.True(ApkVerManager.GetInstance().IsLatestApk(device));
        }
    }
}

/*
 * Exercises the portal link store through PortalManager, which keeps its data in portal.xml under
 * the external app-data path. Each test builds a manager over a deleted file, lists each type
 * once, then adds links. It then builds a second manager with reload set, so the assertions read
 * what was written to disk rather than what one manager holds in memory. The video test also
 * routes web requests through HttpStub, so the manager's count of new videos comes from an XML
 * amount served there.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DALMEVIA.PCSuit;
using DALMEVIA.PCSuit.Portal;
using PCSuitLibary.Model.Portal;
using Xunit;

namespace PCSuit.Tests
{
    public class PortalTests
    {
        /// <summary>
        /// A manager over a fresh portal.xml, or over the saved one when reload is set.
        /// </summary>
        private static PortalManager Manager(bool reload)
        {
            // Deleting the file before construction gives the new manager nothing to load. With
            // reload set, the file from earlier steps is kept so the new manager reads it back.
            if (!reload)
                File.Delete(Path.Combine(Config.GetExternalAppDataPath(), "portal.xml"));
            return new PortalManager();
        }

        /// <summary>
        /// Passes a null list to the ref overload and turns a null result into an empty list, so
        /// Single and Empty assertions also work for a type with no links.
        /// </summary>
        private static List<PortalItem> List(PortalManager manager, string type)
        {
            List<PortalItem> list = null;
            manager.GetLocalPortalList(type, ref list);
            return list ?? new List<PortalItem>();
        }

        [Fact]
        public void LinksOfTwoTypesAreSavedListedAndDeleted()
        {
            PortalManager manager = Manager(false);
            // Each type is listed once before links are added to it.
            List(manager, PortalType.APP);
            List(manager, PortalType.MUSIC);
            // AddLocalPortal returns 1 for a new link and 0 when the same link of that type is
            // added a second time.
            Assert.Equal(1, manager.AddLocalPortal(PortalType.APP, new PortalItem { name = "Apps", url = "http://apps.example/" }));
            Assert.Equal(1, manager.AddLocalPortal(PortalType.MUSIC, new PortalItem { name = "Songs", url = "http://music.example/" }));
            Assert.Equal(0, manager.AddLocalPortal(PortalType.MUSIC, new PortalItem { name = "Songs", url = "http://music.example/" }));

            // A fresh manager over the kept file proves the links were written to portal.xml.
            manager = Manager(true);
            Assert.Equal("http://apps.example/", List(manager, PortalType.APP).Single(i => i.name == "Apps").url);
            List<PortalCategory> categories;
            // The out overload gives categories instead of items: the first is named by the MUSIC
            // root resource and holds the links in subDatas.
            manager.GetLocalPortalList(PortalType.MUSIC, out categories);
            Assert.Equal(PCSuitLibary.Properties.ResourcesPortal.LOCAL_PORTAL_ROOT_NAME_MUSIC, categories[0].name);
            Assert.Equal("Songs", categories[0].subDatas.Single().name);
            // Listing twice must give the same id, so ids stay fixed across calls.
            long id = categories[0].subDatas.Single().id;
            manager.GetLocalPortalList(PortalType.MUSIC, out categories);
            Assert.Equal(id, categories[0].subDatas.Single().id);

            // Deletion matches by name here, since no url is given.
            Assert.Equal(1, manager.DelLocalPortal(PortalType.APP, new PortalItem { name = "Apps" }));
            Assert.Empty(List(Manager(true), PortalType.APP));
        }

        [Fact]
        public void VideoLinkShowsHowManyNewVideosTheServerHas()
        {
            using (HttpStub http = new HttpStub())
            {
                // The server file for clip.xml reports an amount of 13.
                http.Serve("portal.video.example", "video/data/clip.xml", Encoding.UTF8.GetBytes("<data><amount>13</amount></data>"));
                PortalManager manager = Manager(false);
                List(manager, PortalType.VIDEO);
                // A stored amount of 10 against the server's 13 gives a diff of 3 (13 - 10). When
                // listed, the name shows as Clip(3) and the url gains diff=3 and amountLocal=10.
                manager.AddLocalPortal(PortalType.VIDEO, new PortalItem { name = "Clip", Title = "Clip", url = "http://portal.video.example/show?file=clip.xml", AmountLocal = 10 });
                manager.AddLocalPortal(PortalType.VIDEO, new PortalItem { name = "Other", Title = "Other", url = "http://portal.video.example/show?file=other.xml", AmountLocal = 5 });

                manager = Manager(true);
                Assert.Contains(List(manager, PortalType.VIDEO), i => i.Title == "Other");
                // Other points at other.xml, which is never served. It is removed so the single
                // remaining item is Clip.
                manager.DelLocalPortal(PortalType.VIDEO, new PortalItem { name = "Other", Title = "Other" });
                PortalItem item = List(manager, PortalType.VIDEO).Single();
                Assert.Equal("Clip(3)", item.name);
                Assert.EndsWith("&diff=3&amountLocal=10", item.url);

                // Raising the stored amount to the server's 13 leaves nothing new, and the name is
                // listed without a count.
                manager.UpdateAmountLocal(PortalType.VIDEO, "Clip", 13);
                Assert.Equal("Clip", List(Manager(true), PortalType.VIDEO).Single().name);

                // Deleting with the listed item still removes the link, even though its name
                // carries the (3) suffix.
                Assert.Equal(1, manager.DelLocalPortal(PortalType.VIDEO, item));
                Assert.Empty(List(Manager(true), PortalType.VIDEO));
            }
        }

        [Fact]
        public void FeedIsReadIntoItsItems()
        {
            using (HttpStub http = new HttpStub())
            {
                // The feed has a bare ampersand and angle brackets in plain text. The item's link,
                // title and picture appear only inside the CDATA description's anchor and img.
                string url = http.Serve("feeds.example", "videos.rss", Encoding.UTF8.GetBytes(
                    "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<rss version=\"2.0\"><channel><title>Videos & more</title>\n" +
                    "<item><title>First \"clip\" <new></title>\n" +
                    "<description><![CDATA[<a href=\"http://video.example/1.html\" title=\"First <b>\" target=\"_blank\"><img src=\"http://img.example/1.jpg\"/></a><p>One & <two></p>]]></description></item>\n" +
                    "</channel></rss>\n"));
                FeedVideo feed = new FeedVideo();

                // NormalizeRss runs before GetFeedList. The item's url, title and img come from
                // the anchor's href and title attributes and the img src, not from the item's own
                // title element.
                feed.NormalizeRss(url);
                FeedList list = feed.GetFeedList();

                Feed item = list.youkus.Single();
                Assert.Equal("http://video.example/1.html", item.url);
                Assert.Equal("First <b>", item.title);
                Assert.Equal("http://img.example/1.jpg", item.img);
            }
        }
    }
}

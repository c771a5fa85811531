/*
 * Holds the list of video feed items shown in the top panel, with each Feed keeping the id, title,
 * image and link of one item. FeedList pairs the items with a refresh flag, and Default gives an
 * empty starting list.
 */
using System;
using System.Collections.Generic;

namespace PCSuitLibary.Model.Portal
{
    class Feed
    {
        public String _id;
        public String title;
        public String img;
        public String url;
    }

    class FeedList
    {
        public bool forceRefresh = false;
        public List<Feed> youkus = null;

        public static FeedList Default
        {
            // A new object on each call, so changing the default in one place never affects
            // another caller; the list of items stays null rather than empty.
            get { return new FeedList() { forceRefresh=false, youkus=null }; }
        }
    }
}

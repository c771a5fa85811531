/*
 * Groups the constants used in reading a video feed: flags for showing the feed or its error, the
 * feed address, the markup characters and title and paragraph tags, and "-1" as the value for a
 * video count that could not be found.
 */
using System;

namespace PCSuitLibary.Model.Portal
{
    internal class ActionVideo
    {
        #region consts

        // flag of youku http show error
        public const String YOUKUS_SHW_ERR = "showyoukuserr";
        public const String FEED_SHOW = "showyoukus";

        public const String YOUKU_URL = "http://www.youku.com/index/rss_cool_v";

        public const char LEFT_BRACKET = '<';
        public const char RIGHT_BRACKET = '>';
        public const char DOUBLE_QUOTE = '"';
        public const char AND = '&';

        public const String TITLE = "title";
        public const String BEGIN_TITLE = "<title>";
        public const String END_TITLE = "</title>";

        public const String TARGET = "target";
        public const String BeginP = "<p>";
        public const String EndP = "</p>";

        public const String VideoAmountError = "-1";

        #endregion

        /// <summary>
        /// Nothing to set up, since every member is a constant reached through the type name.
        /// </summary>
        public ActionVideo()
        {
        }
    }
}

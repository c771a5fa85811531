/*
 * Keeps the command-line vocabulary for the suite and the parsed command waiting to be handled.
 * The constants name the views that can be shown and the dash-prefixed flags for playing,
 * searching, portal changes, sending messages, links, the clipboard and the toolbar. Three static
 * properties hold the view, the command and its argument, so one pending command is shared
 * process-wide: whoever parses the command line sets them and the code that acts on it reads them
 * later.
 */
using System;

namespace PCSuitLibary.Model.Portal
{
    internal class CommandLine
    {
        #region const
        /// <summary>
        /// the view show external commandline flag.
        /// </summary>
        public const String CMDLINE_VIEW_VIDEO = "VideoView";
        public const String CMDLINE_VIEW_MUSIC = "MusicView";
        public const String CMDLINE_VIEW_APPMAN = "AppmanView";
        public const String CMDLINE_VIEW_SMS = "SmsView";
        public const String CMDLINE_VIEW_EBOOK = "EBookView";
        /// <summary>
        /// Names the view that is already showing rather than a specific one.
        /// </summary>
        public const String CMDLINE_VIEW_CURRENT = "CurrentView";

        /// <summary>
        /// the play url commandline flag 
        /// </summary>
        public const String CMDLINE_CMD_VIDEO_URL = "-videourl";
        public const String CMDLINE_CMD_MUSIC_URL = "-musicurl";
        public const String CMDLINE_CMD_VIDEO_TYPE = "-videotype";
        public const String CMDLINE_CMD_MUSIC_TYPE = "-musictype";
        public const String CMDLINE_CMD_EBOOK_TYPE = "-ebooktype";

		/// <summary>
		/// The array form of the music URL flag, for passing several music URLs at once.
		/// </summary>
		public const String CMDLINE_CMD_MUSIC_URL_ARRAY = "-musicurlarray";

        /// <summary>
        /// the appman url commandline flag.
        /// </summary>
        public const String CMDLINE_CMD_APPMAN_URL = "-appmanurl";

        /// <summary>
        /// the search commandline flag.
        /// </summary>
        public const String CMDLINE_CMD_VIDEO_SEARCH = "-videosearch";
        public const String CMDLINE_CMD_MUSIC_SEARCH = "-musicsearch";
        public const String CMDLINE_CMD_APPMAN_SEARCH = "-appmansearch";

        /// <summary>
        /// the portal add command flag.
        /// </summary>
        public const String CMDLINE_CMD_VIDEO_PORTAL_ADD = "-videoportaladd";
        public const String CMDLINE_CMD_MUSIC_PORTAL_ADD = "-musicportaladd";
        public const String CMDLINE_CMD_APPMAN_PORTAL_ADD = "-appmanportaladd";

        /// <summary>
        /// the portal remove command flag.
        /// </summary>

        public const String CMDLINE_CMD_VIDEO_PORTAL_DELETE = "-videoportaldelete";
        public const String CMDLINE_CMD_MUSIC_PORTAL_DELETE = "-musicportaldelete";
        public const String CMDLINE_CMD_APPMAN_PORTAL_DELETE = "-appmanportaldelete";

        /// <summary>
        /// the sms send command flag
        /// </summary>
        public const String CMDLINE_CMD_SMS_SEND = "-smssend";

        /// <summary>
        /// General commands that are not tied to one view.
        /// </summary>
        public const String CMDLINE_CMD_OPEN_LINK = "-openlink";
        public const String CMDLINE_CMD_COPY_CLIP = "-copyclip";
        public const String CMDLINE_CMD_ADD_PORTAL = "-addportal";
        public const String CMDLINE_CMD_SET_TOOLBAR = "-settoolbar";
        #endregion

        #region Attribution

        /// <summary>
        /// Static backing field, null until the command line is parsed; a second assignment
        /// replaces the first, so only the latest view survives.
        /// </summary>
        private static String viewToShow;
        internal static String ViewToShow
        {
            get { return viewToShow; }
            set { viewToShow = value; }
        }

        /// <summary>
        /// Holds one of the flag constants above, or null when there is no pending command.
        /// </summary>
        private static String cmdToProcess;
        internal static String CmdToProcess
        {
            get { return cmdToProcess; }
            set { cmdToProcess = value; }
        }

        /// <summary>
        /// The argument that goes with the pending command; it is set on its own, so the command
        /// and argument must be set together to stay in step.
        /// </summary>
        private static String argtoProcess;
        internal static String ArgtoProcess
        {
            get { return argtoProcess; }
            set { argtoProcess = value; }
        }
        #endregion

        /// <summary>
        /// Instances carry no state of their own; every instance sees the same static values.
        /// </summary>
        public CommandLine()
        {
        }
    }
}

/*
 * Bracketed component tags passed as the component argument of the LogEx methods, which write them
 * verbatim between the level and the message. The first group names feature modules and the second
 * names subsystems. GENERAL is also the tag LogEx.GenerateMessage returns when it cannot find a
 * calling method.
 */
namespace DALMEVIA.PCSuit {
	public class LogTag {

		/** 模块 */
		public const string SMS = "[SMS]";
		public const string APP = "[APP]";
		public const string SNS = "[SNS]";
		public const string VIEWS = "[Views]";
		public const string VIDEO = "[Video]";
		public const string MUSIC = "[Music]";
		public const string IMAGE = "[Image]";
		public const string MARKET = "[Market]";
		public const string BACKUP = "[Backup]";
		public const string WELCOME = "[Welcome]";
		public const string CONTACT = "[Contact]";
		public const string SCREENSHOT = "[ScreenShot]";
        public const string CALLLOG = "[CallLog]";
        
		/** 业务 */
		public const string TCP = "[TCP]";
		public const string ADB = "[ADB]";
		public const string FORM = "[Form]";
		public const string CACHE = "[Cache]";
		public const string CLOUD = "[Cloud]";
		public const string DRIVER = "[Driver]";
		public const string SDMODE = "[SDMode]";
		public const string IMPORT = "[Import]";
		public const string GENERAL = "[General]";
		public const string DOWNLOAD = "[Download]";
		public const string PROVIDER = "[Provider]";
		public const string CONNECTION = "[Connection]";
	};
}

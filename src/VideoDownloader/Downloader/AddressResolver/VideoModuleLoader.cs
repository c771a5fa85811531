/*
 * Holds one shared pair of video parsers, info and path, in static fields. LoadVideoParser fills
 * them under thisLock when the path parser is unset. It tries a remote module only when a
 * "version,address" string qualifies, and otherwise creates built-in VideoParser objects.
 * LoadLocalFile and LoadRemoteParser load module "VideoParser" with type "Video.VideoParser"
 * through ModuleLoader and cast the one object to both interfaces.
 */
using System;
using System.Threading;
using Video;
using Video.VideoDownloadPathParser;
using DALMEVIA.PCSuit.ModuleLoader;

namespace VideoDownloader.Downloader.AddressResolver {
	internal class VideoModuleLoader {
		
		static IVideoInfoParser VideoInfoParser = null;
		static IVideoDownloadPathParser VideoPathParser = null;
		
		public VideoModuleLoader() {
		}
		
		public static IVideoInfoParser VideoInfoParser1 {
			get {
				return VideoInfoParser;
			}
			set {
				VideoInfoParser = value;
			}
		}
		
		public static IVideoDownloadPathParser VideoPathParser1 {
			get {
				return VideoPathParser;
			}
			set {
				VideoPathParser = value;
			}
		}
		
		/// <summary>
		/// Loads from a local file with a default Version and returns false when the loader gives
		/// null; a module lacking either interface throws InvalidCastException. This method does
		/// not take thisLock.
		/// </summary>
		public static Boolean LoadLocalFile(String FilePath){
			String filePath = FilePath;
			FileArchive archive = new FileArchive();
			LocalFileFetcher fetcher = new LocalFileFetcher(archive, new Version(), filePath);
			ManualResetEvent _loadModule = new ManualResetEvent(false);
			ModuleLoader loader = new ModuleLoader(fetcher, "VideoParser",
				"Video.VideoParser", new Version(), _loadModule);
				 Object module = loader.Load();
			 if(module!=null){
				VideoInfoParser = (IVideoInfoParser)module;
				VideoPathParser = (IVideoDownloadPathParser)module;
				return true;
			}
			
			return false;
		}
		
		
		/// <summary>
		/// Returns true on every path, including the built-in fallback. Nothing is loaded when the
		/// path parser is already set, even if the info parser is not.
		/// </summary>
		public static Boolean LoadVideoParser() {
			lock(thisLock) {
				if(VideoPathParser == null) {
					String pathVersion =null;
					try {
						if(!String.IsNullOrEmpty(pathVersion)) {
				    // parse version,downloadpath
							String[] segments = pathVersion.Split(new Char[]{','});
				   // then try to use new dll 
							if(segments.Length == 2
								&& segments[1].StartsWith("http://")
								&& !segments[0].Equals(DllVersionNow)) 
							{
								// A malformed version string throws here; the catch prints it and
								// the built-in parsers are used.
								Version version = new Version(segments[0]);
								if(LoadRemoteParser(segments[1].Trim(),version)){
									return true;
								}
							}
						}
					} catch(Exception e) {
						Console.WriteLine(e.Message);
					}
					// Two separate VideoParser objects, one for each interface.
					if(VideoPathParser == null)
					{
						// hard coded
			      VideoPathParser = new VideoParser();
			      VideoInfoParser = new VideoParser();
					}
				}
			}
			
			return true;
		}
		
		private static Boolean CheckDllExist(String FilePath)
		{
			if(System.IO.File.Exists(FilePath))
			{
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Downloads a zip module from DownloadPath and loads it at the given version; the same
		/// event goes to the fetcher and the loader. Returns false when no module comes back.
		/// </summary>
		public static Boolean LoadRemoteParser(String DownloadPath, Version version) {
			String filePath = DownloadPath;
			ManualResetEvent _loadModule = new ManualResetEvent(false);
			ZipFileArchive archive = new ZipFileArchive();
			DownloadFileFetcher fetcher = new DownloadFileFetcher(archive, filePath,_loadModule);
			
			
			ModuleLoader loader = new ModuleLoader(fetcher, "VideoParser",
						"Video.VideoParser", version, _loadModule);
				 Object module = loader.Load();
			 if(module!=null){
				VideoInfoParser = (IVideoInfoParser)module;
				VideoPathParser = (IVideoDownloadPathParser)module;
				return true;}
			return false;
		}
		/// <summary>
		/// Compared with the version in the remote string, so a module of the same version is not
		/// fetched.
		/// </summary>
		public static String DllVersionNow = "0.0.0.10";
		/// <summary>
		/// Static fields initialize in textual order, so DllVersionNow is already set when this
		/// string is built.
		/// </summary>
		public static String _dll_server = "http://203.0.113.10/video/GetVideoDllDownloadPath?version="+DllVersionNow;
		/// <summary>
		/// Guards LoadVideoParser only; the property setters and the other load methods do not take
		/// it.
		/// </summary>
		public static Object thisLock = new Object();
		
	}
}

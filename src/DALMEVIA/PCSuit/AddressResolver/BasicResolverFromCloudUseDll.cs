/*
 * Resolves one page address into videos in the same way as BasicResolverFromCloud, except that
 * pages are turned into commands by the path parser from VideoModuleLoader instead of by a cloud
 * reply. decodeUrl drains DownloadCommands, starting from a CODE_DOWNLOAD_BACK command for Url,
 * and sets CODE_GET_VIDEOINFO commands aside in ExtractInfoCommands. After the queue empties,
 * ReturnResult raises the result event first. ExtractVideoInfo then parses each set-aside page
 * with the info parser and posts the pairs to the cloud API. Both parsers are static on
 * VideoModuleLoader, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Video;
using Video.VideoDownloadPathParser;
using Video.VideoParserTemplate;
using VideoDownloader.Downloader.AddressResolver;
using DALMEVIA.PCSuit.CloudCommunicate;
using DALMEVIA.PCSuit.Downloading;
using Newtonsoft.Json;
using DALMEVIA.PCSuit.Protocols;
namespace DALMEVIA.PCSuit.AddressResolver
{
	class BasicResolverFromCloudUseDll
	{
		const RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace;
		const string seperateCode = "_'s_part_";
		/// <summary>
		/// Placed before each entry in the text UpdateVideoInfo posts, so the entries can be split
		/// on it.
		/// </summary>
		const string VideoInfoSeperateCode = "--next-info--";
		const string titlePattern = "<title>(.*)</title>";
		string _guid = "x";
		string _title = "";
		string _url = "";
		CloudAddressResolver _cloudAddressResolver;
		List<video> _videoList = new List<video>();
		Queue<DownloadCommand> DownloadCommands = new Queue<DownloadCommand>();
		/// <summary>
		/// Video info requests, held back until after ReturnResult and drained by ExtractVideoInfo.
		/// </summary>
		Queue<DownloadCommand> ExtractInfoCommands = new Queue<DownloadCommand>();
		/// <summary>
		/// Only the first fetched page sets _title.
		/// </summary>
		bool _firstDownloadCommand = true;
		
		public BasicResolverFromCloudUseDll(String guid,String url,int sessionId, CloudAddressResolver cloudAddressResolver)
		{
			this.Guid = guid;
			_url = url;
			this.SessionId = sessionId;
			_cloudAddressResolver = cloudAddressResolver;
		}
		
		public int SessionId {
			get;
			set;
		}
		
		internal CloudAddressResolver CloudAddressResolver {
			get { return _cloudAddressResolver; }
			set { _cloudAddressResolver = value; }
		}
		
		public String Url {
			get { return _url; }
			set { _url = value; }
		}
		
		protected String Guid {
			get { return _guid; }
			set { _guid = value; }
		}
		
		/// <summary>
		/// obj is not read; the signature fits the WaitCallback that GetFlvAddress queues. An empty
		/// Url returns without raising any event.
		/// </summary>
		public void decodeUrl(Object obj)
		{
			if(Url.Equals(""))
			{
				return;
			}
			// Start command: fetch Url and parse it into further commands.
			DownloadCommand com=new DownloadCommand(DownloadCommandCode.CODE_DOWNLOAD_BACK,new string[]{ Url});
			this.DownloadCommands.Enqueue(com);
			while(this.DownloadCommands.Count>0){
				DownloadCommand DownloadCommandNow=this.DownloadCommands.Dequeue();
				 if(DownloadCommandNow.code==DownloadCommandCode.CODE_DOWNLOAD_ALL){
					this.DealDownloadAll(DownloadCommandNow);
				}else if(DownloadCommandNow.code==DownloadCommandCode.CODE_DOWNLOAD_BACK){
					DownloadCommand[] cms=this.DealDownloadBack(DownloadCommandNow);
					 foreach(DownloadCommand cm in cms){
						// Info commands go to the side queue and never run in this loop.
						if(cm.code==DownloadCommandCode.CODE_GET_VIDEOINFO){
							this.ExtractInfoCommands.Enqueue(cm);
						}else{
						this.DownloadCommands.Enqueue(cm);
						DownloadLog.D("enqueue "+cm.code+" "+cm.Url);
						}
					}
				}else if(DownloadCommandNow.code==DownloadCommandCode.CODE_DOWNLOAD_EITHER){
					this.DealDownloadEither(DownloadCommandNow);
				 }else if(DownloadCommandNow.code==DownloadCommandCode.CODE_DOWNLOAD_NO_REPLY){
					this.DealDownloadNoReply(DownloadCommandNow);
				}else if(DownloadCommandNow.code==DownloadCommandCode.CODE_GET_VIDEOINFO){
					this.ExtractInfoCommands.Enqueue(DownloadCommandNow);
					DownloadLog.D("enqueue "+DownloadCommandNow.code+" "+DownloadCommandNow.Url);
				}
			}
			// Listeners get the videos before info extraction starts, so the event does not wait
			// on it; extraction then continues on this same thread.
			this.ReturnResult();
			this.ExtractVideoInfo();
		}
		
		/// <summary>
		/// Loads the parsers if the info parser is unset, then handles each queued info command.
		/// Each command's Url must hold at least four entries: address, page content, id and name.
		/// With no info parser the commands are dequeued and dropped.
		/// </summary>
		private void ExtractVideoInfo(){
			if(VideoModuleLoader.VideoInfoParser1 == null){
				VideoModuleLoader.LoadVideoParser();
			}
			IVideoInfoParser parser = VideoModuleLoader.VideoInfoParser1;
			while(this.ExtractInfoCommands.Count>0){
				DownloadCommand command = this.ExtractInfoCommands.Dequeue();
				string url = command.Url[0];
				string page = command.Url[1];
				
				string id = command.Url[2];
				string name = command.Url[3];
				if(parser != null){
					List<InfoPair> InfoPareList = parser.ParseInfo(url,page);
					// Three pairs are added after the parsed ones, each with an empty name list
					// and one result: the address, the id and the name.
					InfoPareList.Add(new InfoPair("query_url",new List<string>(),new List<string>(new string[]{url})));
					InfoPareList.Add(new InfoPair("ori_id1",new List<string>(),new List<string>(new string[]{id})));
					InfoPareList.Add(new InfoPair("ori_id2",new List<string>(),new List<string>(new string[]{name})));
					UpdateVideoInfo(InfoPareList);
				}
			}
		}
		
		/// <summary>
		/// Flattens the pairs into one string and posts it with url "VideoInfoList". Example: Name
		/// "t" with results "x" and "y" gives "--next-info--name=tresult=xy", since results are
		/// joined with no separator. The reply is ignored and a failure is only logged; a null or
		/// empty list posts nothing.
		/// </summary>
		private void UpdateVideoInfo(List<InfoPair> InfoPareList)
		{
			if(InfoPareList!=null&&InfoPareList.Count>0)
			{
				string content="";
				foreach(InfoPair infoPair in InfoPareList)
				{
					 string s="name="+ infoPair.Name;
					 s+="result=";
					 foreach(string str in infoPair.Result){
						 s+=str;
					}
					content+=VideoInfoSeperateCode+s;
				}
				
				CloudParamter cloudParamter=new CloudParamter();
				cloudParamter.url="VideoInfoList";
				cloudParamter.content=content;
				cloudParamter.guid=_guid;
				 {string Json="";
					try{
						Json=JsonConvert.SerializeObject(cloudParamter);
						CloudApi.CallCloudAPI("video.videoServerApi",false,Json);
					}catch{
						DownloadLog.E("CallCloudAPI failed");
					}
				}
			}
		}
				
		private void ReturnResult(){
			ResolveResultArgs resolveResultArgs=new ResolveResultArgs();
			resolveResultArgs.sid = SessionId;
			if(this._videoList!=null&&this._videoList.Count>0)
			{
				resolveResultArgs.videoList=this._videoList;
				resolveResultArgs.state = ResolveResultArgs.ResolveState.RESOLVED;
			}
			else 
			{
				resolveResultArgs.state = ResolveResultArgs.ResolveState.ERROR;
			}
			
			this._cloudAddressResolver.CallEventHandler(resolveResultArgs);
		}
		
		/// <summary>
		/// Adds one video with only the first address; an empty array still adds a video with no
		/// parts.
		/// </summary>
		private void DealDownloadEither(DownloadCommand DownloadCommandNow)
		{
			video video=new video();
			if(DownloadCommandNow.Url.Length>0){
				video.videoParts.Add(DownloadCommandNow.Url[0]);
				video.title=DownloadCommandNow.Title;
			}
			_videoList.Add(video);
		}
		
		/// <summary>
		/// As in deal4000, a new video with no addresses is not added, and GetFormat is not
		/// reached with an empty array.
		/// </summary>
		private void DealDownloadAll(DownloadCommand DownloadCommandNow)
		{
			string titleAndPartNo=DownloadCommandNow.Title;
			if(titleAndPartNo!=null&&titleAndPartNo.IndexOf(seperateCode)!=-1)
			{
				foreach(video video in _videoList)
				{
					// The title up to the marker names the video to extend, e.g. "Clip_'s_part_1"
					// gives "Clip".
					string title=titleAndPartNo.Substring(0,titleAndPartNo.IndexOf(seperateCode));
					 if(video.title.Equals(title)){
						 foreach(string url in DownloadCommandNow.Url){
							 video.videoParts.Add(url);
						}
						 break;
					}
				}
			}
			else 
			{
				video video=new video();
				foreach(string url in DownloadCommandNow.Url)
				{
					video.videoParts.Add(url);
					video.title=DownloadCommandNow.Title;
				}
				if(DownloadCommandNow.Url!=null && DownloadCommandNow.Url.Length>0){
					video.format = GetFormat(DownloadCommandNow.Url[0]);
					_videoList.Add(video);
				}
			}			
		}
		
		  /// <summary>
		  /// MP4 when ".mp4" appears anywhere in the address, in any case; otherwise OTHER.
		  /// </summary>
		  private VideoFormat GetFormat(string VideoDownloadPath)
		  {
			  string r1 = GetRegex(@"(\.mp4)",VideoDownloadPath);
			 if(r1!=null)
				return VideoFormat.MP4;
			return VideoFormat.OTHER;
		}
		
		  /// <summary>
		  /// Group 1 of the first match, or null; the pattern needs a capturing group.
		  /// </summary>
		  private string GetRegex(string pattern,string content)
		  {
			  Regex reg = new Regex(pattern,RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
			  Match m=reg.Match(content);
			 if(m.Success){
				Group g=m.Groups[1];
				return g.Value;
			}
			return null;
		}
		
		/// <summary>
		/// Posts each page to the cloud and ignores the replies, so failures show only in the log.
		/// </summary>
		private void DealDownloadNoReply(DownloadCommand DownloadCommandNow)
		{
			foreach(string url in DownloadCommandNow.Url)
			{
				PostUrlContentToCloud(url);
			}
		}
		
		/// <summary>
		/// A failed fetch, serialization or API call is logged and returns null.
		/// </summary>
		private CloudReturnData PostUrlContentToCloud(string url){
			string content = null;
			content =HttpService.GetHttpResponseContent(url);
			 if(content==null){
				DownloadLog.E("httpService.GetHttpResponseContent("+url+") failed");
				return null;
			}
			CloudParamter cloudParamter=new CloudParamter();
			cloudParamter.url=url;
			cloudParamter.content=content;
			cloudParamter.guid=_guid;
			string Json=null;
			 try{
				Json=JsonConvert.SerializeObject(cloudParamter);
			}catch(Exception ex){
				DownloadLog.E("serialize cloud paramter failed");
				return null;
			}
			try{
				return CloudApi.CallCloudAPI("video.videoServerApi",false,Json);
			}catch(System.Exception ex){
				DownloadLog.E("CallCloudAPI failed");
				return null;
			}
		}
		
		  public virtual string GetTitle(string content)
		  {
			Regex reg = new Regex(titlePattern, options);
			Match m=reg.Match(content);
			 if(m.Success){
				Group g=m.Groups[1];
				return g.Value;
			}
			return null;
		}
		
		/// <summary>
		/// Fetches each address and lets the path parser turn url and page into commands. Info
		/// requests skip the returned list and go straight to ExtractInfoCommands, untitled. Any
		/// exception, including one while loading parsers, is logged and the address is skipped.
		/// </summary>
		private DownloadCommand[] DealDownloadBack(DownloadCommand DownloadCommand){
			List<DownloadCommand> list=new List<DownloadCommand>();
			// Part index; the catch's continue skips the increment, so the address after a failed
			// one reuses its index.
			int i=0;
			foreach(string url in DownloadCommand.Url)
			{
				string content=HttpService.GetHttpResponseContent(url);
				 if(content!=null){
					 if(_firstDownloadCommand){
						_firstDownloadCommand=false;
						string s= GetTitle(content);
						_title=s;
					}
					 try{
						if(VideoModuleLoader.VideoPathParser1 == null){
							VideoModuleLoader.LoadVideoParser();
						}
						IVideoDownloadPathParser pathParser = VideoModuleLoader.VideoPathParser1;
						// This local list hides the DownloadCommands field inside the try block.
						List<DownloadCommand> DownloadCommands = pathParser.ParsePath(url,content);
						 foreach(DownloadCommand c in DownloadCommands){
							if(c.code == DownloadCommandCode.CODE_GET_VIDEOINFO){
								this.ExtractInfoCommands.Enqueue(c);
							}else{
								// Children of address 0 take the parent title, and later ones take
								// title + seperateCode + i; without a parent title they keep the
								// titles the parser set.
								if(DownloadCommand.Title!=null){
									if(i==0){
										c.Title = DownloadCommand.Title;
									}else{
										c.Title = DownloadCommand.Title + seperateCode + i;
									}
								}
								list.Add(c);
								DownloadLog.D(c.code.ToString());
								foreach(String s in c.Url)
									DownloadLog.D(s);
							}
						}
					}catch(Exception ex){
						DownloadLog.D("Enter GetAddressAsync("+ex.ToString()+")");
						continue;
					}
				}
				i++;
			}
			return list.ToArray();
		}
	}

}

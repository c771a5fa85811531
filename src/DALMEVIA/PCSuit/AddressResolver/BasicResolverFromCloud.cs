/*
 * Turns one page address into a list of videos by draining a queue of numbered commands. It starts
 * with a 4001 command for Url: deal4001 fetches each page, posts it with the guid to the cloud API
 * and queues the commands from the reply. Commands 4000 and 4002 add addresses to _videoList, and
 * 4003 posts pages but ignores the replies. Once the queue is empty, returnResult sends RESOLVED
 * with the list, or ERROR if it is empty, through the CloudAddressResolver event. Queue, list and
 * first-page flag are never reset, so a second decodeUrl on one instance adds to the first run's
 * list.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DALMEVIA.PCSuit.CloudCommunicate;
using DALMEVIA.PCSuit.Downloading;
using Newtonsoft.Json;
using DALMEVIA.PCSuit.Protocols;



namespace DALMEVIA.PCSuit.AddressResolver
{
	class BasicResolverFromCloud
	{
		/// <summary>
		/// Options for GetTitle; without RegexOptions.Singleline the dot stops at line ends, so the
		/// title must sit on one line.
		/// </summary>
		const RegexOptions options = RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace;
		/// <summary>
		/// Joins a parent title and a part index, e.g. "Clip" and 2 give "Clip_'s_part_2"; deal4000
		/// cuts the title at this marker to find the video to extend.
		/// </summary>
		const string seperateCode = "_'s_part_";
		/// <summary>
		/// The capture is greedy: on a line with two title elements it runs from the first opening
		/// tag to the last closing tag.
		/// </summary>
		const string titlePattern = "<title>(.*)</title>";
		
		/// <summary>
		/// Work queue drained by decodeUrl; commands returned by deal4001 go behind those already
		/// waiting.
		/// </summary>
		Queue<Command> commands = new Queue<Command>();
		/// <summary>
		/// Cleared by the first page that deal4001 fetches, so only that page sets _title,
		/// _inter_url and _inter_page.
		/// </summary>
		bool _firstCommand = true;
		/// <summary>
		/// Sent as the guid field of every request; the constructor replaces this default.
		/// </summary>
		private string _guid = "x";
		private string _title = "";
		private string _url = "";
		private string _inter_url = "";
		private string _inter_page = "";
		private CloudAddressResolver _cloudAddressResolver;
		private List<video> _videoList = new List<video>();
		
		public BasicResolverFromCloud(String guid,String url,int sessionId, CloudAddressResolver cloudAddressResolver)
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
		/// obj is not read; the Object parameter fits a WaitCallback. An empty Url returns without
		/// raising any event, and a null Url throws on Equals.
		/// </summary>
		public void decodeUrl(Object obj)
		{
			if(Url.Equals(""))
			{
				return;
			}
			Command command=new Command(4001,new string[]{ Url});
			this.commands.Enqueue(command);
			// A 4001 reply may hold further 4001 commands, so the loop runs until none remain;
			// codes other than 4000 to 4003 are dequeued and dropped.
			while(this.commands.Count>0){
				Command commandNow=this.commands.Dequeue();
				 if(commandNow.code==4000){
					this.deal4000(commandNow);
				}else if(commandNow.code==4001){
					Command[] cms=this.deal4001(commandNow);
					 foreach(Command cm in cms){
						this.commands.Enqueue(cm);
						DownloadLog.D("enqueue "+cm.code+" "+cm.url);
					}
				}else if(commandNow.code==4002){
					this.deal4002(commandNow);
				 }else if(commandNow.code==4003){
					this.deal4003(commandNow);
				}
			}
			this.returnResult();
		}
		
		/// <summary>
		/// Tags the result with SessionId so listeners can tell sessions apart; an empty list is
		/// reported as ERROR with no videoList.
		/// </summary>
		private void returnResult(){
			ResolveResultArgs resolveResultArgs=new ResolveResultArgs();
			resolveResultArgs.sid = this.SessionId;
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
		/// Adds one video holding only the first address and the command title; format keeps its
		/// default. An empty address array still adds a video with no parts and an empty title.
		/// </summary>
		private void deal4002(Command commandNow)
		{
			video video=new video();
			if(commandNow.url.Length>0){
				video.videoParts.Add(commandNow.url[0]);
				video.title=commandNow.title;
			}
			_videoList.Add(video);
		}
		
		/// <summary>
		/// A title holding seperateCode appends its addresses to the earlier video whose title is
		/// the text before the marker; if none matches, the parts are dropped. Any other title
		/// with addresses starts a new video.
		/// </summary>
		private void deal4000(Command commandNow)
		{
			string titleAndPartNo=commandNow.title;
			if(titleAndPartNo!=null&&titleAndPartNo.IndexOf(seperateCode)!=-1)
			{
				foreach(video video in _videoList)
				{
					// Example: "Clip_'s_part_2" gives "Clip"; only the first video titled "Clip"
					// gets the addresses.
					string title=titleAndPartNo.Substring(0,titleAndPartNo.IndexOf(seperateCode));
					 if(video.title.Equals(title)){
						 foreach(string url in commandNow.url){
							video.videoParts.Add(url);
						}
						 break;
					}
				}
			}
			else 
			{
				video video=new video();
				foreach(string url in commandNow.url)
				{
					video.videoParts.Add(url);
					// Set inside the loop, so a command with no addresses would leave the title
					// empty.
					video.title=commandNow.title;
				}
				// A new video with no addresses is not added.
				if(commandNow.url.Length>0){
					video.format = GetFormat(commandNow.url[0]);
					_videoList.Add(video);
				}
			}
		}
		
		  /// <summary>
		  /// MP4 when ".mp4" appears anywhere in the address, in any case, e.g. "a/b.MP4?x=1";
		  /// anything else is OTHER.
		  /// </summary>
		  private VideoFormat GetFormat(string VideoDownloadPath)
		  {
			  string r1 = GetRegex(@"(\.mp4)",VideoDownloadPath);
			 if(r1!=null)
				return VideoFormat.MP4;
			return VideoFormat.OTHER;
		}
		
		  /// <summary>
		  /// Returns group 1 of the first match or null, so the pattern needs a capturing group.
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
		
		private void deal4003(Command commandNow)
		{
			foreach(string url in commandNow.url)
			{
				PostUrlContentToCloud(url);
			}
		}
		
		/// <summary>
		/// Fetches the page and posts url, content and guid as JSON to video.videoServerApi; a
		/// failed fetch, serialization or API call is logged and gives null rather than an
		/// exception.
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
		
		  /// <summary>
		  /// Group 1 of titlePattern, or null when the page has no title element confined to one
		  /// line.
		  /// </summary>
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
		/// For each address it fetches the page, posts it to the cloud, reads the reply data as a
		/// ReturnParameter and collects its commands. A failed fetch skips the address, and a
		/// failed serialization, API call or parse moves to the next address through continue.
		/// </summary>
		private Command[] deal4001(Command command){
			List<Command> list=new List<Command>();
			// Part index. It advances after an address whose fetch failed or whose reply was
			// handled; the continue branches skip the increment, so the next address reuses that
			// index.
			int i=0;
			foreach(string url in command.url)
			{
				string content=HttpService.GetHttpResponseContent(url);
				 if(content!=null){
					 if(_firstCommand){
						_firstCommand=false;
						string s= GetTitle(content);
						_title=s;
						
					
						
						
						_inter_url=url;
						_inter_page=content;
						
						
					}
					CloudParamter cloudParamter=new CloudParamter();
					cloudParamter.url=url;
					cloudParamter.content=content;
					cloudParamter.guid=Guid;
					 string Json=null;
					 try{
						Json=JsonConvert.SerializeObject(cloudParamter);
					}catch(Exception ex){
						continue;
					}
					CloudReturnData ret=null;
					try{
						ret=CloudApi.CallCloudAPI("video.videoServerApi",false,Json);
						// A null reply makes ret.ToString throw; the catch then skips this
						// address.
						DownloadLog.D(ret.ToString());
					}catch(Exception ex){
						continue;
					}
					 try{
						// ret.data carries the JSON of a ReturnParameter; null data or null
						// commands throw and are caught below.
						ReturnParameter rp=JsonConvert.DeserializeObject<ReturnParameter>(ret.data.ToString());
						 foreach(Command c in rp.commands){
							 // Titles change only when the parent has one; the first 4001 built in
							 // decodeUrl has none, so its children keep the titles the cloud sent.
							 // With parent "Clip", commands from address 0 get "Clip" and those
							 // from address 1 get "Clip_'s_part_1".
							 if(command.title!=null){
								 if(i==0){
									 c.title=command.title;
								 }else{
									 c.title=command.title + seperateCode + i;
								}
							}
							list.Add(c);
							DownloadLog.D(c.code.ToString());
							foreach(String s in c.url)
								DownloadLog.D(s);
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

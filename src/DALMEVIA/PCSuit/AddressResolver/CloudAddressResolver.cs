/*
 * Process-wide entry point for resolving addresses. GetFlvAddress numbers a new session, queues a
 * BasicResolverFromCloudUseDll on the thread pool and returns the number at once. The result
 * arrives later through EventHandler, raised on the pool thread and carrying the same sid.
 * ResolveThread reports through the same event, using resolvers chosen by ResolverProvider.
 */
using System;
using System.Threading;
using System.Runtime.CompilerServices;

namespace DALMEVIA.PCSuit.AddressResolver
{
	class CloudAddressResolver
	{
		static CloudAddressResolver _instance;
		static int _session;
		
		private CloudAddressResolver(){}
	
		public String GUID { get; set; }
		
		public event EventHandler<ResolveResultArgs> EventHandler;
		
		/// <summary>
		/// Created on the first call; later calls return that same object.
		/// </summary>
		public static CloudAddressResolver GetInstance(){
			 if(_instance==null){
				_instance = new CloudAddressResolver();
			}
			
			return _instance;
		}
		
		/// <summary>
		/// Called from resolver threads; with no subscriber the result is dropped.
		/// </summary>
		public void CallEventHandler(ResolveResultArgs result){
			 if(EventHandler!=null){
				 EventHandler(this,result);
			}
		}
		
		/// <summary>
		/// Each call takes its own session id under the lock.
		/// </summary>
		public int GetFlvAddress(String origUrl){
			int session;
			lock(this) {
				// Pre-increment, so the first session is 1.
				session = ++_session;
			}
			
			BasicResolverFromCloudUseDll resolver = new BasicResolverFromCloudUseDll(GUID, origUrl, session, this);
			ThreadPool.QueueUserWorkItem(new WaitCallback(resolver.decodeUrl));
			return session;
		}
		
		/// <summary>
		/// o must be a ThreadArgs. If GetResolver throws, an ERROR result is raised for args.sid. A
		/// null or empty address list also gives ERROR; otherwise title and addresses are sent as
		/// RESOLVED.
		/// </summary>
		private void ResolveThread(Object o)
		{
			ThreadArgs args = (ThreadArgs)o;
			
			// get resolver
			ResolverProvider provider = ResolverProvider.GetInstance();
			
			ResolveResultArgs resolveResult = new ResolveResultArgs();
			resolveResult.sid = args.sid;
			
			IResolver resolver;
			try {
				resolver = provider.GetResolver(args.url);
			} catch(Exception) {
				resolveResult.state = ResolveResultArgs.ResolveState.ERROR;
				if(EventHandler!=null){
					EventHandler(this,resolveResult);
				}
				return;
			}
			resolver.SetGuid(GUID);
			
			String[] url_list = resolver.GetAddress(args.url);
			
			
			if(url_list != null && url_list.Length > 0){
				String title = resolver.GetTitle();
				resolveResult.title = title;
				resolveResult.urls = url_list;
				resolveResult.state = ResolveResultArgs.ResolveState.RESOLVED;
			}else{
				resolveResult.state = ResolveResultArgs.ResolveState.ERROR;
			}
			
			if(EventHandler!=null){
				EventHandler(this,resolveResult);
			}
	}
	}
}

/*
 * Singleton list of resolvers searched in registration order: YoukuResolver first, then the
 * catch-all DefaultResolver. GetResolver returns the first one whose IsMatch accepts the address,
 * or null when none does.
 */
using System;
using System.Collections.Generic;

namespace DALMEVIA.PCSuit.AddressResolver
{
	class ResolverProvider
	{
		private static ResolverProvider _instance;
		private List<IResolver> _resolvers;
		
		private ResolverProvider()
		{
			_resolvers = new List<IResolver>();
			
			// register resolvers
			// resolvers are in decending order(descended by how it's customized)
			YoukuResolver _youku = new YoukuResolver();
			RegisterResolver(_youku);
			
			DefaultResolver _default = new DefaultResolver();
			RegisterResolver(_default);
		}
		
		public static ResolverProvider GetInstance()
		{
			if(_instance == null) {
				_instance = new ResolverProvider();
			}
			
			return _instance;
		}
		
		/// <summary>
		/// With DefaultResolver last, null comes back only for an address without any word
		/// character.
		/// </summary>
		public IResolver GetResolver(String URL)
		{
			foreach(IResolver resolver in _resolvers) {
				if(resolver.IsMatch(URL)) {
					return resolver;
				}
			}
			
			return null;
		}
		
		private void RegisterResolver(IResolver r)
		{
			_resolvers.Add(r);
		}
	}
}

/*
 * Event data for one resolve session: state, sid, and either urls with a title or a videoList.
 */
using System;
using System.Collections.Generic;

namespace DALMEVIA.PCSuit.AddressResolver
{
	internal class ResolveResultArgs : EventArgs
	{
		
		public enum ResolveState{
			RESOVLING,RESOLVED,ERROR
		}
		
		public ResolveState state;
		public int sid;
		public String[] urls;
		public string title;
		public List<video> videoList;
		
	}
	/// <summary>
	/// One video: its title, its part addresses in order, and the format guessed from an address.
	/// </summary>
	class video{
		public string title = "";
		public List<string> videoParts = new List<string>();
		public VideoFormat format;
	}
}

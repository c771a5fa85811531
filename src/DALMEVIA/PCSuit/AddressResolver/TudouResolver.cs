/*
 * Resolver for addresses containing "tudou.com/" followed by word characters, in any letter case.
 * PostResolveError returns false.
 */
using System;
using DALMEVIA.PCSuit.Downloading;

using System.Text.RegularExpressions;

namespace DALMEVIA.PCSuit.AddressResolver
{
	class TudouResolver : BasicResolver
	{
		public TudouResolver()
		{
			_urlPattern = @"(?:[Tt][Uu][Dd][Oo][Uu]\.[Cc][Oo][Mm]/(\w+))";
			try {
				_regUrl = new Regex(_urlPattern,RegexOptions.IgnoreCase | RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace);
			} catch (Exception ex) {
				DownloadLog.E(ex.Message);
			}
		}
		
		public override bool IsMatch (string url)
		{
			bool r = _regUrl.IsMatch(url);
			if(r) {
				DownloadLog.D("TudouResolver matched");
			}
			
			return r;
		}
		
		protected override bool PostResolveError (string err)
		{
			return false;
		}
	}
}

/*
 * Fallback resolver whose pattern \w+ matches any address containing a letter, digit or
 * underscore; ResolverProvider registers it after YoukuResolver so it takes the rest.
 * PostResolveError returns false.
 */
using System;
using DALMEVIA.PCSuit.Downloading;

using System.Text.RegularExpressions;

namespace DALMEVIA.PCSuit.AddressResolver
{
	class DefaultResolver : BasicResolver
	{
		public DefaultResolver()
		{
			_urlPattern = @"\w+";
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
				DownloadLog.D("DefaultResolver matched");
			}
			
			return r;
		}
		
		protected override bool PostResolveError (string err)
		{
			return false;
		}
	}
}

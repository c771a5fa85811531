/*
 * Case-insensitive text extraction: markers are found in lowercased copies but the result is cut
 * from the original string, giving null when the start marker is absent and an empty string if
 * anything throws.
 */
using System;

namespace DALMEVIA.PCSuit
{
	public static class StringUtil
	{
		public static string JustAfter(string str, string strstart, string strend)
		{
			String strSrc = str;
			try
			{
				str = str.ToLower();
				strstart = strstart.ToLower();
				strend = strend.ToLower();
				int start = str.IndexOf(strstart);
				if (start < 0)
				{
					return null;
				}
				start = start + strstart.Length;

				int end = str.IndexOf(strend, start);
				int len;

				// A missing end marker returns the rest of the string; e.g. "Key=Val;" with "key="
				// and ";" gives start 4, end 7 and "Val".
				if (end > 0)
				{
					len = end - start;
				}
				else
				{
					len = str.Length - start;
				}
				return strSrc.Substring(start, len);
			}
			catch (Exception e)
			{
				return "";
			}
		}

		public static string LastJustAfter(string str, string strstart, string strend)
		{
			String strSrc = str;
			try
			{
				str = str.ToLower();
				strstart = strstart.ToLower();
				strend = strend.ToLower();
				// Uses the last start marker, then the first end marker after it.
				int start = str.LastIndexOf(strstart);
				if (start < 0)
				{
					return null;
				}
				start = start + strstart.Length;
				int end = str.IndexOf(strend, start);
				int len;

				if (end > 0)
				{
					len = end - start;
				}
				else
				{
					len = str.Length - start;
				}
				return strSrc.Substring(start, len);
			}
			catch (Exception e)
			{
				return "";
			}
		}
	}
}

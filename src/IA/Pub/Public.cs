using System;

namespace Evritra.TELREVEX.IA.Pub
{
	public class Public
	{
		private const int LineWidth = 40;

		/* Turns a name as -listsections and -listtables print it back into the metadata's. */
		public static string ReplaceName(string strName)
		{
			return strName.Replace('_', ' ');
		}

		/* The dots that bring every progress line to one width. */
		public static string GetDots(string strSection)
		{
			return new string('.', Math.Max(3, LineWidth - strSection.Length));
		}

		public static string GetFileNameFromPath(string strPath)
		{
			return strPath.Substring(strPath.LastIndexOfAny(new char[] {'\\', '/'}) + 1);
		}
	}
}

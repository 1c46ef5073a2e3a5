using System;
using System.Diagnostics;

namespace Zalvazo.Internet
{
	public static class Url
	{
		/// <summary>
		/// Opens url, else fallback (when url is empty or cannot be opened); false when neither could.
		/// </summary>
		public static bool Launch(string url, string fallback)
		{
			return Open(url) || Open(fallback);
		}

		private static bool Open(string url)
		{
			if (string.IsNullOrEmpty(url))
				return false;
			try
			{
				Process.Start(url);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}

using System;

namespace alroVel.Api
{
	/// <summary>
	/// What the program tells about the computer it runs on.
	/// </summary>
	public static class dravivioUserAgentProvider
	{
		public static string OsVersion
		{
			// The platform's own version text, not a parsed version number.
			get { return Environment.OSVersion.VersionString; }
		}
	}
}

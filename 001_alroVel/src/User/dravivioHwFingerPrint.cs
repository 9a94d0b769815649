using System;
using System.Security.Cryptography;
using System.Text;

namespace alroVel.User
{
	/// <summary>
	/// Identifies this computer to the server (the device id and name of the user's sign-in and subscription).
	/// </summary>
	public static class dravivioHwFingerPrint
	{
		public static string FingerPrint()
		{
			string machine = string.Join("|", Environment.MachineName, Environment.ProcessorCount, Environment.OSVersion.Platform, Environment.Is64BitOperatingSystem);
			// Takes the first 16 bytes of the SHA-256 hash as lowercase hex, so the result is
			// always 32 characters.
			return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(machine)), 0, 16).ToLowerInvariant();
		}

		public static string MachineName()
		{
			return Environment.MachineName;
		}
	}
}

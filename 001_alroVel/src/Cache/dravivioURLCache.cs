using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using log4net;

namespace alroVel.Cache
{
	/// <summary>
	/// Data of URLs (avatars and other pictures) kept as files in the data dir.
	/// </summary>
	public class dravivioURLCache
	{
		private static readonly ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
		/// <summary>
		/// One client for all instances, so connections are reused across downloads.
		/// </summary>
		private static readonly HttpClient httpClient = new HttpClient();

		private readonly DirectoryInfo dir;

		public static dravivioURLCache LastInstance { get; private set; }

		public dravivioURLCache()
		{
			dir = dravivioApplicationBackend.CreateDataSubdir("URLCache");
			// Each new cache replaces the previous one here.
			LastInstance = this;
		}

		private string GetFile(string url)
		{
			// The file name is the SHA-1 of the UTF-8 URL as 40 hex characters, so the same URL
			// always maps to the same file.
			return Path.Combine(dir.FullName, Convert.ToHexString(SHA1.HashData(Encoding.UTF8.GetBytes(url))));
		}

		/// <summary>
		/// The data of the URL from the cache, else downloaded (or read from a local file) and kept. Null when it cannot be had.
		/// </summary>
		public byte[] GetData(string url)
		{
			if (string.IsNullOrEmpty(url))
				return null;
			string file = GetFile(url);
			// Check, download and write run as one step, so two callers never fetch the same URL
			// twice. A download blocks every other caller of this instance.
			lock (this)
			{
				if (File.Exists(file))
					return File.ReadAllBytes(file);
				try
				{
					var uri = new Uri(url);
					// File URIs are read from disk. Anything else is downloaded synchronously
					// while the lock is held.
					byte[] data = uri.IsFile ? File.ReadAllBytes(uri.LocalPath) : httpClient.GetByteArrayAsync(uri).GetAwaiter().GetResult();
					File.WriteAllBytes(file, data);
					return data;
				}
				catch (Exception e)
				{
					// Any failure, a failed write included, gives null and leaves no file, so the
					// next call tries again.
					log.Warn("Cannot get data of " + url + ": " + e.Message);
					return null;
				}
			}
		}

		/// <summary>
		/// Keeps an image (a new avatar) as the data of the URL, in PNG.
		/// </summary>
		public void UpdateImageDataForUrl(Image image, string url)
		{
			using (var stream = new MemoryStream())
			{
				image.Save(stream, ImageFormat.Png);
				lock (this)
				{
					// Overwrites what was cached, so later GetData calls return the new PNG.
					File.WriteAllBytes(GetFile(url), stream.ToArray());
				}
			}
		}

		public void InvalidateURL(string url)
		{
			if (string.IsNullOrEmpty(url))
				return;
			lock (this)
			{
				// Deleting a missing file does nothing, so a URL can be invalidated twice.
				File.Delete(GetFile(url));
			}
		}
	}
}

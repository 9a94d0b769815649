using System.IO;

namespace alroVel.Downloader
{
	/// <summary>
	/// Downloads a URL into a file; a part already in the file is kept and the rest is asked for.
	/// </summary>
	public class dravivioDownloaderToFile : dravivioDownloader
	{
		private readonly string filePath;

		public dravivioDownloaderToFile(string url, string filePath, long expectedSize)
			: base(url, expectedSize)
		{
			this.filePath = filePath;
			// filePath must be set before Start, because the worker reads it through ExistingSize
			// and OpenOutput.
			Start();
		}

		protected override long ExistingSize()
		{
			var file = new FileInfo(filePath);
			return file.Exists ? file.Length : 0;
		}

		protected override Stream OpenOutput(long from)
		{
			var stream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read);
			// Truncating to the start byte drops any bytes past the resume point. With 0 it clears
			// the whole file.
			stream.SetLength(from);
			stream.Position = from;
			return stream;
		}
	}
}

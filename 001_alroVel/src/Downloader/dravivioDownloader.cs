using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace alroVel.Downloader
{
	/// <summary>
	/// Downloads a URL over HTTP on a worker thread into a stream given by the subclass; can be paused, resumed and cancelled.
	/// Reports progress by DownloadStatusChanged and the end by DownloadSuccess or DownloadFailed (a cancel fails too).
	/// </summary>
	public abstract class dravivioDownloader
	{
		private static readonly ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());

		private static readonly HttpClient httpClient = new HttpClient();

		public delegate void dravivioDownloaderAction(dravivioDownloader downloader);

		public event dravivioDownloaderAction DownloadFailed;
		public event dravivioDownloaderAction DownloadSuccess;
		public event dravivioDownloaderAction DownloadStatusChanged;

		private readonly CancellationTokenSource cancel = new CancellationTokenSource();
		/// <summary>
		/// Starts set, so a new download is not paused.
		/// </summary>
		private readonly ManualResetEventSlim running = new ManualResetEventSlim(true);

		protected dravivioDownloader(string url, long expectedSize)
		{
			Url = url;
			TotalSize = expectedSize;
		}

		public string Url { get; private set; }

		/// <summary>Size of the whole file; negative while unknown.</summary>
		public long TotalSize { get; private set; }

		/// <summary>Bytes downloaded so far.</summary>
		public long CurrectSize { get; protected set; }

		public bool IsPaused
		{
			get { return !running.IsSet; }
		}

		public Exception DownloadException { get; private set; }

		public void Pause()
		{
			running.Reset();
		}

		public void Resume()
		{
			running.Set();
		}

		public void CancelDownload()
		{
			cancel.Cancel();
			// Setting the event after cancelling makes IsPaused read false. A worker blocked in
			// Wait is released by the token and ends through DownloadFailed.
			running.Set();
		}

		/// <summary>
		/// Starts the download on a worker thread, from the given byte when the server can answer a range.
		/// </summary>
		protected void Start()
		{
			// Runs the download on a worker thread. All three events are raised on that thread,
			// not the caller's.
			Task.Run(Download);
		}

		/// <summary>The stream to write to, starting at the given byte.</summary>
		protected abstract Stream OpenOutput(long from);

		/// <summary>Bytes already there (to resume from).</summary>
		protected abstract long ExistingSize();

		private async Task Download()
		{
			try
			{
				long from = ExistingSize();
				var request = new HttpRequestMessage(HttpMethod.Get, Url);
				// Asks for a byte range only when part of the file already exists.
				if (from > 0)
					request.Headers.Range = new System.Net.Http.Headers.RangeHeaderValue(from, null);
				using (HttpResponseMessage response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancel.Token).ConfigureAwait(false))
				{
					response.EnsureSuccessStatusCode();
					// Any success status other than 206 means the server sent the whole file.
					// Writing then restarts at byte 0, and OpenOutput cuts the output back to 0.
					if (response.StatusCode != System.Net.HttpStatusCode.PartialContent)
						from = 0;
					if (response.Content.Headers.ContentLength.HasValue)
						TotalSize = from + response.Content.Headers.ContentLength.Value;
					CurrectSize = from;
					using (Stream input = await response.Content.ReadAsStreamAsync(cancel.Token).ConfigureAwait(false))
					using (Stream output = OpenOutput(from))
					{
						var buffer = new byte[64 * 1024];
						int read;
						while (true)
						{
							// Pausing blocks here, between chunks. Cancelling throws
							// OperationCanceledException, which ends in DownloadFailed.
							running.Wait(cancel.Token);
							read = await input.ReadAsync(buffer, 0, buffer.Length, cancel.Token).ConfigureAwait(false);
							if (read <= 0)
								break;
							output.Write(buffer, 0, read);
							CurrectSize += read;
							DownloadStatusChanged?.Invoke(this);
						}
					}
				}
				// A stream that ended short of a known size counts as a failure. A negative
				// (unknown) size skips this check.
				if (TotalSize >= 0 && CurrectSize < TotalSize)
					throw new IOException(string.Format("Download of {0} ended at {1} of {2} bytes.", Url, CurrectSize, TotalSize));
			}
			catch (Exception e)
			{
				log.Info("Download failed: " + Url, e);
				DownloadException = e;
				DownloadFailed?.Invoke(this);
				return;
			}
			DownloadSuccess?.Invoke(this);
		}
	}
}

/*
 * Outcomes of a download: new content, not modified, HTTP error or I/O error.
 */
namespace alroVel.Downloader
{
    public enum DownloaderResultStatus
    {
        Downloaded,
        NotModified,
        HttpError,
        IOError
    }
}

/*
 * Outcome of a download: completed, failed or canceled.
 */
namespace EvriNia.Routes.Messages
{
    public enum DownloadResult
    {
        Completed = 0,
        Failed = 1,
        Canceled = 2
    }
}

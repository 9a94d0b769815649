/*
 * Holds the fields read from the update version file; it counts as complete once both version and
 * URL are non-empty, with the description optional.
 */
namespace EvriNia.Updater
{
    public class VersionFileInfo
    {
        public string Version { get; set; }
        public string Url { get; set; }
        public string Description { get; set; }

        public bool IsComplete
        {
            get => !string.IsNullOrEmpty(Version) && !string.IsNullOrEmpty(Url);
        }
    }
}

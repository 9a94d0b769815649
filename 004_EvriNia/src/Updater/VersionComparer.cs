/*
 * Orders dotted version strings part by part, which the updater uses to tell whether the server's
 * version is newer than the running one. Equal strings compare as 0, and any non-null instance
 * sorts before null.
 */
using System;
using alroVel;

namespace EvriNia.Updater
{
    public class VersionComparer : IComparable<VersionComparer>, IEquatable<VersionComparer>
    {
        public string Version { get; private set; }

        public VersionComparer(string version)
        {
            Version = version;
        }

        public static int Compare(string version1, string version2)
        {
            return new VersionComparer(version1).CompareTo(new VersionComparer(version2));
        }

        public int CompareTo(VersionComparer other)
        {
            if (Equals(other))
            {
                return 0;
            }

            if (other == null)
            {
                return -1;
            }

            // Null versions become empty before splitting, so they give a single empty part.
            var thisParts = StringHelper.NullToEmpty(Version).Split('.');
            var otherParts = StringHelper.NullToEmpty(other.Version).Split('.');
            var minParts = Math.Min(thisParts.Length, otherParts.Length);
            for (var i = 0; i < minParts; i++)
            {
                var compare = ComparePart(thisParts[i], otherParts[i]);
                if (compare != 0)
                {
                    return compare;
                }
            }

            // When all shared parts match, the version with more parts is greater: 1.2 against
            // 1.2.0 gives -1.
            return thisParts.Length.CompareTo(otherParts.Length);
        }

        public bool Equals(VersionComparer other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Equality is exact string equality, so 1.0 and 1.00 are not Equal, yet CompareTo
            // still returns 0 for them through the numeric part comparison.
            return Version == other.Version;
        }

        private static int ComparePart(string thisPart, string otherPart)
        {
            if (int.TryParse(thisPart, out int thisNumber) &&
                int.TryParse(otherPart, out int otherNumber))
            {
                return thisNumber.CompareTo(otherNumber);
            }

            // Parts that are not both integers fall back to culture-sensitive string comparison.
            // So 10 against 9 compares numerically and is greater, but 10a against 9a compares as
            // text and is smaller.
            return thisPart.CompareTo(otherPart);
        }
    }
}

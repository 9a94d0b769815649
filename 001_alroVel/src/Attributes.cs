using System;

namespace alroVel
{
    /// <summary>
    /// Marks code kept only for data or settings of the given older version.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class OldCodeAttribute : Attribute
    {
        /// <summary>
        /// Version is the older version whose data or settings the marked code still reads.
        /// </summary>
        public OldCodeAttribute(string version)
        {
            Version = version;
        }

        public string Version { get; private set; }
    }

    /// <summary>
    /// Marks a member which is visible only so that tests can reach it.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class VisibleForTestOnlyAttribute : Attribute
    {
    }
}

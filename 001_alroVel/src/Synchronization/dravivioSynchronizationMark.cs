using System;

namespace alroVel.Synchronization
{
    /// <summary>
    /// Marks a member for synchronization or not. The bool constructor maps true to Synchronize and
    /// false to DoNotSynchronize.
    /// </summary>
    public class dravivioSynchronizationMark : Attribute
    {
        public enum dravivioSynchronizationMarkType
        {
            /// <summary>
            /// Synchronize is 0, so the enum's default value means synchronize.
            /// </summary>
            Synchronize = 0x00,
            DoNotSynchronize
        }

        private dravivioSynchronizationMarkType _synchronizationType;

        /// <summary>
        /// Gets the current synchronization  mark type
        /// </summary>
        public dravivioSynchronizationMarkType SynchronizationType
        {
            get { return _synchronizationType; }
        }

        /// <summary>
        /// Constructor with synchronization type
        /// </summary>
        /// <param name="type"></param>
        public dravivioSynchronizationMark(dravivioSynchronizationMarkType type)
        {
            _synchronizationType = type;
        }

        /// <summary>
        /// Constructors with syncrhonize flag
        /// </summary>
        /// <param name="synchronize"></param>
        public dravivioSynchronizationMark(bool synchronize)
        {
            _synchronizationType = synchronize ? dravivioSynchronizationMarkType.Synchronize : dravivioSynchronizationMarkType.DoNotSynchronize;
        }
    }
}

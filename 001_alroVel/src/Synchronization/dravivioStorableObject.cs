/*
 * Base for objects saved by raising an event. Save notifies onSave subscribers, such as the file
 * storage managers, and ShouldBeSaved compares an edit fingerprint of the current state with an
 * earlier one.
 */
using System;
using System.Linq.Expressions;

namespace alroVel.Synchronization
{
    public abstract class dravivioStorableObject : dravivioPropertyChangeNotificator, dravivioIStorable
    {
        #region events

        dravivioWeakEvent<dravivioStorageAction> _onSave;
        /// <summary>
        /// Handlers are kept in a dravivioWeakEvent rather than a plain delegate field.
        /// </summary>
        public event dravivioStorageAction onSave { add => _onSave += value; remove => _onSave -= value; }

        #endregion //events

        #region public

        /// <summary>
        /// saves object and raises storageAction event
        /// </summary>
        public virtual void Save()
        {
            CallEvent(_onSave, this);
        }

        public virtual dravivioEditFingerPrint CreateEditFingerPrint()
        {
            return new dravivioEditFingerPrint(this);
        }

        public bool ShouldBeSaved(dravivioEditFingerPrint prevStateFingerprint)
        {
            // True when a fingerprint taken now differs from the given earlier one.
            return !this.CreateEditFingerPrint().Equals(prevStateFingerprint);
        }

        #endregion //public
    }

}

namespace alroVel
{
    public delegate void dravivioStorageAction(dravivioIStorable storageObject);

    /// <summary>
    /// Object which can be stored: it raises onSave when it wants to be saved.
    /// </summary>
    public interface dravivioIStorable
    {
        event dravivioStorageAction onSave;

        void Save();

        dravivioEditFingerPrint CreateEditFingerPrint();

        /// <summary>
        /// Compares the current state with a fingerprint taken earlier by CreateEditFingerPrint.
        /// </summary>
        bool ShouldBeSaved(dravivioEditFingerPrint prevStateFingerprint);
    }
}

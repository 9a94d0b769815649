namespace alroVel
{
    /// <summary>
    /// Loads and saves one object.
    /// </summary>
    public interface dravivioSimpleStorageManager<T>
    {
        void LoadFromStorage();

        void SaveToStorage();
    }

    /// <summary>
    /// Storage manager which keeps nothing.
    /// </summary>
    public class dravivioSimpleNoStorageManager<T> : dravivioSimpleStorageManager<T>
    {
        /// <summary>
        /// Loading leaves the object as it is, and saving writes nothing.
        /// </summary>
        public void LoadFromStorage()
        {
        }

        public void SaveToStorage()
        {
        }
    }
}

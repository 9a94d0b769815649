/*
 * Persists one dashboard to "Dashboard.xml" in the owner's user data subdirectory. The constructor
 * hooks the dashboard's onSave event, so every Save on the dashboard rewrites the file.
 * LoadFromStorage reads the file back and merges it into the same dashboard instance through
 * Update.
 */
using System.IO;
using System.Xml.Serialization;

using alroVel.IO;
using alroVel.Synchronization;

namespace alroVel.Dashboard
{
    public class dravivioDashboardFileStorageManager : dravivioSimpleStorageManager<dravivioDashboard>
    {
        #region private

        dravivioDashboard _dashboard;
        FileInfo _saveFile;

        #endregion //private

        #region init

        public dravivioDashboardFileStorageManager(dravivioDashboard dashboard)
        {
            _dashboard = dashboard;
            // Owner must already be set, which the two-argument dashboard constructor provides;
            // Owner.Id selects the per-user directory.
            var userDir = dravivioApplicationBackend.CreateUserDataSubdir(this._dashboard.Owner.Id, null);
            _saveFile = userDir.CreateFileInfo("Dashboard.xml");

            _dashboard.onSave += Dashboard_onSave;
        }

        #endregion //init

        #region private

        private void Dashboard_onSave(dravivioIStorable storageObject)
        {
            SaveToStorage();
        }

        #endregion //private

        #region public

        public void LoadFromStorage()
        {
            var loaded = dravivioFileLoader<dravivioDashboard>.LoadFromFile(_saveFile.FullName);
            // A null result leaves the dashboard with its current values.
            if (loaded == null)
                return;

            _dashboard.Update(loaded);
        }

        public void SaveToStorage()
        {
            dravivioFileLoader<dravivioDashboard>.SaveToFile(_saveFile.FullName, _dashboard);
        }

        #endregion //pbulic
    }

}

/*
 * Activity manager whose SetupContainers plugs in file-backed storage: one store for full activity
 * files and one for activity infos, both tied to the user.
 */
using alroVel.IO;
using alroVel.User;

namespace alroVel.Activity
{
    public class dravivioActivityFileBasedManager : dravivioActivityManager
    {
        public dravivioActivityFileBasedManager( dravivioUser user ) : base( user )
        {
        }

        protected override void SetupContainers()
        {
            this._storage = new dravivioActivityFileStorageManager( this.User );
            this.storageInfo = new dravivioActivityInfoFileStorageManager( this.User, this.ActivityInfos );
        }
    }
}

/*
 * Users manager that stores users in files through dravivioUserFileStorageManager, chosen in
 * SetupContainer during the base constructor.
 */
using log4net;

namespace alroVel.User
{
    public class dravivioUserFileBasedManager : dravivioUsersManager
    {
        protected override void SetupContainer()
        {
            this.storage = new dravivioUserFileStorageManager();
        }
    }
}

/*
 * Two trainer managers that differ only in the container SetupContainers installs: one uses a
 * plain generic storage manager, the other a file-based storage manager built over
 * _trainerTypeList.
 */
namespace alroVel.Device.Trainer
{
	public class dravivioTrainerNoStorageManager : dravivioTrainerManager
	{
		public dravivioTrainerNoStorageManager()
		{ }

		protected override void SetupContainers()
		{
			_container = new dravivioStorageManager<dravivioTrainerType>();
		}
	}

	public class dravivioTrainerFileBasedManager : dravivioTrainerManager
	{
		public dravivioTrainerFileBasedManager()
		{ }

		protected override void SetupContainers()
		{
			_container = new dravivioTrainerTypeListFileStorageManager(_trainerTypeList);
		}
	}
}

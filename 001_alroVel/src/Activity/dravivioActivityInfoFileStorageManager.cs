/*
 * Persists one user's activity info list as Activities.xml in that user's data folder. The
 * constructor makes sure the file exists and hooks the save caller's onSave, so every save event
 * rewrites the whole file from Items. LoadPersistantStorage fills a list supplied by the caller
 * from the file before handing it to the base class.
 */
using System.IO;
using alroVel.IO;
using alroVel.User;

namespace alroVel.Activity {
	/// <summary>
	/// Manager pro serializaci seznamu aktivit do souboru
	/// </summary>
	public class dravivioActivityInfoFileStorageManager : dravivioStorageManager<dravivioActivityInfo>
	{
		private dravivioUser user;
		private DirectoryInfo dir;
		private FileInfo fileActivities;

		public bool ActivitiesFileCreated { get; private set; }

		public dravivioActivityInfoFileStorageManager(dravivioUser user, dravivioIStorable saveCaller) {
			this.user = user;

			dir = dravivioApplicationBackend.CreateUserDataSubdir(user.Id, null);
			fileActivities = dir.CreateFileInfo("Activities.xml");

			MigrationCheck();

			saveCaller.onSave += SaveCaller_onSave;
		}

		private void SaveCaller_onSave(dravivioIStorable storageObject) {
			SaveToFile();
		}

		#region Ukladani a nacitani
		private void SaveToFile() {
			dravivioFileLoader<dravivioCollectionNotificator<dravivioActivityInfo>>.SaveToFile(fileActivities, Items);
		}
		#endregion

		#region Migrace
		private void MigrationCheck() {
			if (!fileActivities.Exists) {
				// Set only when the file was missing at construction, in which case an empty file
				// is created at once.
				ActivitiesFileCreated = true;

				// created empty file to enable toggle event
				using (fileActivities.Create()) {}
			}
		}
		#endregion

		public override void LoadPersistantStorage(dravivioCollectionNotificator<dravivioActivityInfo> itemsList)
		{
			if (itemsList == null)
				throw new System.ApplicationException("cannot initialize sotarge manager with null item list");

			// A null load result adds nothing, while a null list argument throws above.
			var list = dravivioFileLoader<dravivioCollectionNotificator<dravivioActivityInfo>>.LoadFromFile(fileActivities);
			if (list != null) {
				foreach (var item in list) {
					itemsList.Add(item);
				}
			}

			base.LoadPersistantStorage(itemsList);
		}
	}
}

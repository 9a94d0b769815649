/*
 * Persists the video list as VideoList.xml in the default video directory. The list is loaded on
 * request and written as a whole each time the storable passed in raises onSave. The per-item add,
 * remove and save hooks do nothing.
 */
using System;
using System.Linq;
using System.IO;
using alroVel.IO;

namespace alroVel.Route.RouteVideo
{
	public class dravivioRouteVideosFileStorageManager : dravivioStorageManager<dravivioRouteVideo>
	{
		protected FileInfo fileList;
		private dravivioIStorable saveCaller;

		public dravivioRouteVideosFileStorageManager(dravivioIStorable saveCaller )
			: base()
		{
			fileList = dravivioRouteVideoManager.GetDefaultVideoDirectory().CreateFileInfo("VideoList.xml");
			this.saveCaller = saveCaller;
			saveCaller.onSave += new dravivioStorageAction(saveCaller_onSave);
		}

		void saveCaller_onSave(dravivioIStorable storageObject)
		{
			SaveListFile();
		}
		// nacitani listu
		public override void LoadPersistantStorage(dravivioCollectionNotificator<dravivioRouteVideo> itemsList)
		{
			// A null target list is rejected.
			if (itemsList == null) throw new ApplicationException("cannot initilize storage maneger with null item list");

			// A null result adds nothing, but the base load still runs.
			dravivioCollectionNotificator<dravivioRouteVideo> loadedFile = dravivioFileLoader<dravivioCollectionNotificator<dravivioRouteVideo>>.LoadFromFile(this.fileList.FullName);

			if (loadedFile != null)
			{
				foreach (dravivioRouteVideo video in loadedFile)
				{
					// Refresh loaded files status + fix failed download from last usage
					video.RefreshDownloadStatus();
					// Each record's status is refreshed before it is added, which can already
					// resume a partial download.
					itemsList.Add(video);
				}
			}
			base.LoadPersistantStorage(itemsList);
		}

		// ukladani listu
		private void SaveListFile()
		{
			// Writes the base class's Items to the same file path that was loaded.
			dravivioFileLoader<dravivioCollectionNotificator<dravivioRouteVideo>>.SaveToFile(this.fileList.FullName, this.Items);
		}

		protected override void AddStoreItem(dravivioRouteVideo storageObject) { }
		protected override void RemoveStoreItem(dravivioRouteVideo storageObject) { }
		protected override void SaveStoreItem(dravivioRouteVideo storageObject) { }
	}
}

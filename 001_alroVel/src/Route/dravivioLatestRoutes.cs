/*
 * Stores each route of one user as its own XML file in the user's Routes subdirectory. Loading
 * reads every file in that directory into the collection before the base load runs. Add and save
 * both write the whole route to its file, and remove deletes that file.
 */
using System;
using System.IO;
using System.Reflection;

using log4net;

using alroVel.User;

namespace alroVel.Route
{
	public class dravivioRouteFileStorageManager : dravivioStorageManager<dravivioRoute>
	{
		private DirectoryInfo dirRoutes;
		private dravivioUser user;
		
		
		public dravivioRouteFileStorageManager(dravivioUser user)
		{
			this.user = user;

			this.dirRoutes = dravivioApplicationBackend.CreateUserDataSubdir(this.user.Id, "Routes");
		}

		public override void LoadPersistantStorage(dravivioCollectionNotificator<dravivioRoute> items)
		{ 
			foreach (dravivioRoute route in dravivioFileLoader<dravivioRoute>.LoadFromDirectory(this.dirRoutes.FullName))
			{
				items.Add(route);
			}

			// The base load runs only after the routes read from disk are already in the
			// collection.
			base.LoadPersistantStorage(items);
		}

		private string GetRouteFile(dravivioRoute route)
		{
			// The file name comes from the overview ID, so a route without an overview cannot be
			// stored. For example, ID 42 gives route_42.xml inside the Routes directory, joined
			// with a backslash.
			return (new FileInfo( string.Format("{0}\\route_{1}.xml", this.dirRoutes.FullName, route.OverView.ID) )).FullName;
		}

		
		protected override void AddStoreItem(dravivioRoute storageObject)
		{
			dravivioFileLoader<dravivioRoute>.SaveToFile(this.GetRouteFile(storageObject), storageObject);
		}
		
		protected override void RemoveStoreItem(dravivioRoute storageObject)
		{
			try
			{
				File.Delete(this.GetRouteFile(storageObject));
			}
			catch (Exception ex)
			{
				// A failed delete is logged and swallowed, so removing a route never throws from
				// here.
				log.Error("Route file delete failed.", ex);
			}
		}


		protected override void SaveStoreItem(dravivioRoute storageObject)
		{
			dravivioFileLoader<dravivioRoute>.SaveToFile(this.GetRouteFile(storageObject), storageObject);
		}

		
		private static ILog log = dravivioLogger.GetLogger(MethodBase.GetCurrentMethod());
	}
}

/*
 * Synchronizes the video records with the server. Synchronize requests route overviews for their
 * distinct positive IDs. When the request finishes, every record with a matching ID is updated,
 * the list is saved, and success is reported.
 */
using System.Linq;
using alroVel.Api;
using alroVel.Synchronization;

namespace alroVel.Route.RouteVideo
{
	public class dravivioRouteVideosSynchronizer : dravivioSynchronizer 
	{
		private dravivioApiOperationRouteEnum opDownload;
		private dravivioSynchronizableCollection<dravivioRouteVideo> videoList;

		public dravivioRouteVideosSynchronizer(dravivioSynchronizableCollection<dravivioRouteVideo> videoList)
			: base(videoList)
		{
			this.videoList = videoList;
		} 
		protected override void DeallocOperations()
		{
			// Detaches the handler and clears the operation, which ends SynchronizationRunning.
			if (opDownload != null)
			{
				opDownload.onFinish -= opDownload_onFinish;
				opDownload = null;
			}
		}

		public override bool SynchronizationRunning
		{
			get { return opDownload != null; }
		}

		void opDownload_onFinish(dravivioApiOperation op)
		{
			// On failure no record is changed.
			if (!op.Success)
			{
				SynchronizationFail();
				return;
			}
			
			dravivioRouteOverview[] result = opDownload.Result;

			for (int i = 0; i < result.Length; i++)
			{
				dravivioRouteOverview oNet = result[i];

				// Several records with the same ID are each updated.
				foreach (dravivioRouteVideo rv in videoList.Where((obj => obj.RouteID == oNet.ID)))
				{
					rv.UpdateFromRouteOverview(oNet);
				}
			}

			videoList.SaveWithoutSynchronization();
			SynchronizationSucceed();
		}
		
		public override bool Synchronize()
		{
			if (!base.Synchronize())
				return false;

			// Example: IDs 5, 5, 0, −1 and 7 produce the request array [5, 7].
			int[] idArray = videoList.Where(x => x.RouteID > 0).Select(x => x.RouteID).Distinct().ToArray();
			opDownload = new dravivioApiOperationRouteEnum(videoList.ListOwner, idArray);
			opDownload.onFinish += new dravivioApiOperation.OAuthOperationAction(opDownload_onFinish);
			opDownload.Start();

			return true;
		}
	}
}
